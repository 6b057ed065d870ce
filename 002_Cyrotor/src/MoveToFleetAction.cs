/*
 * Drives a fleet's move between a start and a goal position over time, using a movement context
 * that holds departure and arrival times and progress values. On the client, ClientInitialize
 * starts the move and ClientStart records each ship's spent movement. ClientUpdate then moves the
 * fleet and charges a share of the movement cost on each tick, and ClientTerminate either settles
 * the full cost or refills movement at a node. The per-ship snapshot in spentMovementByShip is the
 * state these steps share, and it is saved with the action. The server side only posts a terminate
 * order once arrival time passes or the turn ends.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using UnityEngine;






public class MoveToFleetAction : FleetAction, ISerializable
{

	/// <summary>
	/// Typed view of the base context; it yields null when the context is of another type, and
	/// every client step below dereferences it.
	/// </summary>
	public EntityActionContext_Movement Context_Movement
	{
		get
		{
			return base.Context as EntityActionContext_Movement;
		}
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Returning true lets an interception end this move early; ClientTerminate then adds no final
	/// cost for an intercepted fleet.
	/// </summary>
	public override bool TerminateOnInterception
	{
		get
		{
			return true;
		}
	}

	public MoveToFleetAction(ulong entityActionID, MoveToFleetActionDefinition definition, Fleet fleet, EntityActionContext_Movement context) : base(entityActionID, definition, fleet, context)
	{
	}

	protected MoveToFleetAction()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Persists the per-ship baseline from ClientStart, keyed by ship GUID; ClientUpdate and
		// ClientTerminate both assert it is present and add cost on top of it.
		this.spentMovementByShip = serializer.SerializeElement<GameEntityGUID, float>("SpentMovementByShip", this.spentMovementByShip);
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		// Once the game clock reaches the estimated arrival, the action marks itself as waiting
		// and posts a terminate order through the given controller rather than ending directly.
		if (Game.Time >= this.Context_Movement.EstimatedTimeOfArrival)
		{
			this.SetAsWaitingForTerminationSignal();
			Order order = new OrderTerminateEntityAction(this.FleetEmpireIndex, base.Id);
			playerController.PostOrder(order);
		}
	}
	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		// At turn end the move is ended regardless of progress, and the order goes through the
		// server controller of the fleet's empire.
		this.SetAsWaitingForTerminationSignal();
		Order order = new OrderTerminateEntityAction(this.FleetEmpireIndex, base.Id);
		this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		Game.LogError("{0} #{1} is in state {2} at GameClientState_Turn_End.", new object[]
		{
			base.GetType(),
			base.Id,
			this.State
		});
		// A move still active when the client turn ends is logged as an error and then terminated
		// at once.
		this.TerminateAction();
	}

	protected override void ClientTerminate()
	{
		//We can get a destroyed fleet
		if (this.Fleet.Destroyed)
		{
			base.ClientTerminate();
			return;
		}

		// Settles the fleet at the end of the move from the start, goal and arrival progress
		// before any movement bookkeeping; a destroyed fleet skips this step.
		this.Fleet.OnMoveToEnd(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition, this.Context_Movement.MovementProgressAtArrival);
		//OnMoveToEnd() can also destroy fleets
		if (this.Fleet.Destroyed)
		{
			base.ClientTerminate();
			return;
		}

		//bubble
		GameNode gameNode = this.Fleet.GetGameNode();
		// An intercepted fleet keeps whatever spent movement ClientUpdate last wrote; no final
		// cost is added.
		if (Fleet.HasBeenIntercepted)
		{
			base.ClientTerminate();
			return;
		}
		// Arriving on a node that refills movement resets every ship's spent movement to zero
		// instead of charging for the move, then raises an event that carries the link between
		// start and goal.
		if (gameNode != null && gameNode.RefillMovementPoints)
		{
			foreach (Ship ship in Fleet.ShipsIncludingHero)
			{
				ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement,0.0f);
			}
			Fleet.Refresh();
			Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
			Game.AssertNotNull(gameService);
			Game game = (Game)gameService.Game;
			Game.AssertNotNull(game);
			Galaxy galaxy = game.Galaxy;
			Game.AssertNotNull(galaxy);

			// The link is looked up from the same start and goal that were passed to OnMoveToEnd,
			// so the event names the link just travelled.
			Link link = galaxy.GetLink(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition);

			IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);
			eventService.Notify(new EventFleetMovementRefilledByTimeBubble(this.Fleet.Empire, this.Fleet, link));
			base.ClientTerminate();
			return;
		}

		//Now add the movement back in since we are starting at the end hopefully
		Game.AssertNotNull(this.spentMovementByShip);
		// On a normal arrival, each ship with a baseline gets the baseline plus the full movement
		// cost; for example, a baseline of 2 and a cost of 3 gives 5. Ships missing from the
		// snapshot are left unchanged.
		foreach (Ship ship in this.Fleet.ShipsIncludingHero)
		{
			if (this.spentMovementByShip.ContainsKey(ship.GUID))
			{
				ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, spentMovementByShip[ship.GUID]+Context_Movement.MovementCost);
			}
		}
		this.Fleet.Refresh();
		base.ClientTerminate();
	}


	protected override void ClientCancel()
	{
		base.ClientCancel();
		Game.Log("{0}'s MoveToFleetAction has been cancelled and will not properly set the fleet's position.", new object[]
		{
			this.Fleet
		});
	}

	protected override void ClientFinalize()
	{
		IContextualDiplomacyService contextualDiplomacyService = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.NotifyEntityActionFinished(this);
		base.ClientFinalize();
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// The current position is stored as the previous one before the move starts, so the fleet
		// has a known origin for this move.
		this.Fleet.ForcePreviousGalaxyPosition(this.Fleet.GalaxyPosition);
		this.Fleet.OnMoveToStart(this.Context_Movement);
	}




	protected override void ClientStart()
	{
		base.ClientStart();
		this.Fleet.Refresh();

		// Snapshots each ship's spent movement after a refresh; later steps write baseline plus
		// cost rather than adding to the property's current value.
		this.spentMovementByShip = new Dictionary<GameEntityGUID, float>();
		foreach (Ship ship in this.Fleet.ShipsIncludingHero)
		{
			this.spentMovementByShip[ship.GUID] = ship.GetPropertyValue(SimulationProperties.Ship.SpentMovement);
		}
	}


	protected override void ClientUpdate()
	{
		base.ClientUpdate();

		if (this.Fleet.Destroyed)
		{
			this.TerminateAction();
			return;
		}

		// Before departure time, elapsedTime is negative and the update leaves the fleet
		// untouched.
		float elapsedTime = (float)(Game.Time - this.Context_Movement.EstimatedTimeOfDeparture);
		if (elapsedTime < 0f)
		{
			return;
		}

		// progress is the elapsed fraction of the trip, clamped to 0..1, and a trip length of zero
		// or less leaves it at 1. For example, departure 10, arrival 16 and time 13 give 3/6 =
		// 0.5.
		float progress = 1f;
		float totalTime = (float)(this.Context_Movement.EstimatedTimeOfArrival - this.Context_Movement.EstimatedTimeOfDeparture);
		if (totalTime > 0f)
		{
			progress = elapsedTime / totalTime;
			progress = Mathf.Clamp01(progress);
		}
		Game.AssertNotNull(this.Fleet);
		this.Fleet.UpdateMovement(this.Context_Movement.MovementProgressAtDeparture, this.Context_Movement.MovementProgressAtArrival, progress);

		//Now add the movement back in since we are traveling
		Game.AssertNotNull(this.spentMovementByShip);
		foreach (Ship ship in this.Fleet.ShipsIncludingHero)
		{
			if (this.spentMovementByShip.ContainsKey(ship.GUID))
			{
				// Spent movement is rewritten from the baseline on each tick, not incremented.
				// With a baseline of 2, a cost of 4 and progress 0.5 it is 4, however many updates
				// have run.
				ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, spentMovementByShip[ship.GUID]+progress*Context_Movement.MovementCost);
			}
		}
		//We have to refresh the fleet again to actually register this.
		this.Fleet.Refresh();
	}





	//Fields 
	private Dictionary<GameEntityGUID, float> spentMovementByShip;
}
