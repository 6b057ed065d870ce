/*
 * Shows one line of a force-truce breakdown: an icon, a title and a war-point value. The value is
 * tinted with the negative growth color below zero and the positive color otherwise, so zero shows
 * as positive. Unbind only hides the line.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class ForceTruceBreakdownLine : GuiBehaviour
{
	public void Bind(NotificationForceTruceBreakdownData data)
	{
		this.Icon.Image = data.Icon;
		this.Title.Text = data.Title;
		this.Value.Text = string.Format("{0} [warPoint]", data.Value.ToString(0, false, true));
		this.Value.TintColor = ((data.Value < 0f) ? Gui.GetColor("ColorGrowthNegative", false) : Gui.GetColor("ColorGrowthPositive", false));
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
	}

	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Value;
}
