/*
 * Shows an empire's net research per turn, its stored research surplus and its research queue, and
 * lets the player reorder the queue by dragging items. BindInspectedEmpire wires the panel to an
 * empire, that empire's DepartmentOfScience and the end-turn service, and keeps the caller's queue
 * list. The events from those sources only set Dirty, so the labels and queue items are rebuilt
 * later in Refresh. A drag starts in OnDragStartedCb and is tracked each frame in SpecificUpdate.
 * On release it posts a move order and reorders the local list, then CancelDrag rebuilds the
 * queue.
 */
using Cyrotor.Extensions;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ResearchStatusSidePanel : SidePanel
{
	/// <summary>
	/// The setter detaches the Refreshed handler from the old empire before attaching it to the new
	/// one, so a rebind never leaves the panel listening to two empires. Assigning null only
	/// detaches.
	/// </summary>
	public Empire InspectedEmpire
	{
		get
		{
			return this.privateInspectedEmpire;
		}
		private set
		{
			if (this.privateInspectedEmpire != null)
			{
				this.privateInspectedEmpire.Refreshed -= this.InspectedEmpire_Refreshed;
			}
			this.privateInspectedEmpire = value;
			if (this.privateInspectedEmpire != null)
			{
				this.privateInspectedEmpire.Refreshed += this.InspectedEmpire_Refreshed;
			}
		}
	}

	/// <summary>
	/// The setter uses the same swap pattern for both science events, so each of them is subscribed
	/// on at most one department at a time.
	/// </summary>
	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return this.privateDepartmentOfScience;
		}
		set
		{
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
				this.privateDepartmentOfScience.ResearchQueueChanged -= this.DepartmentOfScience_ResearchQueueChanged;
			}
			this.privateDepartmentOfScience = value;
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
				this.privateDepartmentOfScience.ResearchQueueChanged += this.DepartmentOfScience_ResearchQueueChanged;
			}
		}
	}

	/// <summary>
	/// The handler is only detached or attached when both the weak reference and its Target are
	/// non-null.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Order matters here: the empire must be set before its DepartmentOfScience agency is read
	/// from it. The queue list is stored by reference, so a drop in SpecificUpdate reorders the
	/// caller's list. Setting Dirty defers the first build to Refresh.
	/// </summary>
	public void BindInspectedEmpire(Empire empire, List<GuiTechnology2> guiTechnologiesQueueSource)
	{
		this.InspectedEmpire = empire;
		this.DepartmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
		Gui.AssertNotNull(this.DepartmentOfScience);
		this.EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		this.guiTechnologiesQueue = guiTechnologiesQueueSource;
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		// Items are unbound before the queue list and the science department they were bound to
		// are cleared.
		foreach (ResearchQueueItem researchQueueItem in this.ResearchQueue.GetChildren<ResearchQueueItem>(true))
		{
			researchQueueItem.Unbind();
		}
		this.guiTechnologiesQueue = null;
		// Clearing through the properties rather than the backing fields detaches every event
		// handler.
		this.EndTurnService = null;
		this.DepartmentOfScience = null;
		this.InspectedEmpire = null;
	}

	public override void Load()
	{
		base.Load();
		this.ResearchQueue.StrictVisibility = true;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Any drag in progress is dropped when the panel starts to show or hide, so no hidden item
		// or insertion marker carries over.
		this.CancelDrag();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.CancelDrag();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshScienceInfo();
		// An empty queue swaps the scroll view for the empty-queue label and skips RefreshQueue
		// entirely.
		if (this.guiTechnologiesQueue.Count <= 0)
		{
			this.ResearchQueueSW.AgeTransform.Visible = false;
			this.EmptyResearchQueueLabel.Visible = true;
		}
		else
		{
			this.ResearchQueueSW.AgeTransform.Visible = true;
			this.EmptyResearchQueueLabel.Visible = false;
			this.RefreshQueue();
		}
		// After either branch the content is re-arranged and the panel takes the content's height,
		// so it grows or shrinks with the queue.
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
	}

	/// <summary>
	/// Runs every frame during a drag. targetSlot is the target slot, and -1 means no valid slot. The
	/// dragged item is hidden, so the visible count is one less than the list count.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (this.draggedGuiTechnology == null)
		{
			return;
		}
		// targetSlot stays -1 unless the cursor is over the queue viewport and maps to a slot from
		// 0 to the visible count.
		int targetSlot = -1;
		// With no visible item left there is nothing to drop between, so the drag ends.
		if (this.ResearchQueue.GetVisibleChildrenCount() == 0)
		{
			this.CancelDrag();
		}
		else
		{
			if (!this.DragFrame.Visible)
			{
				this.DragFrame.Visible = true;
			}
			Vector2 screenPoint = AgeManager.Instance.AgeCursor.ScreenPoint;
			Rect globalPosition = base.AgeTransform.GetGlobalPosition();
			// The drag frame follows the cursor in panel-local coordinates, offset by 4 on each
			// axis.
			this.DragFrame.X = screenPoint.x - globalPosition.x + 4f;
			this.DragFrame.Y = screenPoint.y - globalPosition.y + 4f;
			this.InsertionMarker.Visible = false;
			Rect viewportPosition = this.ResearchQueueSW.Viewport.GetGlobalPosition();
			if (viewportPosition.Contains(screenPoint))
			{
				// The cursor becomes viewport-local here, then an offset into the scrolled content
				// after the VirtualArea X and the left margin are removed.
				screenPoint.x -= viewportPosition.x;
				screenPoint.y -= viewportPosition.y;
				float width = this.ResearchQueue.Children[0].Width;
				float cursorOffset = screenPoint.x - this.ResearchQueueSW.VirtualArea.X;
				cursorOffset -= this.ResearchQueue.HorizontalMargin;
				// Every item is taken to be as wide as the first child. The offset is divided by
				// one item pitch and rounded, so it snaps to the nearest gap. Example: width 60,
				// spacing 4, offset 100 gives 100 / 64 = 1.56, which rounds to slot 2.
				targetSlot = Mathf.RoundToInt(cursorOffset / (width + this.ResearchQueue.HorizontalSpacing));
				// A slot equal to the visible count is allowed and means after the last item.
				// Anything outside that range resets to -1 and shows no marker.
				if (targetSlot >= 0 && targetSlot <= this.ResearchQueue.GetVisibleChildrenCount())
				{
					this.InsertionMarker.Visible = true;
					// This is the left edge of item targetSlot. The marker is centred on it, and for targetSlot
					// > 0 it is pulled back half a gap so it sits between two items. Example:
					// margin 2, slot 2, spacing 4, width 60, marker 6, which gives 2 + 8 + 120 - 3
					// - 2 = 125.
					float markerX = this.ResearchQueue.HorizontalMargin + targetSlot * this.ResearchQueue.HorizontalSpacing + targetSlot * width + this.ResearchQueueSW.VirtualArea.X;
					markerX -= this.InsertionMarker.Width * 0.5f;
					if (targetSlot > 0)
					{
						markerX -= this.ResearchQueue.HorizontalSpacing * 0.5f;
					}
					this.InsertionMarker.X = markerX;
					this.InsertionMarker.Y = this.ResearchQueue.Y + this.ResearchQueue.VerticalMargin;
				}
				else
				{
					targetSlot = -1;
				}
			}
		}
		// A release outside any valid slot only cancels. A valid slot posts the move order and
		// mirrors it in the local list right away. targetSlot counts visible items, which exclude the
		// dragged one, so it indexes the list after Remove. A value past the end appends.
		if (Input.GetMouseButtonUp(0))
		{
			if (targetSlot >= 0)
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				// The queue entry is found by matching its element name to the dragged
				// technology's name. If none matches, no order is posted and the list is left
				// unchanged.
				Construction construction = this.privateDepartmentOfScience.ResearchQueue.Get((Construction c) => c.ConstructibleElement.Name == this.draggedGuiTechnology.Name);
				if (construction != null)
				{
					OrderMoveResearch order = new OrderMoveResearch(activePlayerController.Empire.Index, construction.GUID, targetSlot);
					activePlayerController.PostOrder(order);
					this.guiTechnologiesQueue.Remove(this.draggedGuiTechnology);
					if (targetSlot >= this.guiTechnologiesQueue.Count)
					{
						this.guiTechnologiesQueue.Add(this.draggedGuiTechnology);
					}
					else
					{
						this.guiTechnologiesQueue.Insert(targetSlot, this.draggedGuiTechnology);
					}
				}
			}
			// Every release, valid or not, ends the drag, which re-enables the queue and rebuilds
			// its items from the possibly reordered list.
			this.CancelDrag();
		}
	}

	/// <summary>
	/// Net research is shown with the research symbol, and its tooltip is given the empire's
	/// simulation object as context.
	/// </summary>
	private void RefreshScienceInfo()
	{
		string symbolString = Gui.GetSymbolString(SimulationProperties.Empire.EmpireResearch, true, false);
		this.NetScienceLabel.Text = string.Format("{0} {1}[blue-gray]/[turn]", this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireResearch).ToString(0, false, false), symbolString);
		GuiSimulationProperty guiSimulationProperty = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireResearch);
		this.NetScienceTooltip.Class = guiSimulationProperty.TooltipClass;
		this.NetScienceTooltip.Target = guiSimulationProperty;
		this.NetScienceTooltip.Context = this.InspectedEmpire.SimulationObject;
		float scienceSurplus = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireResearchStock);
		float maximumStock = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireResearchStock);
		// The stock is capped at the maximum before display. Example: stock 150 with maximum 100
		// shows 100. A capped value of 0 or less hides the group and returns before its label and
		// tooltip are set.
		scienceSurplus = Math.Min(scienceSurplus, maximumStock);
		if (scienceSurplus <= 0f)
		{
			this.ScienceSurplusGroup.Visible = false;
			return;
		}
		this.ScienceSurplusGroup.Visible = true;
		this.ScienceSurplusLabel.Text = scienceSurplus.ToString(0, false, false) + " " + symbolString;
		// The tooltip quotes the BaseValue of the maximum-stock property, which is read separately
		// from the value used for the cap above.
		SimulationProperty property = this.InspectedEmpire.SimulationObject.GetProperty(SimulationProperties.Empire.MaximumEmpireResearchStock);
		this.ScienceSurplusGroup.AgeTooltip.Content = Gui.Localize("%ScienceSurplusDescription", property.BaseValue.ToString(0, false, false));
	}

	/// <summary>
	/// Remaining turns are computed for the whole list at once, in list order. During a drag the
	/// dragged technology is still in the list, so list indices stay aligned with this cache even
	/// though its item is hidden.
	/// </summary>
	private void RefreshQueue()
	{
		TechnologyDefinition[] array = new TechnologyDefinition[this.guiTechnologiesQueue.Count];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = this.guiTechnologiesQueue[i].TechnologyDefinition;
		}
		this.technologiesQueueRemainingTurnsCache = this.DepartmentOfScience.GetTechnologiesRemainingTurns(array);
		this.ResearchQueue.ReserveChildren(this.guiTechnologiesQueue.Count, this.ResearchQueueItemPrefab, "ResearchQueueItem");
		this.ResearchQueue.RefreshChildrenIList<GuiTechnology2>(this.guiTechnologiesQueue, new AgeTransform.RefreshTableItem<GuiTechnology2>(this.BindResearchQueueItem));
	}

	/// <summary>
	/// The dragged technology's item is hidden and left unbound. Every other item is bound with its
	/// list index and reads its remaining turns from the cache at that same index.
	/// </summary>
	private void BindResearchQueueItem(AgeTransform tableItem, GuiTechnology2 guiTechnology, int index)
	{
		ResearchQueueItem component = tableItem.GetComponent<ResearchQueueItem>();
		if (guiTechnology == this.draggedGuiTechnology)
		{
			tableItem.Visible = false;
			return;
		}
		component.Bind(guiTechnology, this.DepartmentOfScience, Gui.GuiService.GetWindow<TechnologyScreen>(true), index, base.gameObject);
		component.Refresh(this.technologiesQueueRemainingTurnsCache[index]);
	}

	/// <summary>
	/// The queue is disabled so its items take no input during the drag, then rebuilt so the
	/// dragged item hides. The drag frame stays hidden until SpecificUpdate first places it at the
	/// cursor.
	/// </summary>
	private void StartDrag(GuiTechnology2 guiTechnology)
	{
		this.draggedGuiTechnology = guiTechnology;
		this.DragFrame.Visible = false;
		this.DragImage.Image = guiTechnology.GetImage(Gui.ImageSize.Small);
		this.InsertionMarker.Visible = false;
		this.ResearchQueue.Enable = false;
		this.RefreshQueue();
	}

	/// <summary>
	/// draggedGuiTechnology is cleared before RefreshQueue, so the formerly dragged item is bound
	/// and shown again.
	/// </summary>
	private void CancelDrag()
	{
		this.ResearchQueue.Enable = true;
		this.draggedGuiTechnology = null;
		this.DragFrame.Visible = false;
		this.InsertionMarker.Visible = false;
		this.RefreshQueue();
	}

	private void OnDragStartedCb(GameObject obj)
	{
		// A drag only starts when at least two items are visible. Interaction is reset on both the
		// drag area and the item's button before the drag begins.
		if (this.ResearchQueue.GetVisibleChildrenCount() > 1)
		{
			AgeControlDragArea component = obj.GetComponent<AgeControlDragArea>();
			component.OnResetInteraction();
			ResearchQueueItem researchQueueItem = component.OnDragStartedDataObject as ResearchQueueItem;
			researchQueueItem.Button.OnResetInteraction();
			this.StartDrag(researchQueueItem.GuiTechnology);
		}
	}

	private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Only the start of a turn marks the panel dirty; other client states are ignored.
	/// </summary>
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	private void InspectedEmpire_Refreshed(object sender)
	{
		this.Dirty = true;
	}

	public AgePrimitiveLabel NetScienceLabel;

	public AgeTooltip NetScienceTooltip;

	public AgeTransform ScienceSurplusGroup;

	public AgePrimitiveLabel ScienceSurplusLabel;

	public AgeControlScrollView ResearchQueueSW;

	public AgeTransform ResearchQueue;

	public AgePrimitiveLabel EmptyResearchQueueLabel;

	public Transform ResearchQueueItemPrefab;

	public AgeTransform InsertionMarker;

	public AgeTransform DragFrame;

	public AgePrimitiveImage DragImage;

	private const float CursorOffset = 4f;

	private Empire privateInspectedEmpire;

	private DepartmentOfScience privateDepartmentOfScience;

	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	/// <summary>
	/// This is the caller's list, held by reference; a drop reorders it in place.
	/// </summary>
	private List<GuiTechnology2> guiTechnologiesQueue;

	/// <summary>
	/// Holds one remaining-turn count per queue entry, in the same order, and is replaced on each
	/// RefreshQueue.
	/// </summary>
	private int[] technologiesQueueRemainingTurnsCache;

	/// <summary>
	/// This is non-null only while a drag is in progress; SpecificUpdate returns at once when it is
	/// null.
	/// </summary>
	private GuiTechnology2 draggedGuiTechnology;
}
