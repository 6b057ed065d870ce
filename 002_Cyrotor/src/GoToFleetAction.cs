/*
 * Moves a fleet along a galaxy path one leg at a time. On each server update, it posts either a
 * MoveTo or a UsePortal sub-action order and waits for that order's ticket to be raised before
 * planning the next leg. When the fleet stands on the path destination, it posts its own
 * termination. The locked flag gates movement: it starts locked unless the context asks to start
 * automatically, every client end of turn locks it again, and Continue unlocks it. On the client,
 * ClientUpdate trims the path to the fleet's next node and flags arrival. Load and Release add and
 * remove the destination on the empire's auto-exploration ignore list.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;

public class GoToFleetAction : FleetAction
{
	/// <summary>
	/// Registry keys read by FleetStartDelay and TryToMoveFleet; delays are divided by the speed
	/// multiplier and speeds are multiplied by it.
	/// </summary>
	public static readonly StaticString FleetBaseSpeedRegistryKey = new StaticString("Gameplay/Empire/Agencies/DepartmentOfLabour/FleetBaseSpeed");
	public static readonly StaticString FleetBaseWormholeSpeedRegistryKey = new StaticString("Gameplay/Empire/Agencies/DepartmentOfLabour/FleetBaseWormholeSpeed");
	public static readonly StaticString FleetBaseTransitionTimeRegistryKey = new StaticString("Gameplay/Empire/Agencies/DepartmentOfLabour/FleetBaseTransitionTime");
	public static readonly StaticString FleetStartDelayRegistryKey = new StaticString("Gameplay/Empire/Agencies/DepartmentOfLabour/FleetStartDelay");

	public GoToFleetAction(ulong entityActionID, GoToFleetActionDefinition definition, Fleet initiator, EntityActionContext_GalaxyPath context)
		: base(entityActionID, definition, initiator, context)
	{ }

	protected GoToFleetAction()
		: base()
	{ }

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		// Both flags are element attributes, but the binary Serialize writes only locked.
		locked = serializer.SerializeAttribute<bool>("Locked", locked);
		hasReachedDestination = serializer.SerializeAttribute<bool>("HasReachedDestination", hasReachedDestination);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}
	
	/// <summary>
	/// Divides the registry delay by the speed multiplier when the multiplier is positive. Example:
	/// a delay of 2 with multiplier 4 gives 0.5, while a multiplier of 0 returns the raw 2.
	/// </summary>
	public static float FleetStartDelay
	{
		get {
			float startDelay = Runtime.Registry.GetValue<float>(FleetStartDelayRegistryKey);
			float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
			if (fleetSpeedMultiplier > 0f)
			{
				return startDelay / FleetAction.FleetSpeedMultiplier;
			}
			return startDelay;
		}
	}

	public override bool TerminateOnInterception
	{
		get
		{
			return true;
		}
	}

	public EntityActionContext_GalaxyPath Context_GalaxyPath
	{
		get { return Context as EntityActionContext_GalaxyPath; }
	}

	/// <summary>
	/// Gate used by ServerUpdate before planning a leg. Reaching the destination, being locked,
	/// having no fleet, being intercepted, already moving, having no movement points left or being
	/// in an encounter each block movement.
	/// </summary>
	public bool IsReadyToMove
	{
		get 
		{
			if (hasReachedDestination)
			{
				return false;
			}

			if (locked)
			{
				return false;
			}

			if (Fleet == null)
			{
				return false;
			}

			if (Fleet.HasBeenIntercepted)
			{
				return false;
			}

			if (Fleet.IsMoving)
			{
				return false;
			}

			float currentMovementPoints = Fleet.CurrentMovementPoints;
			if (currentMovementPoints <= 0)
			{
				return false;
			}

			if (Fleet.IsInEncounter)
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Looser than IsReadyToMove: it ignores the lock, arrival, interception and encounters, and
	/// only rejects a missing, destroyed or moving fleet or one with no movement points.
	/// </summary>
	public bool IsAbleToMove
	{
		get
		{
			if (Fleet == null || Fleet.Destroyed)
			{
				return false;
			}

			if (Fleet.IsMoving)
			{
				return false;
			}

			float currentMovementPoints = Fleet.CurrentMovementPoints;
			if (currentMovementPoints <= 0)
			{
				return false;
			}

			return true;
		}
	}

	public bool IsLocked
	{
		get
		{
			return locked;
		}
	}

	protected GoToFleetActionDefinition GoToFleetActionDefinition
	{
		get { return Definition as GoToFleetActionDefinition; }
	}

	public override bool Load()
	{
		if (base.Load() == false)
			return false;

		// The destination is ignored by auto-exploration while this action is loaded. The agency
		// is kept so that Release can remove the same node again.
		if (Context_GalaxyPath != null)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game.AssertNotNull(gameService);
			Game game = gameService.Game as global::Game;
			Game.AssertNotNull(game);
			departmentOfTransportation = game.Empires[this.FleetEmpireIndex].GetAgency<DepartmentOfTransportation>();
			if (departmentOfTransportation != null)
			{
				departmentOfTransportation.AddNodeToAutoExplorationIgnoreList(this.Context_GalaxyPath.Path.Destination);
			}
		}

		return true;
	}

	public override void Release()
	{
		// Undoes the registration only if Load made it, and clears the reference so the removal
		// happens once.
		if (departmentOfTransportation != null)
		{
			departmentOfTransportation.RemoveNodeFromAutoExplorationIgnoreList(this.Context_GalaxyPath.Path.Destination);
			departmentOfTransportation = null;
		}
		base.Release();
	}

	public void Continue()
	{
		// Lets the next ServerUpdate plan a leg, provided the other IsReadyToMove conditions hold.
		locked = false;
	}

	public override void Serialize(System.IO.BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(locked);
	}

	public override void Deserialize(System.IO.BinaryReader reader)
	{
		base.Deserialize(reader);
		locked = reader.ReadBoolean();
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// Each end of turn locks the action, so movement pauses until Continue is called.
		locked = true;
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}

		// Unless the context starts automatically, the action waits locked for Continue.
		locked = !Context_GalaxyPath.StartAutomatically;
		return true;
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);

		// An action whose fleet belongs to another empire posts a termination under the
		// controller's empire index and stops here.
		if (Fleet.Empire != playerController.Empire)
		{
			Game.LogError("{0}", "Invalid empire detected for GoToAction. This action will now stop.");
			OrderTerminateEntityAction order = new OrderTerminateEntityAction(playerController.Empire.Index, Id);
			playerController.PostOrder(order);
			SetAsWaitingForTerminationSignal();
			return;
		}

		// if a ticket is here it means we're already processing a sub-action (MoveTo or UsePortal), nothing to do
		if (orderTicket != null)
		{
			return;
		}

		Game.AssertNotNull(Fleet);
		Game.AssertNotNull(Context_GalaxyPath);
		// Arrival is checked before any movement, so a fleet standing on the destination is never
		// given another leg.
		if (Fleet.Position.NodePosition == Context_GalaxyPath.Path.Destination)
		{
			ServerOnDestinationReached(playerController);
		}
		else if (IsReadyToMove)
		{
			TryToMoveFleet(playerController);
		}
	}

	#region Orders processed callback
	void OnMoveToOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		// The ticket is cleared whatever the result, so a failed MoveTo is only logged and the
		// next ServerUpdate may plan the leg again.
		orderTicket = null;
		if (e.Result != PostOrderResponse.Processed)
		{
			Game.LogWarning("{0} #{1}: MoveTo order failed.", GetType(), Id);
			return;
		}
	}

	void OnUsePortalOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		// Same as the MoveTo callback: the ticket is cleared, so a failed portal use is retried on
		// a later update.
		orderTicket = null;
		if (e.Result != PostOrderResponse.Processed)
		{
			Game.LogWarning("{0} #{1}: UsePortal order failed.", GetType(), Id);
			return;
		}
	}
	#endregion // Orders processed callback

	public override string ToString()
	{
		if (Context_GalaxyPath != null && Context_GalaxyPath.Path != null)
		{
			return string.Format("{0}, Path: {1}", base.ToString(), Context_GalaxyPath.Path.ToString());
		}
		else
		{
			return base.ToString();
		}
	}

	protected virtual void ServerOnDestinationReached(PlayerController playerController)
	{
		// if fleet has been intercepted it means this action cannot complete until it's released by antoher player, do not terminate
		if (Fleet.HasBeenIntercepted)
		{
			return;
		}

		SetAsWaitingForTerminationSignal();
		Order order = new OrderTerminateEntityAction(this.FleetEmpireIndex, Id);
		playerController.PostOrder(order);
	}

	/// <summary>
	/// A null fleet is only logged; base finalization runs in both cases.
	/// </summary>
	protected override void ClientFinalize()
	{
		if (Fleet == null)
		{
			Diagnostics.LogError("GoToFleetAction: Fleet is null");
		}
		else
		{
			Fleet.OnGoToEnd();
		}
		base.ClientFinalize();
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();

		// Interception is cleared before OnGoToStart when the definition asks for it, so
		// IsReadyToMove is not blocked by an earlier interception.
		if (GoToFleetActionDefinition.ClearInterceptionStatus)
		{
			Fleet.HasBeenIntercepted = false;
		}

		Fleet.OnGoToStart(Context_GalaxyPath.Path);
	}

	protected override void ClientUpdate()
	{
		base.ClientUpdate();

		// After arrival, path trimming and the destination check stop.
		if (hasReachedDestination)
		{
			return;
		}

		Game.AssertNotNull(Context_GalaxyPath);
		Game.AssertNotNull(Context_GalaxyPath.Path);
		Game.AssertNotNull(Fleet);
		Game.AssertNotNull(Fleet.Position);

		try
		{
			// When the fleet's next valid node differs from the path start, the path is advanced
			// to that node and handed back to the fleet. Any exception is logged and not rethrown,
			// so the arrival check below still runs.
			NodePosition fleetNextPosition = Fleet.Position.NextValidNodePosition;
			if (fleetNextPosition != Context_GalaxyPath.Path.Start)
			{
				IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
				Context_GalaxyPath.Path.MoveToPosition(fleetNextPosition, pathfindingService);
				Fleet.SetPath(Context_GalaxyPath.Path);
			}
		}
		catch (Exception ex)
		{
			Diagnostics.LogError(Diagnostics.Flags.Action, "Can't update GoToFleetAction for empire {0} fleet {1} (positionned on {2}).", FleetEmpireIndex, Fleet.GUID, Fleet.Position);
			Diagnostics.LogException(ex);
		}

		if (Fleet.Position.NodePosition == Context_GalaxyPath.Path.Destination)
		{
			ClientOnDestinationReached();
		}
	}

	protected virtual void ClientOnDestinationReached()
	{
		// This flag also makes IsReadyToMove return false from then on.
		hasReachedDestination = true;
	}

	/// <summary>
	/// Plans one leg. A fleet already partway along an edge resumes that edge from its current
	/// progress with no delay. Otherwise the fleet must stand on the path start, it heads to the
	/// next node, and the delay is the scaled transition time plus FleetStartDelay.
	/// </summary>
	private void TryToMoveFleet(PlayerController playerController)
	{
		Game.AssertNotNull(Fleet.Position);

		NodePosition start = NodePosition.Invalid;
		NodePosition goal = NodePosition.Invalid;
		float start_progress = 0f;
		float delay = 0f;

		float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;

		if (Fleet.Position.IsInMovement)
		{
			Movement movement = Fleet.Position.Movement;
			// An ongoing movement is required to be heading toward the current path start.
			Game.Assert(movement.Goal == Context_GalaxyPath.Path.Start, "Trying to move {0} to {1} but fleet is moving to {2}", Fleet, Context_GalaxyPath.Path.Start, movement.Goal);
			start_progress = movement.Progress;
			start = movement.Start;
			goal = movement.Goal;
		}
		else
		{
			Game.Assert(Fleet.Position.NodePosition == Context_GalaxyPath.Path.Start);
			start_progress = 0f;
			start = Context_GalaxyPath.Path.Start;
			goal = Context_GalaxyPath.Path.Next;

			float transitionTime = Runtime.Registry.GetValue<float>(FleetBaseTransitionTimeRegistryKey);
			if (fleetSpeedMultiplier > 0f)
			{
				transitionTime /= fleetSpeedMultiplier;
			}
			delay = transitionTime + FleetStartDelay;
		}

		PathfindingData pathfindingData = Fleet.GeneratePathfindingData();
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		Game.AssertNotNull(pathfindingService);

		PathfindingRequestSettings settings = Context_GalaxyPath.Path.Settings;
		// When resuming mid-edge, portal transitions are excluded from the cost query.
		if (Fleet.Position.IsInMovement)
		{
			settings.Flags |= PathfindingFlags.NoPortals;
		}

		PathfindingTransitionCost transitionCost = pathfindingService.GetTransitionCost(pathfindingData, start, goal, settings);
		float transitionCostValue = transitionCost.Cost;
		// An infinite cost means no passable transition, so the action cancels itself instead of
		// moving.
		if (float.IsInfinity(transitionCost.Cost))
		{
			Order order = new OrderCancelEntityAction(FleetEmpireIndex, Id, false);
			playerController.PostOrder(order);
			SetAsWaitingForTerminationSignal();
			return;
		}

		// Example: with cost 10 and start progress 0.3, the remaining cost is 7. With 4 movement
		// points, amount is 4 and goalProgress is 1 - (7 - 4) / 10 = 0.7. With 8 points, amount is
		// 7 and goalProgress is 1.
		float remainingCost = transitionCostValue - start_progress * transitionCostValue;
		float amount = Math.Min(remainingCost, pathfindingData.CurrentMovementPoints);
		float goalProgress = 1f - (remainingCost - amount) / transitionCostValue;
		Game.AssertNotNull(this.GoToFleetActionDefinition);
		double init_date = Game.Time + delay;
		double time_arrival = init_date;

		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);

		// Travel time is the covered share of the distance between the two movement start
		// positions, divided by the wormhole or base speed times the multiplier. If that speed is
		// not above float.Epsilon, arrival equals the start date.
		if (transitionCost.Method != PathfindingTransitionMethod.Portal)
		{
			float fleetSpeed;
			if (transitionCost.Method == PathfindingTransitionMethod.Wormhole)
			{
				fleetSpeed = Runtime.Registry.GetValue<float>(FleetBaseWormholeSpeedRegistryKey);
			}
			else
			{
				fleetSpeed = Runtime.Registry.GetValue<float>(FleetBaseSpeedRegistryKey);
			}
			fleetSpeed *= fleetSpeedMultiplier;
			GalaxyPosition movementStartPosition = positioningService.GetMovementStartPosition(start, goal);
			GalaxyPosition movementEndPosition = positioningService.GetMovementStartPosition(goal, start);
			float distance = ((movementEndPosition - movementStartPosition) * (goalProgress - start_progress)).Magnitude;
			if (fleetSpeed > float.Epsilon)
			{
				time_arrival += (double)(distance / fleetSpeed);
			}

			EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(MoveToFleetActionDefinition.ActionDefinitionReference);
			Game.AssertNotNull(entityActionDefinition);

			EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(Fleet, start, goal, amount, start_progress, init_date, goalProgress, time_arrival);
			// No order is posted when the context cannot be built or executed, and orderTicket
			// stays null, so a later ServerUpdate tries again.
			if (entityActionContext != null && entityActionDefinition.CanBeExecuted(Fleet, entityActionContext, null))
			{
				OrderEntityAction order = new OrderEntityAction(FleetEmpireIndex, entityActionDefinition, Fleet, entityActionContext, Id);
				// PostOrder fills orderTicket, which blocks further legs until
				// OnMoveToOrderProcessed clears it.
				Fleet.Empire.PlayerControllers.Server.PostOrder(order, out orderTicket, this.OnMoveToOrderProcessed);
			}
		}
		else
		{
			EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(UsePortalFleetActionDefinition.ActionDefinitionReference);
			Game.AssertNotNull(entityActionDefinition);

			// A portal jump is given goal progress 1, so it always completes the whole transition.
			EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(Fleet, start, goal, amount, start_progress, init_date, 1f, time_arrival);
			if (entityActionContext != null && entityActionDefinition.CanBeExecuted(Fleet, entityActionContext, null))
			{
				OrderEntityAction order = new OrderEntityAction(FleetEmpireIndex, entityActionDefinition, Fleet, entityActionContext, Id);
				Fleet.Empire.PlayerControllers.Server.PostOrder(order, out orderTicket, this.OnUsePortalOrderProcessed);
			}
		}
	}

	/// <summary>
	/// Set on the client by ClientOnDestinationReached and stored as an attribute.
	/// </summary>
	protected bool hasReachedDestination;
	/// <summary>
	/// True while movement waits for Continue; set at each end of turn.
	/// </summary>
	private bool locked;

	/// <summary>
	/// Non-null while a MoveTo or UsePortal order is pending; the order callbacks clear it.
	/// </summary>
	private Ticket orderTicket;

	/// <summary>
	/// Set only by Load when the agency exists, and cleared by Release.
	/// </summary>
	private DepartmentOfTransportation departmentOfTransportation;
}
