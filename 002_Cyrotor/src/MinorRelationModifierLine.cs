/*
 * Shows a temporary effect on a minor relation as an icon, label and tooltip, with its remaining
 * turns inserted into the localized title and description. An effect with no gui element logs a
 * warning and hides the line.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class MinorRelationModifierLine : TemporaryEffectLine
{
	public override void Refresh(TemporaryEffect temporaryEffect, Empire affectedEmpire = null, AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode anchorMode = AgeTooltipAnchorMode.Default)
	{
		GuiElement guiElement = Gui.GetGuiElement(temporaryEffect.Definition.Name);
		if (guiElement != null)
		{
			base.AgeTransform.Visible = true;
			this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
			this.Label.Text = Gui.Localize(guiElement.Title, new object[]
			{
				temporaryEffect.RemainingTurns
			});
			this.Tooltip.Content = Gui.Localize(guiElement.Description, new object[]
			{
				temporaryEffect.RemainingTurns
			});
			return;
		}
		Gui.LogWarning("No GuiElement for temporary effect: " + temporaryEffect.Definition.Name);
		base.AgeTransform.Visible = false;
	}
}
