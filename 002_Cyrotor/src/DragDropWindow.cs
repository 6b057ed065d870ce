/*
 * Runs a single drag-and-drop session. StartDragDrop shows the window, stores the client, dragged
 * item and target lists, notifies them and starts a coroutine that asks each valid target every
 * frame whether it is hovered. On left mouse release, the client's ApplyDrop receives the hovered
 * target, or null, and the session ends through CancelDragDrop. Right click, Exit, a scan-view
 * switch or hiding the window also cancel it.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragDropWindow : GuiWindow, IInputHandler
{
	/// <summary>
	/// The three dragged-item views are hidden in Load; StartDragDrop makes the one passed in
	/// visible.
	/// </summary>
	public PopulationDraggedItem PopulationDraggedItem;

	public ShipDesignModuleDraggedItem ShipDesignModuleDraggedItem;

	public CoordinationRequestDraggedItem CoordinationRequestDraggedItem;

	private IDraggedItem draggedItem;

	private List<IDragDropTarget> validDragDropTargets;

	private List<IDragDropTarget> invalidDragDropTargets;

	private IDragDropClient dragDropClient;

	private IDragDropTarget hoveredTarget;

	public bool IsDragDropInProgress
	{
		get;
		private set;
	}

	/// <summary>
	/// Static, so code without a reference to the window can query it; set from isGalaxyDragAndDrop
	/// and cleared on cancel.
	/// </summary>
	public static bool IsGalaxyDragAndDropInProgress
	{
		get;
		private set;
	}

	/// <summary>
	/// Consumes only right click and Exit, which cancel the drag; any other action returns false.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			this.CancelDragDrop();
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.PopulationDraggedItem.AgeTransform.Visible = false;
		this.ShipDesignModuleDraggedItem.AgeTransform.Visible = false;
		this.CoordinationRequestDraggedItem.AgeTransform.Visible = false;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Gui.GuiGameWindowService.ScanViewSwitched += new EventHandler<ScanViewSwitchedEventArgs>(this.GuiGameWindowService_ScanViewSwitched);
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		Gui.GuiGameWindowService.ScanViewSwitched -= new EventHandler<ScanViewSwitchedEventArgs>(this.GuiGameWindowService_ScanViewSwitched);
		if (this.draggedItem != null)
		{
			this.CancelDragDrop();
		}
	}

	/// <summary>
	/// Client, item and valid targets are asserted non-null. Invalid targets are optional: they get
	/// start and cancel notifications but are never checked for hover or offered as a drop target.
	/// </summary>
	public void StartDragDrop(IDragDropClient dragDropClient, IDraggedItem dragDropItem, List<IDragDropTarget> validDragDropTargets, List<IDragDropTarget> invalidDragDropTargets = null, bool isGalaxyDragAndDrop = false)
	{
		Gui.AssertNotNull(dragDropClient);
		Gui.AssertNotNull(dragDropItem);
		Gui.AssertNotNull(validDragDropTargets);
		Gui.GuiService.ShowWindow(this, true);
		this.IsDragDropInProgress = true;
		DragDropWindow.IsGalaxyDragAndDropInProgress = isGalaxyDragAndDrop;
		this.dragDropClient = dragDropClient;
		this.draggedItem = dragDropItem;
		this.validDragDropTargets = validDragDropTargets;
		this.invalidDragDropTargets = invalidDragDropTargets;
		this.hoveredTarget = null;
		this.draggedItem.AgeTransform.Visible = true;
		this.NotifyDragDropStarted();
		Gui.AddMouseCursorKey("DragDrop");
		UnityCoroutine.StartCoroutine(this, this.UpdateDragDrop(), Gui.CoroutineExceptionCb);
	}

	/// <summary>
	/// Returns at once when no drag is active. The references are cleared before HideWindow, so
	/// OnBeginHide, which cancels only while draggedItem is set, does not cancel a second time.
	/// </summary>
	public void CancelDragDrop()
	{
		if (!this.IsDragDropInProgress)
		{
			return;
		}
		Gui.Log("Drag-drop: cancelling'", new object[0]);
		Gui.RemoveMouseCursorKey("DragDrop");
		this.IsDragDropInProgress = false;
		DragDropWindow.IsGalaxyDragAndDropInProgress = false;
		this.draggedItem.AgeTransform.Visible = false;
		this.NotifyDragDropCancelled();
		this.dragDropClient = null;
		this.draggedItem = null;
		this.validDragDropTargets = null;
		this.invalidDragDropTargets = null;
		this.hoveredTarget = null;
		Gui.GuiService.HideWindow(this, true);
	}

	private void NotifyDragDropStarted()
	{
		this.draggedItem.OnDragStarted();
		for (int i = 0; i < this.validDragDropTargets.Count; i++)
		{
			this.validDragDropTargets[i].OnDragDropStarted();
		}
		if (this.invalidDragDropTargets != null)
		{
			for (int j = 0; j < this.invalidDragDropTargets.Count; j++)
			{
				this.invalidDragDropTargets[j].OnDragDropStarted();
			}
		}
	}

	/// <summary>
	/// Notifies the client, then the item, then the valid targets and finally any invalid targets.
	/// </summary>
	private void NotifyDragDropCancelled()
	{
		this.dragDropClient.OnDragDropCancelled();
		this.draggedItem.OnDragCancelled();
		for (int i = 0; i < this.validDragDropTargets.Count; i++)
		{
			this.validDragDropTargets[i].OnDragDropCancelled();
		}
		if (this.invalidDragDropTargets != null)
		{
			for (int j = 0; j < this.invalidDragDropTargets.Count; j++)
			{
				this.invalidDragDropTargets[j].OnDragDropCancelled();
			}
		}
	}

	/// <summary>
	/// The loop ends when the window is no longer shown or the flag is cleared. The hovered target
	/// is reset each frame, and when several targets report hover, the last one in the list wins.
	/// </summary>
	private IEnumerator UpdateDragDrop()
	{
		while (base.Shown && this.IsDragDropInProgress)
		{
			this.draggedItem.OnDragUpdated();
			this.hoveredTarget = null;
			if (this.validDragDropTargets == null)
			{
				break;
			}
			for (int i = 0; i < this.validDragDropTargets.Count; i++)
			{
				bool isHovered;
				this.validDragDropTargets[i].OnDragDropUpdated(out isHovered);
				if (isHovered)
				{
					Gui.LogDebug("Drag-drop: hovering target '{0}'", new object[]
					{
						this.validDragDropTargets[i]
					});
					this.hoveredTarget = this.validDragDropTargets[i];
				}
			}
			// Button 0 is the left mouse button. A completed drop also goes through
			// CancelDragDrop, so after ApplyDrop the item and targets still receive their cancel
			// notifications.
			if (UnityEngine.Input.GetMouseButtonUp(0))
			{
				if (this.hoveredTarget != null)
				{
					Gui.Log("Drag-drop: applying drop on target '{0}'", new object[]
					{
						this.hoveredTarget
					});
				}
				else
				{
					Gui.Log("Drag-drop: finishing drag-drop on no target.", new object[0]);
				}
				if (this.dragDropClient != null)
				{
					this.dragDropClient.ApplyDrop(this.hoveredTarget);
				}
				this.CancelDragDrop();
				yield break;
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// A switch of scan view ends any active drag as cancelled.
	/// </summary>
	private void GuiGameWindowService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		if (this.IsDragDropInProgress)
		{
			this.CancelDragDrop();
		}
	}
}
