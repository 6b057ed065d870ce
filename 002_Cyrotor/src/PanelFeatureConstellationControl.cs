/*
 * Describes a constellation in a panel: its owner, its discoverer, the local player's progress
 * toward control, and its colony bonus effects. Bind needs a GuiConstellation target and fills the
 * three text lines through the string helpers below. When the constellation has a status, the
 * bonus effects are shown only if colony bonus descriptors exist, and are tinted by whether the
 * constellation has an owner. The group and panel are laid out afterwards, and the tooltip window
 * is marked dirty.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureConstellationControl : GuiPanelFeature
{
	public AgeTransform CosntellationControlGroup;

	public AgePrimitiveLabel OwnerLabel;

	public AgePrimitiveLabel DiscovererLabel;

	public AgePrimitiveLabel OwnershipControlLabel;

	public AgePrimitiveLabel ConstellationBonusLabel;

	public GuiEffectMapper ConstellationEffectMapper;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		GuiConstellation guiConstellation = this.target as GuiConstellation;
		if (guiConstellation == null)
		{
			this.FailAndHide("Target '{0}' is not a GuiConstellation.", new object[]
			{
				this.target
			});
			return;
		}
		this.OwnerLabel.Text = this.OwnerString(guiConstellation);
		this.DiscovererLabel.Text = this.DiscovererString(guiConstellation);
		this.OwnershipControlLabel.Text = this.OwnershipControlString(guiConstellation);
		this.ConstellationBonusLabel.Text = Gui.Localize(GuiConstellation.PanelFeatureConstellationBonusTitle);
		// With no status, the bonus label and the effect mapper keep whatever visibility they
		// already had.
		if (guiConstellation.ConstellationStatus != null)
		{
			var temp = guiConstellation.ConstellationStatus.ColonyBonusSimulationDescriptors;
			// The descriptor array only decides visibility; the lines themselves come from
			// GetEffectsDescription.
			if (temp.Length > 0)
			{
				this.ConstellationBonusLabel.Visible = true;
				this.ConstellationEffectMapper.AgeTransform.Visible = true;
				this.ConstellationEffectMapper.LoadEffects(guiConstellation.ConstellationStatus.GetEffectsDescription(), true, false, true);
				// Owned constellations tint the lines with the variable-label color, and unowned
				// ones with the non-interactive text color.
				if (guiConstellation.ConstellationStatus.HasOwner())
				{
					guiConstellation.ChangeEffectsLinesColor(this.ConstellationEffectMapper.AgeTransform, guiConstellation.ColorLabelVariable);
				}
				else
				{
					guiConstellation.ChangeEffectsLinesColor(this.ConstellationEffectMapper.AgeTransform, guiConstellation.ColorNonInteractiveText);
				}
			}
			else
			{
				this.ConstellationBonusLabel.Visible = false;
				this.ConstellationEffectMapper.AgeTransform.Visible = false;
			}
		}
		// The group is arranged before the panel fits to its last visible child, so the fit uses
		// the final positions.
		this.CosntellationControlGroup.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
		// Flags the tooltip window as dirty because this panel's height may have just changed.
		Gui.GuiService.GetWindow<GuiTooltipWindow>(true).Dirty = true;
	}

	/// <summary>
	/// Returns the localized owner title and the owner text, joined by one space.
	/// </summary>
	private string OwnerString(GuiConstellation guiConstellation)
	{
		string title = Gui.Localize(GuiConstellation.PanelFeatureConstellationOwnerTitle);
		string owner = guiConstellation.Owner();
		return string.Format("{0} {1}", title, owner);
	}

	/// <summary>
	/// Same shape as OwnerString, but for the discoverer.
	/// </summary>
	private string DiscovererString(GuiConstellation guiConstellation)
	{
		string title = Gui.Localize(GuiConstellation.PanelFeatureConstellationDiscovererTitle);
		string discoverer = guiConstellation.Discoverer();
		return string.Format("{0} {1}", title, discoverer);
	}

	/// <summary>
	/// Uses one of two localized templates. When the player owns the constellation, only the
	/// current system count is passed; otherwise the current and required counts are passed, e.g. 2
	/// and 5.
	/// </summary>
	private string OwnershipControlString(GuiConstellation guiConstellation)
	{
		if (guiConstellation.ConstellationStatus != null && guiConstellation.ConstellationStatus.IsOwnedBy(Gui.PlayerEmpire))
		{
			return Gui.Localize(GuiConstellation.PanelFeatureConstellationOwnershipDescription, new object[]
			{
				guiConstellation.GetCurrentSystemNumber(true)
			});
		}
		return Gui.Localize(GuiConstellation.PanelFeatureConstellationNoOwnershipDescription, new object[]
		{
			guiConstellation.GetCurrentSystemNumber(true),
			guiConstellation.GetRequiredSystemNumber(true)
		});
	}
}
