/*
 * Fills one notification line for a blockaded trade route, showing its headquarters and subsidiary
 * node names and the income lost to the blockade as a colorized string.
 */
using Cyrotor.Unity.Gui;

public class TradingBlockadeNotificationLine : GuiBehaviour
{
	public void Bind(TradingRoute route, TradingRouteBlockadedNodeInfo blockade)
	{
		this.RouteLabel.Text = this.BuildRouteLabel(route);
		this.LossLabel.Text = this.BuildResourceLoss(blockade.LostIncome);
	}

	private string BuildRouteLabel(TradingRoute route)
	{
		return Gui.Localize(TradingBlockadeNotificationLine.RouteLabelID, new object[]
		{
			route.TradingCompanyHeadquarterGameNode.LocalizedName,
			route.TradingCompanySubsidiaryGameNode.LocalizedName
		});
	}

	private string BuildResourceLoss(ResourceIncome resource)
	{
		return Gui.Localize(TradingBlockadeNotificationLine.LossLabelID, new object[]
		{
			resource.ToColorizedString()
		});
	}

	public AgePrimitiveLabel RouteLabel;

	/// <summary>
	/// The route label key receives the headquarters name as its first argument and the subsidiary
	/// name as its second.
	/// </summary>
	private static readonly string RouteLabelID = "%NotificationTradingBlockadeLineRoute";

	public AgePrimitiveLabel LossLabel;

	private static readonly string LossLabelID = "%NotificationTradingBlockadeLineLoss";
}
