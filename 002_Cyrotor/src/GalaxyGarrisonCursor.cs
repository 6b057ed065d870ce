/*
 * Provides the galaxy-map cursor mode for ordering selected fleets to move. While the move button
 * is held, hovering a node or a link previews a path for the first selected fleet that can reach
 * it. If no fleet can, the reasons are shown as failure infos. Releasing the button posts a go-to
 * order for each selected fleet that finds a path. The methods share three pieces of state:
 * isPrevisualizingPath, hoveredCursorTargets and the reused movementPreviewFailureInfos list. When
 * no preview is running, LateUpdate redraws the stored path of the chosen fleet every frame.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;
using Input = Cyrotor.Unity.Input.Input;


public class GalaxyGarrisonCursor : GalaxyCursor
{
	static readonly StaticString PathUsesPortalsLocalizationKey = "%ThisPathUsesPortalsDescription";

	static readonly MouseButton SelectButton = MouseButton.Left;

	static readonly MouseButton MoveButton = MouseButton.Right;

	private static int CompareFleetByMaxMovementPoints(Fleet fleet1, Fleet fleet2)
	{
		// Sorts in descending order of maximum movement after truncating to int. For example,
		// fleet1 = 4 and fleet2 = 6 gives 6 - 4 = 2, which is positive, so fleet2 sorts before
		// fleet1.
		return (int)fleet2.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement) - (int)fleet1.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement);
	}

	/// <summary>
	/// True from a move-button press that produced a preview until release. It is also cleared by
	/// deactivation or by a completed go-to order, and it decides whether LateUpdate previews or
	/// just redraws the stored path.
	/// </summary>
	private bool isPrevisualizingPath;

	/// <summary>
	/// Last seen state of the control key. It is only updated while previewing, so a toggle can be
	/// detected in LateUpdate.
	/// </summary>
	private bool controlKeyPressed;

	/// <summary>
	/// Targets under the cursor since the last enter. They are set to null on exit and on
	/// deactivation, so LateUpdate only re-previews while something is hovered.
	/// </summary>
	private Cyrotor.Unity.View.CursorTarget[] hoveredCursorTargets;
	/// <summary>
	/// A single list reused for every preview and diagnostic. It is cleared before each fleet is
	/// tried and after each release.
	/// </summary>
	private List<FailureInfo> movementPreviewFailureInfos = new List<FailureInfo>();

	public GalaxyGarrisonCursor()
	{
		this.isPrevisualizingPath = false;
		// Adds the line layer to the mask so that galaxy links can be hit and become
		// GalaxyLinkCursorTarget targets.
		this.LayerMask |= (1 << UnityEngine.LayerMask.NameToLayer(CursorManager.LineLayerName));
	}

	public List<GalaxyGarrison> GalaxyGarrisons { get; private set; }

	public override void LateUpdate()
	{
		base.LateUpdate();
		
		if (this.isPrevisualizingPath)
		{
			// Control adds IgnoreSupply in GetGalaxyPathToPosition, so a toggle changes the result
			// and the preview is recomputed on that frame only.
			bool newControlKeyPressed = Input.IsControlKeyDown();
			if (this.hoveredCursorTargets != null && this.controlKeyPressed != newControlKeyPressed)
			{
				this.ChooseFleetAndPrevisualizePath(this.hoveredCursorTargets);
			}
			this.controlKeyPressed = newControlKeyPressed;
		}
		else
		{
			// Clears and redraws the chosen fleet's stored path every frame while not previewing.
			this.UpdatePath();
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);

		if (activate)
		{
			// Choose garrisons.
			if (parameters.Length >= 1)
			{
				// A list parameter is used as the garrison list itself. A single garrison is
				// wrapped in a new list, and any other type leaves the previous list unchanged.
				if (parameters[0] is List<GalaxyGarrison>)
				{
					this.GalaxyGarrisons = parameters[0] as List<GalaxyGarrison>;
				}
				else if (parameters[0] is GalaxyGarrison)
				{
					this.GalaxyGarrisons = new List<GalaxyGarrison>();
					this.GalaxyGarrisons.Add(parameters[0] as GalaxyGarrison);
				}
			}
			// Called without force, so the fleet comes from the GUI selection and not from
			// GalaxyGarrisons.
			Fleet fleet = this.ChooseFleet();

			if (fleet != null)
			{
				// Update path.
				if (fleet.Position.IsInMovement || fleet.Path != null)
				{
					this.ClearPath();
					this.RenderPath(fleet, fleet.Path);
				}
			}
		}
		else
		{
			// Clear garrisons.
			this.GalaxyGarrisons = null;

			// Clear path.
			IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
			View.AssertNotNull(pathRendererService);
			pathRendererService.ClearPathData();

			// Clear failure infos.
			IGuiService guiService = Services.GetService<IGuiService>();
			Game.AssertNotNull(guiService);
			guiService.ClearFailureInfos();

			// Clear data.
			this.isPrevisualizingPath = false;
			this.hoveredCursorTargets = null;
		}

	}

	protected override void OnCursorClick(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorClick(mouseButton, cursorTargets);

		if (mouseButton == GalaxyGarrisonCursor.SelectButton)
		{
			// A select click on empty space, or on a lone link, switches back to the generic
			// galaxy cursor.
			if (cursorTargets == null || cursorTargets.Length == 0 || (cursorTargets.Length == 1 && cursorTargets[0] is GalaxyLinkCursorTarget))
			{
				this.CursorService.ChangeCursor(typeof(GalaxyCursor), this);
			}
		}
	}

	protected override void OnCursorDown(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorDown(mouseButton, cursorTargets);

		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			// Both down and up return early here, so no preview starts and no order is posted
			// while the view forbids fleet movement.
			if (galaxyView != null && !galaxyView.CanFleetMovementBeOrdered)
			{
				return;
			}
		}

		if (mouseButton == GalaxyGarrisonCursor.MoveButton)
		{
			// The flag is set before the call so that RenderPath, reached inside it, shows the
			// failure infos. It is then kept only if the preview reports true.
			this.isPrevisualizingPath = true;
			bool pathIsPrevisualized = this.ChooseFleetAndPrevisualizePath(cursorTargets);
			this.isPrevisualizingPath = pathIsPrevisualized;
		}
	}

	protected override void OnCursorEnter(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorEnter(cursorTargets);

		if (isPrevisualizingPath)
		{
			// Recomputes the preview for the newly entered targets while the button is held. The
			// targets are stored afterwards either way.
			this.ChooseFleetAndPrevisualizePath(cursorTargets);	
		}
		this.hoveredCursorTargets = cursorTargets;
	}

	protected override void OnCursorExit(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorExit(cursorTargets);

		if (this.isPrevisualizingPath)
		{
			// Leaving a target erases the drawn preview and messages but keeps
			// isPrevisualizingPath true, so the next enter previews again.
			IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
			Game.AssertNotNull(pathRendererService);
			pathRendererService.ClearPathData();

			IGuiService guiService = Services.GetService<IGuiService>();
			Game.AssertNotNull(guiService);
			guiService.ClearFailureInfos();
		}
		this.hoveredCursorTargets = null;
	}

	protected override void OnCursorUp(MouseButton mouseButton, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		base.OnCursorUp(mouseButton, cursorTargets);

		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null && !galaxyView.CanFleetMovementBeOrdered)
			{
				return;
			}
		}

		if (mouseButton == GalaxyGarrisonCursor.MoveButton && this.isPrevisualizingPath)
		{
			var fleets = this.GetFleetsToMove();

			bool pathIsPrevisualized = false;
			// Walks the sorted list from the end, lowest maximum movement first, and tries to post
			// a separate order for each fleet.
			for (int i = fleets.Count - 1; i >= 0; i--)
			{
				GalaxyPath galaxyPath = TryToMoveFleet(fleets[i], cursorTargets);
				if (galaxyPath != null)
				{
					pathIsPrevisualized = true;
				}
			}

			// Stays true if any order was posted, until OnGoToFleetEntityActionOrderComplete
			// clears it.
			this.isPrevisualizingPath = pathIsPrevisualized;

			IGuiService guiService = Services.GetService<IGuiService>();
			Game.AssertNotNull(guiService);
			guiService.ClearFailureInfos();

			this.movementPreviewFailureInfos.Clear();
		}
	}

	/// <summary>
	/// Returns the path when an order was posted, otherwise null. Fleets of another empire are
	/// refused unless debug full control is enabled.
	/// </summary>
	protected virtual GalaxyPath TryToMoveFleet(Fleet fleet, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (fleet.Empire != playerControllerRepositoryService.ActivePlayerController.Empire && !Gui.GuiService.DebugFullControlEnabled)
		{
			return null;
		}
		EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
		Game.AssertNotNull(entityActionDefinition);
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		View.AssertNotNull(pathfindingService);

		GalaxyPath galaxyPath = GetGalaxyPathToTargets(fleet, cursorTargets);
		if (galaxyPath == null)
		{
			return null;
		}

		EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(fleet, galaxyPath);
		if (entityActionContext == null)
		{
			return null;
		}

		// No failure list is passed, so a refused action just returns null with nothing shown.
		if (!entityActionDefinition.CanBeExecuted(fleet, entityActionContext, null))
		{
			return null;
		}

		Ticket ticket;
		Order order = new OrderEntityAction(fleet.Empire.Index, entityActionDefinition, fleet, entityActionContext);

		// The completion callback clears the preview flag when the order's ticket is raised.
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, this.OnGoToFleetEntityActionOrderComplete);

		return galaxyPath;
	}

	/// <summary>
	/// Ends the preview state once a posted go-to order completes.
	/// </summary>
	protected virtual void OnGoToFleetEntityActionOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		this.isPrevisualizingPath = false;
	}

	#region Cursor Target Methods

	/// <summary>
	/// Returns the fleet with the highest maximum movement among those GetFleetsToMove yields, or
	/// null if there are none.
	/// </summary>
	private Fleet ChooseFleet(bool force = false)
	{
		Fleet selectedFleet = null;

		var fleets = this.GetFleetsToMove(force);
		if (fleets.Count > 0)
		{
			selectedFleet = fleets[0];
		}

		return selectedFleet;
	}

	/// <summary>
	/// Returns true when there are selected fleets (even if none reaches the target) or when a
	/// single hangar is selected. Returns false otherwise.
	/// </summary>
	private bool ChooseFleetAndPrevisualizePath(Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		var fleets = this.GetFleetsToMove();

		// Looks for a fleet able to reach the asked path.
		if (fleets.Count > 0)
		{
			Fleet selectedFleet = null;
			GalaxyPath selectedGalaxyPath = null;
			// Stops at the first fleet with a path. For example, with A (6) and B (4) where only B
			// finds a path, B is chosen. If none succeeds, the list holds only the last fleet's
			// failures.
			for (int i = 0; i < fleets.Count; i++)
			{
				Fleet fleet = fleets[i];

				this.movementPreviewFailureInfos.Clear();

				var galaxyPath = this.GetGalaxyPathToTargets(fleet, cursorTargets, this.movementPreviewFailureInfos);

				if (galaxyPath != null)
				{
					// The result of CanBeExecuted is ignored here. The call only fills the failure
					// list, which RenderPath then displays alongside the path.
					EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
					Game.AssertNotNull(entityActionDefinition);

					EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(fleet, galaxyPath);
					if (entityActionContext != null)
					{
						// to get the failure info in the variable 
						entityActionDefinition.CanBeExecuted(fleet, entityActionContext, this.movementPreviewFailureInfos);
					}

					selectedFleet = fleet;
					selectedGalaxyPath = galaxyPath;
					break;
				}
			}

			if (selectedFleet != null)
			{
				var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				View.AssertNotNull(playerControllerRepositoryService);

				// Only the active player's fleets get a drawn preview. A debug-controlled foreign
				// fleet still counts as selected.
				if (selectedFleet.Empire == playerControllerRepositoryService.ActivePlayerController.Empire)
				{
					this.ClearPath();
					this.RenderPath(selectedFleet, selectedGalaxyPath);
				}
			}
			else if (this.movementPreviewFailureInfos.Count > 0)
			{
				// No fleet reached the target, so the reasons gathered for the last fleet tried
				// are displayed.
				IGuiService guiService = Services.GetService<IGuiService>();
				Game.AssertNotNull(guiService);
				guiService.SetFailureInfos(this.movementPreviewFailureInfos);
			}

			return true;
		}
		
		// Specific failure message for hangar, reason: most player put a fleet in a hangar, so they select a hangar and not the fleet.
		IGuiSelectedGarrisonsRepositoryService selectedGarrisonsService = Services.GetService<IGuiSelectedGarrisonsRepositoryService>();
		if (selectedGarrisonsService.Garrisons.Count == 1)
		{
			Hangar hangar = selectedGarrisonsService.Garrisons[0] as Hangar;
			if (hangar != null)
			{
				// Replaces any earlier failures with the single hangar message.
				this.movementPreviewFailureInfos.Clear();
				FailureInfo.Add(FailureFlags.HangarIsSelectedInsteadOfFleet, this.movementPreviewFailureInfos);
				IGuiService guiService = Services.GetService<IGuiService>();
				Game.AssertNotNull(guiService);
				guiService.SetFailureInfos(this.movementPreviewFailureInfos);
				return true;
			}
		}

		return false;
	}


	/// <summary>
	/// Collects non-destroyed fleets from the GUI selection. Only when the selection is empty and
	/// force is set does it fall back to the first own fleet in GalaxyGarrisons. The result is
	/// always sorted by descending maximum movement.
	/// </summary>
	private List<Fleet> GetFleetsToMove(bool force = false)
	{
		var fleets = new List<Fleet>();

		IGuiSelectedGarrisonsRepositoryService guiSelectedGarrisonsRepositoryService = Services.GetService<IGuiSelectedGarrisonsRepositoryService>();
		var selectedGarrisons = guiSelectedGarrisonsRepositoryService.Garrisons;

		if (selectedGarrisons.Count > 0)
		{
			for (int i = 0; i < selectedGarrisons.Count; i++)
			{
				var fleet = selectedGarrisons[i] as Fleet;
				if (fleet != null && !fleet.Destroyed)
				{
					fleets.Add(fleet);
				}
			}
		}
		else if(force)
		{
			var fleet = GetFirstFleet();
			if (fleet != null)
			{
				fleets.Add(fleet);
			}
		}

		fleets.Sort(CompareFleetByMaxMovementPoints);

		return fleets;
	}

	/// <summary>
	/// Returns the first non-null garrison whose Garrison is a fleet owned by the active player's
	/// empire, or null.
	/// </summary>
	private Fleet GetFirstFleet()
	{
		if (this.GalaxyGarrisons == null)
		{
			return null;
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerRepositoryService);

		var playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as global::Empire;
		for (int i = 0; i < this.GalaxyGarrisons.Count; i++)
		{
			if (this.GalaxyGarrisons[i] != null)
			{
				var fleet = this.GalaxyGarrisons[i].Garrison as Fleet;
				if (fleet != null && fleet.Empire == playerEmpire)
				{
					return fleet;
				}
			}
		}

		return null;
	}

	#endregion

	#region Path Methods

	/// <summary>
	/// A hovered node takes precedence over a hovered link. Null is returned when neither is
	/// hovered, and no failure info is added in that case.
	/// </summary>
	private GalaxyPath GetGalaxyPathToTargets(Fleet fleet, Cyrotor.Unity.View.CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null)
	{
		GalaxyNode firstHoveredGalaxyNode = this.GetFirstHoveredGalaxyNode(cursorTargets);
		if (firstHoveredGalaxyNode != null)
		{
			return GetGalaxyPathToNode(fleet, firstHoveredGalaxyNode.Node, failureInfos);
		}
		else
		{
			var galaxyLink = this.GetFirstHoveredCursorTarget<GalaxyLinkCursorTarget>(cursorTargets);
			if (galaxyLink != null && galaxyLink.Entity != null)
			{
				return GetGalaxyPathToLink(fleet, galaxyLink.Entity.Link, failureInfos);
			}
		}

		return null;
	}

	private GalaxyPath GetGalaxyPathToNode(Fleet fleet, GameNode gameNode, List<FailureInfo> failureInfos)
	{
		NodePosition pathGoalPosition = gameNode.NodePosition;

		return GetGalaxyPathToPosition(fleet, pathGoalPosition, failureInfos);
	}

	private GalaxyPath GetGalaxyPathToLink(Fleet fleet, Link link, List<FailureInfo> failureInfos)
	{
		// Links unknown to the fleet's empire yield null without any failure info.
		if (link.Exploration[fleet.Empire] == EntityExploration.State.Unknown)
		{
			// Don't compute the path.
			return null;
		}

		var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerRepositoryService);
		var playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as global::Empire;

		// Case 1: fleet is already moving throught the link, keep the same end position.
		bool linkIsAlreadyTraversed =
			fleet.Position.IsInMovement &&
			(
				(fleet.Position.Movement.Start == link.ExtremityNode1.NodePosition &&
				fleet.Position.Movement.Goal == link.ExtremityNode2.NodePosition)
				||
				(fleet.Position.Movement.Start == link.ExtremityNode2.NodePosition &&
				fleet.Position.Movement.Goal == link.ExtremityNode1.NodePosition)
			);
		// The fleet is crossing this link in either direction, so the path just targets its next
		// node and keeps its heading.
		if (linkIsAlreadyTraversed)
		{
			return GetGalaxyPathToPosition(fleet, fleet.Position.NextValidNodePosition, failureInfos);
		}

		// Case 2: fleet is not moving or targets another link, a generate a new path.
		NodePosition startOfNewPathPosition = NodePosition.Invalid;
		NodePosition endOfNewPathPosition = NodePosition.Invalid;

		// Sub case 2.1: fleet is in orbit and there is the clicked link in fleet reach.
		bool linkIsAlreadyInOrbitalReach =
			fleet.Position.IsInOrbit &&
			(link.ExtremityNode1.NodePosition == fleet.NodePosition || link.ExtremityNode2.NodePosition == fleet.NodePosition);

		// sub case 2.2: the link is in a kind a reachable, because node is known or there are free movements.
		bool linkIsIndirectlyReachable = !fleet.Position.IsInOrbit &&
			(link.ExtremityNode1.NodePosition == fleet.Position.NextValidNodePosition || link.ExtremityNode2.NodePosition == fleet.Position.NextValidNodePosition);

		// Uses the active player's empire, not the fleet's, and relies on the enum order of
		// exploration states.
		bool playerKnowLinkDestination = (link.Exploration.GetState(playerEmpire) <= EntityExploration.State.Explored);
		
		if (linkIsAlreadyInOrbitalReach || linkIsIndirectlyReachable)
		{
			// The start is the link end matching the fleet's next node. If neither end matches,
			// ExtremityNode2 is used as the start.
			if (link.ExtremityNode1.NodePosition == fleet.Position.NextValidNodePosition)
			{
				startOfNewPathPosition = link.ExtremityNode1.NodePosition;
				endOfNewPathPosition = link.ExtremityNode2.NodePosition;
			}
			else
			{
				startOfNewPathPosition = link.ExtremityNode2.NodePosition;
				endOfNewPathPosition = link.ExtremityNode1.NodePosition;
			}
		}
		else if (playerKnowLinkDestination)
		{
			// When only the link's destination is known, the crossing goes toward ExtremityNode2
			// if that node is unknown to the fleet's empire, otherwise toward ExtremityNode1.
			if (link.ExtremityNode2.Exploration[fleet.Empire] == EntityExploration.State.Unknown)
			{
				startOfNewPathPosition = link.ExtremityNode1.NodePosition;
				endOfNewPathPosition = link.ExtremityNode2.NodePosition;
			}
			else
			{
				startOfNewPathPosition = link.ExtremityNode2.NodePosition;
				endOfNewPathPosition = link.ExtremityNode1.NodePosition;
			}
		}

		// If no case matched, both positions stay Invalid and the method returns null.
		if (startOfNewPathPosition != NodePosition.Invalid && endOfNewPathPosition != NodePosition.Invalid)
		{
			// The path first reaches the link's start node, then one movement across the link is
			// appended if the crossing is possible.
			var galaxyPath = GetGalaxyPathToPosition(fleet, startOfNewPathPosition, failureInfos);

			if (galaxyPath == null)
			{
				return null;
			}

			IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
			View.AssertNotNull(pathfindingService);

			PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(fleet.GetPathfindingFlags());
			PathfindingTransitionCost linkPathfindingTransitionCost = pathfindingService.GetTransitionCost(fleet.GeneratePathfindingData(), startOfNewPathPosition, endOfNewPathPosition, pathfindingRequestSettings);
			float transitionCost = linkPathfindingTransitionCost.Cost;

			// An infinite transition cost means the fleet cannot cross the link.
			if (!float.IsInfinity(transitionCost))
			{
				if (!galaxyPath.AddMovement(endOfNewPathPosition, pathfindingService))
				{
					View.LogError("Could not add new movement to path");
				}
				return galaxyPath;
			}
			else if (failureInfos != null)
			{
				// The crossing is retried ignoring closed borders, but only if the fleet does not
				// already ignore them. A finite cost then means diplomacy blocks it; otherwise a
				// free movement is required. Without a failure list this falls through to null.
				if ((fleet.GetPathfindingFlags() & PathfindingFlags.IgnoreCloseBorder) != PathfindingFlags.IgnoreCloseBorder)
				{
					linkPathfindingTransitionCost = pathfindingService.GetTransitionCost(fleet.GeneratePathfindingData(), startOfNewPathPosition, endOfNewPathPosition, new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder));
					transitionCost = linkPathfindingTransitionCost.Cost;
					if (!float.IsInfinity(transitionCost))
					{
						FailureInfo.Add(FailureFlags.DiplomacyPreventsPassing, failureInfos);
						return null;
					}
				}

				FailureInfo.Add(FailureFlags.NeedFreeMovement, Movement.FreeMovementDescriptorName, failureInfos);
				return null;
			}
		}

		return null;
	}

	/// <summary>
	/// Plans from the fleet's next valid node. When no path exists and a failure list is given, it
	/// runs diagnostics in order and records only the first one that matches.
	/// </summary>
	private GalaxyPath GetGalaxyPathToPosition(Fleet fleet, NodePosition pathGoalPosition, List<FailureInfo> failureInfos)
	{
		NodePosition pathStartPosition = fleet.Position.NextValidNodePosition;

		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		View.AssertNotNull(pathfindingService);

		// Holding control lets the path ignore supply. The same extra flag is kept in every
		// diagnostic retry below.
		var flags = Input.IsControlKeyDown() ? PathfindingFlags.IgnoreSupply : PathfindingFlags.Default;
		PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(fleet.GetPathfindingFlags() | flags);
		GalaxyPath galaxyPath = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, pathfindingRequestSettings);
		if (galaxyPath != null || failureInfos == null)
		{
			return galaxyPath;
		}

		// Try to found why there is no path.
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		View.AssertNotNull(positioningService);
		GameNode fleetNextNode = positioningService.GetGameNode(fleet.Position.NextValidNodePosition);
		View.AssertNotNull(fleetNextNode);

		// Sub-case 2.1: unknown node.
		if (pathGoalPosition != fleet.Position.NextValidNodePosition && fleet.Position.NodePosition == NodePosition.Invalid && fleetNextNode.Exploration[fleet.Empire] < EntityExploration.State.Explored)
		{
			// Applies only when the fleet is between nodes, the goal is not its next node, and
			// that next node is not yet explored.
			FailureInfo.Add(FailureFlags.NextNodeUnknown, failureInfos);
			return null;
		}

		// Sub-case 2.2: player does not have the diplomacy path required.
		if ((fleet.GetPathfindingFlags() & PathfindingFlags.IgnoreCloseBorder) != PathfindingFlags.IgnoreCloseBorder)
		{
			// A path that exists once closed borders are ignored means only diplomacy is in the
			// way.
			galaxyPath = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder | flags));
			if (galaxyPath != null)
			{
				FailureInfo.Add(FailureFlags.DiplomacyPreventsPassing, failureInfos);
				return null;
			}
		}

		// Sub-case 2.3: there is free movement.
		galaxyPath = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(PathfindingFlags.IgnoreAll | flags));
		if (galaxyPath != null)
		{
			// A path that exists once everything is ignored is reported as no visible valid path.
			FailureInfo.Add(FailureFlags.CannotSeeValidPath, Movement.FreeMovementDescriptorName, failureInfos);
			return null;
		}

		// Sub-case 2.4: the path is unvalid because node is frozen.
		GameNode goalGameNode = positioningService.GetGameNode(pathGoalPosition);
		// A locked next node or goal node is reported as a frozen system.
		if (fleetNextNode.IsLocked || goalGameNode.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return null;
		}

		// Sub-case 2.5: there is a possible move but only throught other players lands.
		FailureInfo.Add(FailureFlags.NeedFreeMovement, Movement.FreeMovementDescriptorName, failureInfos);
		return null;
	}

	/// <summary>
	/// Always clears first, so a fleet without a stored path leaves nothing drawn.
	/// </summary>
	private void UpdatePath()
	{
		this.ClearPath();

		var firstFleet = this.ChooseFleet();
		if (firstFleet != null && firstFleet.Path != null)
		{
			this.RenderPath(firstFleet, firstFleet.Path);
		}
	}

	/// <summary>
	/// Draws only for the active player's fleets. While previewing it also shows the failure infos,
	/// with the portal message when the path uses portals. Nothing is drawn if the fleet has no
	/// game object with a GalaxyFleet component.
	/// </summary>
	private void RenderPath(Fleet fleet, GalaxyPath path)
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		View.AssertNotNull(playerControllerRepositoryService);

		if (fleet.Empire == playerControllerRepositoryService.ActivePlayerController.Empire)
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			View.AssertNotNull(guiService);
			if (this.isPrevisualizingPath)
			{
				if (path.UsesPortals)
				{
					guiService.SetFailureInfos(GalaxyGarrisonCursor.PathUsesPortalsLocalizationKey, movementPreviewFailureInfos);
				}
				else
				{
					guiService.SetFailureInfos(movementPreviewFailureInfos);
				}
			}

			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			View.AssertNotNull(galaxyEntityFactoryService);
			GameObject gameObject = null;
			if (galaxyEntityFactoryService.TryGetValue(fleet.GUID, out gameObject))
			{
				GalaxyFleet galaxyFleet = gameObject.GetComponent<GalaxyFleet>();
				if (galaxyFleet != null)
				{
					IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
					View.AssertNotNull(pathRendererService);
					// The fleet's current movement is passed along with the path so the renderer
					// can include the segment already in progress.
					pathRendererService.RenderPath(fleet.Position.Movement, path, galaxyFleet.GeneratePathfindingRendererData());
				}
			}
		}
	}

	/// <summary>
	/// Erases both the drawn path and the failure messages. Callers use it before every redraw so
	/// stale previews never stack.
	/// </summary>
	private void ClearPath()
	{
		IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
		Game.AssertNotNull(pathRendererService);
		pathRendererService.ClearPathData();

		IGuiService guiService = Services.GetService<IGuiService>();
		Game.AssertNotNull(guiService);
		guiService.ClearFailureInfos();
	}

	#endregion

}
