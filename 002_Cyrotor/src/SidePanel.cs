/*
 * Base for panels hosted in a side-panel container. The public Show and Hide throw, so visibility
 * changes must go through InternalShow and InternalHide, which are always instant. Each refresh
 * marks the container dirty, and showing or hiding adds or removes the panel's type name as a
 * tutorial key.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class SidePanel : GuiPanel
{
	public GuiWindow ContainerPanel { get; set; }

	public override void Show(bool instant)
	{
		throw new global::Cyrotor.Diagnostics.Exception("You cannot call Show() on SidePanel directly, use SidePanelWindow.ShowSidePanel() instead.");
	}

	public override void Hide(bool instant)
	{
		throw new global::Cyrotor.Diagnostics.Exception("You cannot call Hide() on SidePanel directly, use SidePanelWindow.HideSidePanel() instead.");
	}

	public void InternalShow()
	{
		base.Show(true);
	}

	public void InternalHide()
	{
		base.Hide(true);
	}

	/// <summary>
	/// Subclasses add their own conditions; the base panel can always be shown.
	/// </summary>
	public virtual bool CanBeShown()
	{
		return true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// ContainerPanel must be set before any refresh runs.
		this.ContainerPanel.Dirty = true;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		tutorialManagementService.AddKey(base.GetType().ToString());
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		tutorialManagementService.RemoveKey(base.GetType().ToString());
	}

	public AgeTransform ContentGroup;
}
