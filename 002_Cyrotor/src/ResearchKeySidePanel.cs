/*
 * Legend side panel for the research screen. It shows a colored key entry for each technology and
 * deed state and for the exclusion and cost-reduction link types, plus toggles for zoom, unlock
 * display and the key itself. Load binds each key group to its state and copies link colors,
 * titles and descriptions from extended GUI elements. It also restores the key's visibility from
 * the options service. The zoom and unlocks toggles notify Client by message name, and every
 * toggle plays a sound. The panel height tracks whether the key content is shown.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ResearchKeySidePanel : SidePanel
{
	#region Fields
	public AgeControlToggle ZoomInToggle;

	public AgeControlToggle DisplayUnlocksToggle;

	public AgeControlToggle DisplayKeyToggle;

	public TechnologyKeyGroup TechnologyNotAvailableGroup;

	public TechnologyKeyGroup TechnologyDisabledGroup;

	public TechnologyKeyGroup TechnologyAvailableGroup;

	public TechnologyKeyGroup TechnologyQueuedGroup;

	public TechnologyKeyGroup TechnologyInProgressGroup;

	public TechnologyKeyGroup TechnologyResearchedGroup;

	public AgeTransform ExclusionLinkGroup;

	public AgePrimitiveArc ExclusionLinkArc1;

	public AgePrimitiveArc ExclusionLinkArc2;

	public AgePrimitiveLineRadial ExclusionLinkLine;

	public AgePrimitiveLabel ExclusionLinkKey;

	public AgeTransform CostReductionLinkGroup;

	public AgePrimitiveLineRectilinear CostReductionLinkLine;

	public AgePrimitiveImage CostReductionLinkSpark;

	public AgePrimitiveLabel CostReductionLinkKey;

	public DeedKeyGroup DeedNotAvailableGroup;

	public DeedKeyGroup DeedDisabledGroup;

	public DeedKeyGroup DeedAvailableGroup;

	public DeedKeyGroup DeedResearchedGroup;
	#endregion

	#region Properties

	public GameObject Client { get; set; }

	private IGuiOptionsService GuiOptionsService { get; set; }
	#endregion

	#region Methods
	public override void Load()
	{
		base.Load();
		// Both toggles start from the current stored values, so they match what is already in
		// effect.
		DisplayUnlocksToggle.State = TechnologyItem2.DisplayUnlocks;
		// The options service must be fetched here before its DisplayResearchKey value is read on
		// the next lines.
		GuiOptionsService = Services.GetService<IGuiOptionsService>();
		DisplayKeyToggle.State = GuiOptionsService.DisplayResearchKey;
		SwitchKeyPanel(GuiOptionsService.DisplayResearchKey);
		TechnologyNotAvailableGroup.Bind(ScienceConstructibleElement.State.NotAvailable);
		TechnologyDisabledGroup.Bind(ScienceConstructibleElement.State.Disabled);
		TechnologyAvailableGroup.Bind(ScienceConstructibleElement.State.Available);
		TechnologyQueuedGroup.Bind(ScienceConstructibleElement.State.Queued);
		TechnologyInProgressGroup.Bind(ScienceConstructibleElement.State.InProgress);
		TechnologyResearchedGroup.Bind(ScienceConstructibleElement.State.Researched);
		ExtendedGuiElement exclusionLinkData = Gui.GetExtendedGuiElement("TechnologyLinkTypeExclusion");
		ExclusionLinkArc1.TintColor = exclusionLinkData.Color;
		// Both arcs and the line share the single exclusion color, so the key looks like the link
		// it describes.
		ExclusionLinkArc2.TintColor = ExclusionLinkArc1.TintColor;
		ExclusionLinkLine.TintColor = ExclusionLinkArc1.TintColor;
		ExclusionLinkKey.Text = exclusionLinkData.Title;
		ExclusionLinkGroup.AgeTooltip.Content = exclusionLinkData.Description;
		ExtendedGuiElement costReductionLinkData = Gui.GetExtendedGuiElement("TechnologyLinkTypeCostReduction");
		CostReductionLinkLine.TintColor = costReductionLinkData.Color;
		CostReductionLinkSpark.TintColor = CostReductionLinkLine.TintColor;
		CostReductionLinkKey.Text = costReductionLinkData.Title;
		CostReductionLinkGroup.AgeTooltip.Content = costReductionLinkData.Description;
		DeedNotAvailableGroup.Bind(ScienceConstructibleElement.State.NotAvailable);
		DeedDisabledGroup.Bind(ScienceConstructibleElement.State.Disabled);
		DeedAvailableGroup.Bind(ScienceConstructibleElement.State.Available);
		DeedResearchedGroup.Bind(ScienceConstructibleElement.State.Researched);
		ComputeHeight();
	}

	public override void Unload()
	{
		GuiOptionsService = null;
		base.Unload();
	}

	public void SwitchKeyPanel(bool state)
	{
		ContentGroup.Visible = state;
		ContentGroup.ArrangeChildren();
		ComputeHeight();
	}

	private void OnZoomSwitchCb(GameObject obj)
	{
		// Client must be set before the toggles are used, since the notification goes to it by
		// method name.
		Client.SendMessage("OnZoomSwitch");
		Gui.PlaySound(2801122287u);
	}

	private void OnDisplayUnlocksSwitchCb(GameObject obj)
	{
		// Sets the unlock-display flag on TechnologyItem2 itself rather than on one item, then
		// asks Client to refresh so the change shows.
		TechnologyItem2.DisplayUnlocks = DisplayUnlocksToggle.State;
		Client.SendMessage("Refresh");
		Gui.PlaySound(2801122287u);
	}

	private void OnKeySwitchCb(GameObject obj)
	{
		SwitchKeyPanel(DisplayKeyToggle.State);
		// Stored in the options so the next Load restores the same key visibility.
		GuiOptionsService.DisplayResearchKey = DisplayKeyToggle.State;
		Gui.PlaySound(2801122287u);
	}

	private void ComputeHeight()
	{
		// When the key is hidden, the panel collapses to the top margin alone. A 10-pixel margin
		// and 200-pixel content give 210 when shown and 10 when hidden.
		AgeTransform.Height = ContentGroup.Visible ? ContentGroup.PixelMarginTop + ContentGroup.Height : ContentGroup.PixelMarginTop;
	}
	#endregion
}
