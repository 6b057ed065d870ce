using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// Expedition to a curiosity. Movement and resource costs are paid once, by a single ship chosen
/// during server initialisation. The curiosity is discovered when the action terminates.
/// </summary>
public class ExpeditionFleetAction : FleetActionWithFeedback {
	public ExpeditionFleetAction(ulong entityActionID, ExpeditionFleetActionDefinition definition, Fleet initiator, EntityActionContext_Curiosity context)
		: base(entityActionID, definition, initiator, context)
	{

	}

	protected ExpeditionFleetAction()
		: base()
	{ }

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// Saved with the action so that a loaded game pays the costs computed at start rather than
		// computing new ones.
		fleetShipComputedCosts = serializer.SerializeElement<FleetActionShipComputedCosts>("ExpeditionComputedCosts", fleetShipComputedCosts);
	}



	public EntityActionContext_Curiosity Context_Curiosity
	{
		get { return Context as EntityActionContext_Curiosity; }
	}

	private FleetActionShipComputedCosts fleetShipComputedCosts;

	/// <summary>
	/// Looks the paying ship up by GUID on every call, hero included. Returns null once that ship
	/// is no longer in the fleet.
	/// </summary>
	public Ship ShipWhichWillPayMovementRelatedCosts
	{
		get
		{
			foreach (Ship ship in Fleet.ShipsIncludingHero)
			{
				if (ship.GUID == fleetShipComputedCosts.ShipGUID)
				{
					return ship;
				}
			}
			return null;
		}
	}

	protected ExpeditionFleetActionDefinition ExpeditionFleetActionDefinition
	{
		get { return Definition as ExpeditionFleetActionDefinition; }
	}

	public override void Serialize(System.IO.BinaryWriter writer)
	{
		base.Serialize(writer);

		// Written after the base fields. Deserialize must read them back in the same order.
		FleetActionShipComputedCosts.Serialize(writer, fleetShipComputedCosts);
	}

	public override void Deserialize(System.IO.BinaryReader reader)
	{
		base.Deserialize(reader);

		fleetShipComputedCosts = FleetActionShipComputedCosts.Deserialize(reader);
	}

	public override bool ServerInitialize() {
		if (!base.ServerInitialize())
		{
			return false;
		}

		// compute movement costs only at the start to make sure they don't change afterwards
		FleetActionShipComputedCosts ftc = null;
		if (!ExpeditionFleetActionDefinition.MovementCost.ComputeShipCost(Fleet, Definition, out ftc))
		{
			return false;
		}
		fleetShipComputedCosts = ftc; 

		return true;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();

		// The curiosity is marked busy and the fleet gets its departure and arrival times before
		// any cost is taken.
		Context_Curiosity.Curiosity.MarkAsInProgress();
		Fleet.OnCuriosityExplored(Context_Curiosity.Curiosity, EstimatedTimeOfDeparture, EstimatedTimeOfArrival);

		// remove resources from the empire (on the one ship which is hosting it)
		if (fleetShipComputedCosts != null)
		{
			Ship shipWhichWillPayCosts = ShipWhichWillPayMovementRelatedCosts;
			Game.AssertNotNull(shipWhichWillPayCosts);

			// as we see the resources disappearing that means that we're not applying current reduction system
			// thus it has already been take in account in computed resources and has been paid
			shipWhichWillPayCosts.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, shipWhichWillPayCosts.SpentMovement + fleetShipComputedCosts.MovementPointsCost);

			DepartmentOfTheTreasury empireTreasury = Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(empireTreasury);

			ICostResolutionContext initiatorAsContext = shipWhichWillPayCosts;
			Game.AssertNotNull(shipWhichWillPayCosts);
			for (int j = 0; j < fleetShipComputedCosts.ComputedCosts.Length; ++j)
			{
				EntityActionComputedCost computedCost = fleetShipComputedCosts.ComputedCosts[j];

				Game.AssertNotNull(computedCost);
				// Stored costs are positive, so negating turns the transfer into a withdrawal. For
				// example, Value 30 becomes a transfer of -30 from the ship's stock location.
				float actualCost = -computedCost.Value;
				
				// An unaffordable cost only logs a warning. The expedition continues and the other
				// costs are still attempted.
				if (!empireTreasury.TryTransferResources(initiatorAsContext.StockLocationSimulationObject, computedCost.ResourceName, actualCost))
				{
					Game.LogWarning("Cannot afford {0} {1} on {2}.", actualCost, computedCost.ResourceName, shipWhichWillPayCosts);
				}
			}

			// Refreshed after all transfers so the new SpentMovement and stock values show up in
			// derived properties.
			shipWhichWillPayCosts.Refresh(false);
			Fleet.Refresh(false);
		}
	}

	protected override void ClientCancel()
	{
		// Undoes the in-progress mark set in ClientInitialize, before the base cancel runs.
		Context_Curiosity.Curiosity.MarkAsNoLongerInProgress();
		base.ClientCancel();
	}

	protected override void ClientTerminate()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as global::Game;
		Game.AssertNotNull(game);

		// we first mark the curiosity as discovered by us, in order to avoid having to display a startling discovery report
		// then, at next game update, the curiosity action will be launched
		// in that way the empire will not be spammed with a lot of startling reports that will not be really interresting
		// also it would fill the timeline !
		Context_Curiosity.Curiosity.DiscoverWithFleet(Fleet, (int)game.Galaxy.Seed + game.Turn);
		base.ClientTerminate();
	}
}
