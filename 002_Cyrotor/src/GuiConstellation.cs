/*
 * Turns a constellation and its optional ownership status into color-tagged display strings. Each
 * value sits between a hex color key and the "#REVERT#" tag, so a label shows it in that color and
 * then returns to its default. Owner and Discoverer fall back to the shared no-owner title in the
 * label color. The system-count getters return null when no ownership status was given.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiConstellation : GuiWrapper, IConstellationProvider
{
	public static readonly StaticString PanelFeatureConstellationBonusTitle = "%PanelFeatureConstellationBonusTitle";
	public static readonly StaticString PanelFeatureConstellationOwnerTitle = "%PanelFeatureConstellationOwnerTitle";
	public static readonly StaticString PanelFeatureConstellationDiscovererTitle = "%PanelFeatureConstellationDiscovererTitle";
	public static readonly StaticString PanelFeatureConstellationNotDiscoveredDescription = "%PanelFeatureConstellationNotDiscoveredDescription";
	public static readonly StaticString PanelFeatureConstellationOwnershipDescription = "%PanelFeatureConstellationOwnershipDescription";
	public static readonly StaticString PanelFeatureConstellationNoOwnershipDescription = "%PanelFeatureConstellationNoOwnershipDescription";
	public static readonly StaticString PanelFeatureConstellationNoOwnerTitle = "%PanelFeatureConstellationNoOwnerTitle";

	public readonly StaticString ColorLabelVariable = "ColorLabelVariable";
	public readonly StaticString ColorNonInteractiveText = "ColorNonInteractiveText";

	private readonly StaticString tooltipClass = "Constellation";

	public GuiConstellation(Constellation constellation, IConstellationOwnershipStatus constellationStatus = null)
		: base(constellation.GetType().ToString())
	{
		this.Constellation = constellation;
		this.ConstellationStatus = constellationStatus;
	}

	public Constellation Constellation { get; private set; }
	public IConstellationOwnershipStatus ConstellationStatus { get; private set; }

	public override string TooltipClass
	{
		get { return tooltipClass; }
	}

	public string Owner()
	{
		string owner = string.Empty;

		// With no status object, or with one that reports no owner, the neutral no-owner label is
		// shown instead.
		if (this.ConstellationStatus != null && this.ConstellationStatus.HasOwner())
		{
			Color ownerColor = Color.white;
			// The owner's color comes back through the out parameter and replaces the white
			// default.
			string ownerLabel = this.ConstellationStatus.GetLocalizedOwner(out ownerColor);
			owner = string.Format("{0}{1}{2}", AgeUtils.ColorToHexaKey(ownerColor), ownerLabel, "#REVERT#");
		}
		else
		{
			string colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor(this.ColorLabelVariable));
			owner = string.Format("{0}{1}{2}", colorTag, Gui.Localize(PanelFeatureConstellationNoOwnerTitle), "#REVERT#");
		}

		return owner;
	}

	public string Discoverer()
	{
		string discoverer = string.Empty;

		if (this.Constellation.DiscoverEmpire != null)
		{
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Constellation.DiscoverEmpire);
			discoverer = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle");
		}
		else
		{
			string colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor(this.ColorLabelVariable));
			// A constellation with no discovering empire reuses the no-owner title rather than a
			// discoverer-specific one.
			discoverer = string.Format("{0}{1}{2}", colorTag, Gui.Localize(PanelFeatureConstellationNoOwnerTitle), "#REVERT#");
		}

		return discoverer;
	}

	/// <summary>
	/// Returns how many colonies the player empire has here, as counted by the status object; with
	/// colorized set, the number is wrapped in the label color.
	/// </summary>
	public string GetCurrentSystemNumber(bool colorized = false)
	{
		if (this.ConstellationStatus != null)
		{
			if (colorized)
			{
				Color colorColoredText = Gui.GetColor(this.ColorLabelVariable);
				return string.Format("{0}{1}{2}", AgeUtils.ColorToHexaKey(colorColoredText), this.ConstellationStatus.GetColoniesCount(Gui.PlayerEmpire), "#REVERT#");
			}
			return this.ConstellationStatus.GetColoniesCount(Gui.PlayerEmpire).ToString();
		}
		return null;
	}

	/// <summary>
	/// Counterpart of GetCurrentSystemNumber that returns the ownership threshold from the status
	/// object in the same two forms.
	/// </summary>
	public string GetRequiredSystemNumber(bool colorized = false)
	{
		if (this.ConstellationStatus != null)
		{
			if (colorized)
			{
				Color colorColoredText = Gui.GetColor(this.ColorLabelVariable);
				return string.Format("{0}{1}{2}", AgeUtils.ColorToHexaKey(colorColoredText), this.ConstellationStatus.GetOwnershipThreshold(), "#REVERT#");
			}
			return this.ConstellationStatus.GetOwnershipThreshold().ToString();
		}
		return null;
	}

	/// <summary>
	/// Gives every AgePrimitiveLabel found under the given table one color, looked up by name,
	/// replacing each label's previous tint.
	/// </summary>
	public void ChangeEffectsLinesColor(AgeTransform effectsTable, StaticString colorGuiElementName)
	{
		IEnumerable<AgePrimitiveLabel> children = effectsTable.GetChildren<AgePrimitiveLabel>(true);
		Color colorText = Gui.GetColor(colorGuiElementName);
		foreach (AgePrimitiveLabel child in children)
		{
			child.TintColor = colorText;
		}
	}
}
