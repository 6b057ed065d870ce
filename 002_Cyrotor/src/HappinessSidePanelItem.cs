/*
 * Fills one happiness row from any simulation wrapper that is also a happiness provider. It shows
 * the scaled value tinted in the status color, the status title, and a tooltip whose target is a
 * GuiHappiness built from that provider.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class HappinessSidePanelItem : GuiBehaviour
{
	public AgePrimitiveLabel HappinessValueLabel;

	public AgePrimitiveLabel HappinessStatusLabel;

	public AgeTooltip HappinessTooltip;

	public void Refresh<T>(T happinessProvider) where T : SimulationObjectWrapper, IHappinessProvider
	{
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(happinessProvider.CurrentHappinessStatus.Name);
		// The provider's current status name must map to an extended GUI element, because its
		// Color and Title are read next.
		Gui.Assert(extendedGuiElement != null);
		// HappinessValue is scaled by 0.01 before formatting. For example, a value of 75 becomes
		// 0.75.
		float happinessRatio = happinessProvider.HappinessValue * 0.01f;
		this.HappinessValueLabel.Text = happinessRatio.ToString(0, true, false);
		this.HappinessValueLabel.TintColor = extendedGuiElement.Color;
		this.HappinessStatusLabel.Text = extendedGuiElement.Title;
		GuiHappiness guiHappiness = GuiHappiness.Create<T>(happinessProvider);
		this.HappinessTooltip.Class = guiHappiness.TooltipClass;
		this.HappinessTooltip.Content = guiHappiness.HappinessTag;
		this.HappinessTooltip.Target = guiHappiness;
	}
}
