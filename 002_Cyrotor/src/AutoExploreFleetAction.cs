/*
 * Extends fleet movement so that reaching a destination chains into another exploration leg. When
 * the server sees the destination reached and the fleet was not intercepted, it builds a fresh
 * galaxy path context from the definition. If the action can still run, it posts a new entity
 * action order and lists the fleet in the transportation agency's awaiting set until that order is
 * processed; otherwise it posts termination. In either case the action then waits for its
 * termination signal, and at client termination a fleet that still exists triggers a
 * finished-auto-explore event.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class AutoExploreFleetAction : GoToFleetAction
{
	public AutoExploreFleetAction(ulong entityActionID, AutoExploreFleetActionDefinition definition, Fleet initiator, EntityActionContext_GalaxyPath context) : base(entityActionID, definition, initiator, context)
	{
	}

	public AutoExploreFleetAction()
	{
	}

	protected AutoExploreFleetActionDefinition AutoExploreFleetActionDefinition
	{
		get { return this.Definition as AutoExploreFleetActionDefinition; }
	}

	protected override void ClientTerminate()
	{
		if (this.Fleet != null && !this.Fleet.Destroyed)
		{
			IEventService eventService = Services.GetService<IEventService>();
			Game.AssertNotNull(eventService);
			eventService.Notify(new EventFleetFinishedAutoExplore(this.Fleet.Empire, this.Fleet));
		}
		base.ClientTerminate();
	}

	protected override void ServerOnDestinationReached(PlayerController playerController)
	{
		if (this.Fleet.HasBeenIntercepted)
		{
			// An intercepted fleet returns here without posting any order or marking the action as
			// waiting.
			return;
		}
		EntityActionContext_GalaxyPath entityActionContext_GalaxyPath = Definition.BuildEntityActionContext(this.Fleet, new object[0]) as EntityActionContext_GalaxyPath;
		// A null context or a failed CanBeExecuted check ends exploration through the terminate
		// order below.
		if (entityActionContext_GalaxyPath != null && Definition.CanBeExecuted(Fleet, entityActionContext_GalaxyPath, null))
		{
			DepartmentOfTransportation agency = Fleet.Empire.GetAgency<DepartmentOfTransportation>();
			if (agency != null)
			{
				this.empireIndex = Fleet.Empire.Index;
				this.fleetGUID = Fleet.GUID;
				agency.FleetGUIDsAwaitingAutoExploreOrder.Add(Fleet.GUID);
			}
			else
			{
				// -1 tells OnOrderProcessed that there is no awaiting entry to remove.
				this.empireIndex = -1;
			}
			Order order = new OrderEntityAction(this.FleetEmpireIndex, this.Definition, this.Fleet, entityActionContext_GalaxyPath);
			Ticket ticket;
			playerController.PostOrder(order, out ticket, this.OnOrderProcessed);
		}
		else
		{
			Order order2 = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
			playerController.PostOrder(order2);
		}
		base.SetAsWaitingForTerminationSignal();
	}

	/// <summary>
	/// Removes the fleet GUID added in ServerOnDestinationReached once the order is processed,
	/// finding the agency through the stored empire index.
	/// </summary>
	private void OnOrderProcessed(object sender, TicketRaisedEventArgs eventArgs)
	{
		if (this.empireIndex == -1)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		Empire empire = game.Empires[this.empireIndex];
		DepartmentOfTransportation agency = empire.GetAgency<DepartmentOfTransportation>();
		Game.AssertNotNull(agency);
		agency.FleetGUIDsAwaitingAutoExploreOrder.Remove(this.fleetGUID);
	}

	/// <summary>
	/// Set only when the fleet was added to the awaiting set, and -1 otherwise.
	/// </summary>
	private int empireIndex;

	private GameEntityGUID fleetGUID;
}
