/*
 * Builds the tooltip for a located luxury resource. If the player's empire knows the resource, the
 * tooltip is class-driven and targets the resource. Otherwise it shows plain text naming the
 * luxury as unknown.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;

public class LuxuryResourceEconomyItem : ResourceItem
{
	public LuxuryResourceEconomyItem()
	{
	}

	public override void SetTooltipProperties()
	{
		if (this.GuiLocatedResource.IsKnown(Gui.PlayerEmpire))
		{
			base.Tooltip.Class = LuxuryResourceEconomyItem.TooltipClass;
			base.Tooltip.Target = this.GuiLocatedResource;
			base.Tooltip.Context = this.GuiLocatedResource.Location;
			base.Tooltip.Anchor = null;
			base.Tooltip.AnchorMode = AgeTooltipAnchorMode.Default;
		}
		else
		{
			// In the unknown case, the tooltip is pinned to this item's own transform at its top
			// right. The known branch clears Anchor and uses the default mode instead.
			base.Tooltip.Class = string.Empty;
			base.Tooltip.Content = Gui.GetDescription(GuiResource.UnknownLuxuryName);
			base.Tooltip.Anchor = base.AgeTransform;
			base.Tooltip.AnchorMode = AgeTooltipAnchorMode.TopRight;
		}
	}

	private static readonly StaticString TooltipClass = "LuxuryResourceEconomy";
}
