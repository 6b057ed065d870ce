/*
 * Shows a colonized star system's pending construction queue as a table of construction lines,
 * which is rebuilt whenever the panel is marked dirty. Bind hooks the panel to the system, its
 * node, the empire's treasury and industry agencies, the galaxy and the end-turn service. Each
 * property setter moves its event handlers from the old object to the new one, and the handlers
 * mostly just set Dirty so that Refresh rebuilds the lines. Dragging a line reorders the lines on
 * screen and auto-scrolls near the edges; releasing it posts a move order. Cancelling a line posts
 * a cancel order, asking for confirmation first if the construction is already invested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;


public class StarSystemQueuePanel : GuiPanel
{
	public Transform ConstructionLinePrefab;

	public AgeTransform ConstructionLinesTable;

	public AgeControlScrollView ConstructionLinesScrollView;

	public AgeControlButton ExpandButton;

	/// <summary>
	/// Reset to zero at each Refresh and passed by ref to every line in queue order, so each line
	/// sees the value as left by the lines above it.
	/// </summary>
	private int turnOffset;

	/// <summary>
	/// Non-null exactly while a drag is in progress; IsDragInProgress only tests this field.
	/// </summary>
	private ConstructionLine draggedConstructionLine;

	private ConstructionQueue privateConstructionQueue;

	private StarSystemNode privateStarSystemNode;

	private ColonizedStarSystem privateColonizedStarSystem;

	private DepartmentOfIndustry privateDepartmentOfIndustry;

	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	private Galaxy privateGalaxy;

	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Holds the construction whose confirmation box is open, because the message-box callback
	/// carries no construction; it is not cleared after the answer.
	/// </summary>
	private Construction confirmedCanceledConstruction;

	/// <summary>
	/// Unscaled value; code reads RealAutoScrollThreshold, which applies the current upscale
	/// factor.
	/// </summary>
	private readonly float autoScrollThreshold = 20f;

	/// <summary>
	/// Cleared at each Refresh and shared by all lines of one pass, like turnOffset.
	/// </summary>
	private readonly List<IStock> previousStockSurplus = new List<IStock>();

	/// <summary>
	/// Snapshot of the table children that were visible with non-zero alpha when the drag began;
	/// during the drag its order is the on-screen order and is written back as sibling indices.
	/// </summary>
	private List<AgeTransform> visibleLinesDuringDrag = new List<AgeTransform>();

	/// <summary>
	/// Detaches from the previous queue before attaching to the new one, so the panel never listens
	/// to two queues; assigning null only detaches.
	/// </summary>
	public ConstructionQueue ConstructionQueue
	{
		get
		{
			return privateConstructionQueue;
		}
		set
		{
			if (privateConstructionQueue != null)
			{
				privateConstructionQueue.CollectionChanged -= ConstructionQueue_CollectionChanged;
			}
			privateConstructionQueue = value;
			if (privateConstructionQueue != null)
			{
				privateConstructionQueue.CollectionChanged += ConstructionQueue_CollectionChanged;
			}
		}
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			return privateStarSystemNode;
		}
		private set
		{
			if (privateStarSystemNode != null)
			{
				privateStarSystemNode.Refreshed -= StarSystemNode_Refreshed;
			}
			privateStarSystemNode = value;
			if (privateStarSystemNode != null)
			{
				privateStarSystemNode.Refreshed += StarSystemNode_Refreshed;
			}
		}
	}

	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return privateColonizedStarSystem;
		}
		private set
		{
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
			}
			privateColonizedStarSystem = value;
			if (privateColonizedStarSystem != null)
			{
				privateColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return privateDepartmentOfTheTreasury;
		}
		set
		{
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
				privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			privateDepartmentOfTheTreasury = value;
			if (privateDepartmentOfTheTreasury != null)
			{
				privateDepartmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
				privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}

	/// <summary>
	/// The add list and the remove list name the same thirteen constructible types; a type added to
	/// one must be added to the other, or its handler stays attached after Unbind.
	/// </summary>
	private DepartmentOfIndustry DepartmentOfIndustry
	{
		get
		{
			return privateDepartmentOfIndustry;
		}
		set
		{
			if (privateDepartmentOfIndustry != null)
			{
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetActionImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<ShipDesign>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetTerraformationDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
			}
			privateDepartmentOfIndustry = value;
			if (privateDepartmentOfIndustry != null)
			{
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetActionImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<ShipDesign>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<PlanetTerraformationDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
				privateDepartmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_ConstructionChange);
			}
		}
	}

	private Galaxy Galaxy
	{
		get
		{
			return privateGalaxy;
		}
		set
		{
			if (privateGalaxy != null)
			{
				privateGalaxy.OnPlanetColonization -= Galaxy_OnPlanetColonization;
			}
			privateGalaxy = value;
			if (privateGalaxy != null)
			{
				privateGalaxy.OnPlanetColonization += Galaxy_OnPlanetColonization;
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		set
		{
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// For example, at an upscale factor of 2 the auto-scroll band is 40 units tall.
	/// </summary>
	private float RealAutoScrollThreshold
	{
		get
		{
			return autoScrollThreshold * AgeUtils.CurrentUpscaleFactor();
		}
	}

	/// <summary>
	/// ColonizedStarSystem is assigned first because every later step reads its Node or Empire.
	/// When the system has no queue, the error is logged and Dirty stays unset, but the other
	/// handlers remain attached.
	/// </summary>
	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		ColonizedStarSystem = colonizedStarSystem;
		StarSystemNode = ColonizedStarSystem.Node;
		DepartmentOfTheTreasury = ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfIndustry = ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
		Galaxy = Gui.Game.Galaxy;
		EndTurnService = Services.GetService<IEndTurnService>();
		ConstructionQueue constructionQueue = DepartmentOfIndustry.GetConstructionQueue(ColonizedStarSystem);
		if (constructionQueue == null)
		{
			Gui.LogError("The ColonizedStarSystem '{0}' doesn't have any construction queue.", new object[1] { ColonizedStarSystem.Name });
		}
		else
		{
			ConstructionQueue = constructionQueue;
			base.Dirty = true;
		}
	}

	/// <summary>
	/// Each setter detaches its handlers when set to null, so this must run before the panel is
	/// dropped or rebound elsewhere. turnOffset and any drag in progress are not reset here.
	/// </summary>
	public void Unbind()
	{
		foreach (ConstructionLine child in ConstructionLinesTable.GetChildren<ConstructionLine>(true))
		{
			child.Unbind();
		}
		ColonizedStarSystem = null;
		StarSystemNode = null;
		EndTurnService = null;
		Galaxy = null;
		DepartmentOfIndustry = null;
		DepartmentOfTheTreasury = null;
		ConstructionQueue = null;
		confirmedCanceledConstruction = null;
		previousStockSurplus.Clear();
	}

	public bool IsDragInProgress()
	{
		return draggedConstructionLine != null;
	}

	/// <summary>
	/// The 4-unit shift to the right marks the lifted line. Only visible, non-transparent children
	/// are snapshotted, so spare children reserved by Refresh take no part in reordering.
	/// </summary>
	public void OnDragStarted(ConstructionLine constructionLine)
	{
		draggedConstructionLine = constructionLine;
		draggedConstructionLine.AgeTransform.X += 4f;
		visibleLinesDuringDrag.Clear();
		for (int i = 0; i < ConstructionLinesTable.Children.Count; i++)
		{
			if (ConstructionLinesTable.Children[i].Visible && ConstructionLinesTable.Children[i].Alpha > 0f)
			{
				visibleLinesDuringDrag.Add(ConstructionLinesTable.Children[i]);
			}
		}
		Gui.AddMouseCursorKey("DragDrop");
	}

	/// <summary>
	/// Finds the first other line whose vertical span contains the dragged line's centre and moves
	/// the dragged line into that slot. Example: with A, B, C and A dragged, if A's centre enters
	/// B's span (i = 1), the list becomes B, A, C and the sibling indices become 0, 1, 2.
	/// </summary>
	public void OnDragMoved(Vector2 offset)
	{
		if (!IsDragInProgress())
		{
			return;
		}
		draggedConstructionLine.AgeTransform.X -= offset.x;
		for (int i = 0; i < visibleLinesDuringDrag.Count; i++)
		{
			if (!(visibleLinesDuringDrag[i] == draggedConstructionLine.AgeTransform) && visibleLinesDuringDrag[i].Y < draggedConstructionLine.AgeTransform.CenterY && visibleLinesDuringDrag[i].Bottom > draggedConstructionLine.AgeTransform.CenterY)
			{
				int index = visibleLinesDuringDrag.IndexOf(draggedConstructionLine.AgeTransform);
				visibleLinesDuringDrag.RemoveAt(index);
				visibleLinesDuringDrag.Insert(i, draggedConstructionLine.AgeTransform);
				for (int j = 0; j < visibleLinesDuringDrag.Count; j++)
				{
					visibleLinesDuringDrag[j].transform.SetSiblingIndex(j);
				}
				// The table sort re-lays every child, so the dragged line's Y is saved and
				// restored to keep it under the cursor, and its 4-unit shift is applied again.
				float y = draggedConstructionLine.AgeTransform.Y;
				// IsTable is switched on only around Sort and off afterwards, the same pattern
				// Refresh uses around layout.
				ConstructionLinesTable.IsTable = true;
				ConstructionLinesTable.Sort();
				ConstructionLinesTable.IsTable = false;
				draggedConstructionLine.AgeTransform.Y = y;
				draggedConstructionLine.AgeTransform.X += 4f;
				break;
			}
		}
	}

	/// <summary>
	/// The dragged line's final sibling index is taken as its target position in the queue. If it
	/// equals the construction's current queue index, no order is sent; the drag is cancelled and
	/// Dirty set so the layout snaps back.
	/// </summary>
	public void OnDragCompleted()
	{
		if (!IsDragInProgress())
		{
			return;
		}
		Gui.RemoveMouseCursorKey("DragDrop");
		int siblingIndex = draggedConstructionLine.transform.GetSiblingIndex();
		if (ConstructionQueue.IndexOf(draggedConstructionLine.Construction) == siblingIndex)
		{
			CancelDrag();
			base.Dirty = true;
			return;
		}
		// Otherwise a move order carries the new index. The dragged line is cleared right away,
		// and the panel is redrawn only when some event marks it dirty.
		Order order = new OrderMoveConstruction(ColonizedStarSystem.Empire.Index, ColonizedStarSystem.GUID, draggedConstructionLine.Construction.GUID, siblingIndex);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Gui.AssertNotNull(playerControllerRepositoryService);
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		draggedConstructionLine = null;
	}

	/// <summary>
	/// Hiding mid-drag would otherwise leave the drag cursor key and the drag area active.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		if (IsDragInProgress())
		{
			Gui.RemoveMouseCursorKey("DragDrop");
			CancelDrag();
		}
	}

	/// <summary>
	/// Logs and stops when there is no system, no empire or no queue. Otherwise it ensures there
	/// are enough children, binds each pending construction to the child at the same index, unbinds
	/// the surplus children and lays the table out. It then enables the table only while the client
	/// state is ready, dropping any drag when it is not.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (ColonizedStarSystem == null)
		{
			Gui.LogWarning("Trying to refresh StarSystemQueuePanel without any ColonizedStarSystem.");
			return;
		}
		if (ColonizedStarSystem.Empire == null)
		{
			Gui.LogError("The ColonizedStarSystem '{0}' doesn't have any Empire.", new object[1] { ColonizedStarSystem.Name });
			return;
		}
		ConstructionQueue constructionQueue = DepartmentOfIndustry.GetConstructionQueue(ColonizedStarSystem);
		if (constructionQueue == null)
		{
			Gui.LogError("The ColonizedStarSystem '{0}' doesn't have any construction queue.", new object[1] { ColonizedStarSystem.Name });
			return;
		}
		// Both running values are reset before binding so the first line starts from a clean
		// state.
		turnOffset = 0;
		previousStockSurplus.Clear();
		ConstructionLinesTable.IsTable = true;
		ConstructionLinesTable.ReserveChildren(constructionQueue.PendingConstructions.Count, ConstructionLinePrefab, "ConstructionLine");
		ConstructionLinesTable.RefreshChildrenIList<Construction>(constructionQueue.PendingConstructions, BindConstructionLine);
		// Example: if the queue shrinks from 5 to 3, children 3 and 4 remain in the table but are
		// unbound.
		for (int i = constructionQueue.PendingConstructions.Count; i < ConstructionLinesTable.Children.Count; i++)
		{
			ConstructionLine component = ConstructionLinesTable.Children[i].GetComponent<ConstructionLine>();
			if (component != null)
			{
				component.Unbind();
			}
		}
		ConstructionLinesTable.ArrangeChildren(false);
		ConstructionLinesScrollView.OnPositionRecomputed();
		ConstructionLinesTable.IsTable = false;
		bool clientStateReady = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		if (!clientStateReady && IsDragInProgress())
		{
			Gui.RemoveMouseCursorKey("DragDrop");
			CancelDrag();
		}
		ConstructionLinesTable.Enable = clientStateReady;
	}

	/// <summary>
	/// During a drag, a cursor within the threshold of the scroll view's yMin scrolls by minus a
	/// tenth of the threshold on each update, and near yMax by plus a tenth. At factor 1 that is 2
	/// units per update. OnDragMoved with a zero offset then re-checks for a swap, because the
	/// lines have moved under the dragged line.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (IsDragInProgress())
		{
			Rect globalPosition = ConstructionLinesScrollView.AgeTransform.GetGlobalPosition();
			if (AgeManager.Instance.Cursor.y - globalPosition.yMin < RealAutoScrollThreshold)
			{
				ScrollQueue((0f - RealAutoScrollThreshold) * 0.1f);
				OnDragMoved(new Vector2(0f, 0f));
			}
			else if (globalPosition.yMax - AgeManager.Instance.Cursor.y < RealAutoScrollThreshold)
			{
				ScrollQueue(RealAutoScrollThreshold * 0.1f);
				OnDragMoved(new Vector2(0f, 0f));
			}
		}
	}

	/// <summary>
	/// VirtualArea.Y is read before and after the scroll message, and the dragged line is moved by
	/// the difference so it stays put relative to the cursor. Example: if Y goes from 100 to 98,
	/// the dragged line's Y grows by 2.
	/// </summary>
	private void ScrollQueue(float offsetY)
	{
		float y = ConstructionLinesScrollView.VirtualArea.Y;
		ConstructionLinesScrollView.gameObject.SendMessage("OnScrollOffset", new Vector2(0f, offsetY));
		if (draggedConstructionLine != null)
		{
			draggedConstructionLine.AgeTransform.Y += y - ConstructionLinesScrollView.VirtualArea.Y;
		}
	}

	/// <summary>
	/// Resets the drag area and the main button's interaction state. It does not remove the
	/// DragDrop cursor key; each caller removes it first.
	/// </summary>
	private void CancelDrag()
	{
		if (IsDragInProgress())
		{
			draggedConstructionLine.GetComponent<AgeControlDragArea>().CancelDrag();
			draggedConstructionLine.MainButton.GetComponent<AgeControlButton>().OnResetInteraction();
			draggedConstructionLine = null;
		}
	}

	/// <summary>
	/// Called once per pending construction; index is the construction's position in the queue and
	/// is handed to the line together with the shared running values.
	/// </summary>
	private void BindConstructionLine(AgeTransform tableitem, Construction construction, int index)
	{
		ConstructionLine component = tableitem.GetComponent<ConstructionLine>();
		if (component != null)
		{
			component.Bind(construction, ColonizedStarSystem, base.gameObject);
			component.Refresh(index, ref turnOffset, previousStockSurplus);
		}
	}

	/// <summary>
	/// Ignored while a drag is in progress. An already-invested construction is remembered and a
	/// confirmation box is shown; otherwise the cancel order is posted at once for the active
	/// player's empire.
	/// </summary>
	private void OnCancelConstruction(ConstructionLine constructionLine)
	{
		if (!IsDragInProgress())
		{
			if (constructionLine.Construction.IsAlreadyInvested)
			{
				confirmedCanceledConstruction = constructionLine.Construction;
				IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(constructionLine.Construction.ConstructibleElement);
				MessageBoxResultEventArgs.EventHandler handler = OnConfirmCancelConstruction;
				Gui.GuiService.ShowMessage(Gui.Localize("%StarSystemCancelConstructionConfirmation", Gui.Localize(guiConstructible.Title)), MessageBoxType.IMPORTANT, handler, "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
			}
			else
			{
				PlayerController activePlayerController = Gui.GetActivePlayerController();
				Order order = new OrderCancelConstruction(activePlayerController.Empire.Index, ColonizedStarSystem.GUID, constructionLine.Construction.GUID);
				activePlayerController.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// Only an Ok answer posts the order, using the construction remembered when the box was
	/// opened.
	/// </summary>
	private void OnConfirmCancelConstruction(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderCancelConstruction(activePlayerController.Empire.Index, ColonizedStarSystem.GUID, confirmedCanceledConstruction.GUID);
			activePlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// Any queue change breaks the match between sibling index and queue index, so an ongoing drag
	/// is dropped before the rebuild.
	/// </summary>
	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Gui.RemoveMouseCursorKey("DragDrop");
		CancelDrag();
		base.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		base.Dirty = true;
	}

	private void DepartmentOfIndustry_ConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void Galaxy_OnPlanetColonization(object sender, PlanetColonizationEventArgs e)
	{
		base.Dirty = true;
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		base.Dirty = true;
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		base.Dirty = true;
	}

	/// <summary>
	/// Reacts only when the client enters one of these two turn states, so that Refresh re-reads
	/// client readiness and enables or disables the table to match.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			base.Dirty = true;
		}
	}
}
