/*
 * Binds a tradable category to a visible tab toggle labeled with the category's full title. The
 * toggle is enabled only when the category is valid for the player's empire; otherwise the tooltip
 * lists the failures.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;

public class MarketTabRadio : GuiBehaviour
{
	public IGuiTradableSection GuiTradableCategory { get; private set; }

	public void Bind(GameObject client, IGuiTradableSection guiTradableCategory)
	{
		this.GuiTradableCategory = guiTradableCategory;
		this.Label.Text = this.GuiTradableCategory.GetFullTitle(this.Label, false);
		base.AgeTransform.Visible = true;
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		if (this.GuiTradableCategory.IsValid(Gui.PlayerEmpire, failureInfos))
		{
			this.Tooltip.Content = this.GuiTradableCategory.Description;
			this.Toggle.Enable = true;
		}
		else
		{
			this.Tooltip.Content = Gui.FormatFailureInfos(this.GuiTradableCategory.Description, failureInfos);
			// Only the first failure becomes the button hint. An invalid result with no failure
			// entries still disables the toggle but sets no hint.
			if (failureInfos.Count > 0)
			{
				Gui.FormatButtonHint(this.Toggle.AgeTransform, failureInfos[0], false);
			}
			this.Toggle.Enable = false;
		}
	}

	private void OnHintCb(GameObject obj = null)
	{
		if (Gui.IsHintActive(this.Toggle.AgeTransform))
		{
			Gui.ActivateHint(this.Toggle.AgeTransform);
		}
	}

	public AgePrimitiveLabel Label;

	public AgeTooltip Tooltip;

	public AgeControlToggle Toggle;
}
