/*
 * Fleet action that moves a fleet through a portal described by its movement context.
 * ClientInitialize tells the fleet that portal use has started. On the server, once game time
 * reaches the context's estimated departure, or at turn end, the action waits for a termination
 * signal and posts an order to terminate itself. ClientTerminate then performs the portal move,
 * adjusts the ships' spent movement and sends events. TerminateOnInterception returns true.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class UsePortalFleetAction : FleetAction, ISerializable
{
	public UsePortalFleetAction(ulong entityActionID, UsePortalFleetActionDefinition definition, Fleet fleet, EntityActionContext_Movement context) : base(entityActionID, definition, fleet, context)
	{

	}

	protected UsePortalFleetAction()
	{

	}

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
	}
	
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public override bool TerminateOnInterception
	{
		get
		{
			return true;
		}
	}
	
	public EntityActionContext_Movement Context_Movement
	{
		get
		{
			return this.Context as EntityActionContext_Movement;
		}
	}
	
	public override void ServerUpdate(PlayerController playerController)
	{
		// The order uses the fleet empire's index and this action's id, and is posted through the
		// controller passed in.
		if (Game.Time >= this.Context_Movement.EstimatedTimeOfDeparture)
		{
			this.SetAsWaitingForTerminationSignal();
			Order order = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
			playerController.PostOrder(order);
		}
	}

	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		// At turn end, termination is requested regardless of departure time, through the fleet
		// empire's server player controller.
		this.SetAsWaitingForTerminationSignal();
		Order order = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
		this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// Still being active at the client end of turn is logged as an error, and the action is
		// terminated locally.
		Game.LogError("{0} #{1} is in state {2} at GameClientState_Turn_End.", new object[] { base.GetType(), this.Id, this.State });
		this.TerminateAction();
	}
	
	protected override void ClientTerminate()
	{
		if (!this.Fleet.Destroyed)
		{
			this.Fleet.UsePortal(this.Context_Movement);
			// Destroyed is checked again because it is read after UsePortal has moved the fleet.
			if (!this.Fleet.Destroyed)
			{
				IEventService eventService = Services.GetService<IEventService>();
				Game.AssertNotNull(eventService);
				GameNode gameNode = this.Fleet.GetGameNode();

				// An intercepted fleet's spent movement is left unchanged.
				if (this.Fleet.HasBeenIntercepted)
				{
					// should keep remaining movement
				}
				else if (gameNode != null && gameNode.RefillMovementPoints)
				{
					// The arrival node refills movement here, so every ship including the hero has
					// SpentMovement reset to 0. An event then names the link between start and
					// goal.
					foreach (Ship ship in this.Fleet.ShipsIncludingHero)
					{
						ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
					}
					this.Fleet.Refresh();
					IGameService gameService = Services.GetService<IGameService>();
					Game.AssertNotNull(gameService);
					Game game = (Game)gameService.Game;
					Game.AssertNotNull(game);
					Galaxy galaxy = game.Galaxy;
					Game.AssertNotNull(galaxy);
					Link link = galaxy.GetLink(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition);
					eventService.Notify(new EventFleetMovementRefilledByTimeBubble(this.Fleet.Empire, this.Fleet, link));
				}
				else
				{
					// Otherwise the portal's MovementCost is added to each ship's spent movement,
					// e.g. 2 spent plus a cost of 3 gives 5.
					foreach (Ship ship in this.Fleet.ShipsIncludingHero)
					{
						ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, ship.GetPropertyValue(SimulationProperties.Ship.SpentMovement) + this.Context_Movement.MovementCost);
					}
					this.Fleet.Refresh();
				}
				// The portal-use event is sent in all three cases, as long as the fleet still
				// exists after the move.
				eventService.Notify(new EventFleetUsedPortal(this.Fleet.Empire, this.Fleet, this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition));
			}
		}
		base.ClientTerminate();
	}
	
	protected override void ClientFinalize()
	{
		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		// Reports the finished action to contextual diplomacy before base finalization runs.
		contextualDiplomacyService.NotifyEntityActionFinished(this);
		base.ClientFinalize();
	}
	
	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// Runs after base initialization so the fleet is told portal use has started with this
		// action's movement context.
		this.Fleet.OnUsePortalStart(this.Context_Movement);
	}
	
	protected override void ClientUpdate()
	{
		base.ClientUpdate();
		// A destroyed fleet ends the action on the next client update.
		if (this.Fleet.Destroyed)
		{
			this.TerminateAction();
			return;
		}
	}
}
