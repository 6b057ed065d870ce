/*
 * Binds a list row to an improvement. It wraps the improvement in a GuiImprovement for the icon,
 * title and tooltip, shows the money upkeep, and sends toggle switches to the client object's
 * OnToggleImprovementCb. Unbind drops both references and releases the tooltip data.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class ImprovementItem : GuiBehaviour
{
	public AgeControlToggle Toggle;
	public AgePrimitiveImage Icon;
	public AgePrimitiveLabel Title;
	public AgePrimitiveLabel Upkeep;
	private GuiImprovement guiImprovement;

	public Improvement Improvement { get; private set; }

	public void Bind(Improvement improvement, ICostResolutionContext costResolutionContext, GameObject client)
	{
		this.guiImprovement = GuiImprovement.Instantiate(improvement);
		this.Improvement = improvement;
		this.Toggle.OnSwitchObject = client;
		this.Toggle.OnSwitchMethod = "OnToggleImprovementCb";
		// The toggle can only be used when the improvement is destructible.
		this.Toggle.Enable = this.guiImprovement.IsDestructible;
		this.Icon.Image = this.guiImprovement.GetImage(Gui.ImageSize.Small);
		this.Title.Text = this.guiImprovement.Title;
		float moneyUpkeep = improvement.GetPropertyValue(SimulationProperties.StarSystem.SystemMoneyUpkeep);
		// Upkeep of 10 or more is shown with no decimals and smaller upkeep with one, so 12.4 and
		// 3.25 are formatted differently.
		this.Upkeep.Text = string.Format("{0}[upkeepColored]", (moneyUpkeep >= 10f) ? moneyUpkeep.ToString(0, false, false) : moneyUpkeep.ToString(1, false, false));
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		ageTooltip.Class = this.guiImprovement.TooltipClass;
		ageTooltip.Content = this.guiImprovement.Title;
		ageTooltip.Target = this.guiImprovement;
		ageTooltip.Context = costResolutionContext;
		ageTooltip.Anchor = null;
		ageTooltip.AnchorMode = AgeTooltipAnchorMode.SurroundingRight;
	}

	public void Unbind()
	{
		this.Improvement = null;
		this.guiImprovement = null;
		base.AgeTransform.AgeTooltip.ReleaseData();
	}
}
