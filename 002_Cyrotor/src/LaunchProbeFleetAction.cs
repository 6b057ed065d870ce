/*
 * Launches a probe from a fleet in a given direction. On the server, ServerInitialize computes
 * which ship pays the movement cost and generates a GUID for the probe; Serialize writes both and
 * Deserialize reads them. On the client, ClientInitialize charges that ship's movement points and
 * resources. It then creates the probe at the fleet's position, points it along the context vector
 * and gives it the empire's base probe lifetime. Finally it turns on the probe's vision, raises a
 * launch event and hands the probe to the transportation department to move.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class LaunchProbeFleetAction : FleetAction
{
    /// <summary>
    /// When this is null, ClientInitialize charges no costs and only launches the probe.
    /// </summary>
    private FleetActionShipComputedCosts fleetShipComputedCosts;

    public LaunchProbeFleetAction(ulong entityActionID, LaunchProbeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Vector context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected LaunchProbeFleetAction()
    {
    }

    public static readonly StaticString ActionDefinitionReference = "LaunchProbeFleetAction";

    public EntityActionContext_Vector Context_Vector
    {
        get
        {
            return this.Context as EntityActionContext_Vector;
        }
    }

    public GameEntityGUID ProbeGUID { get; private set; }

    public int ExtraLifetime { get; private set; }

    /// <summary>
    /// Finds the ship in the fleet, hero included, whose GUID matches the one stored in the
    /// computed costs; returns null when none matches.
    /// </summary>
    public Ship ShipWhichWillPayMovementRelatedCosts
    {
        get
        {
            foreach (Ship ship in this.Fleet.ShipsIncludingHero)
            {
                if (ship.GUID == this.fleetShipComputedCosts.ShipGUID)
                {
                    return ship;
                }
            }

            return null;
        }
    }

    public LaunchProbeFleetActionDefinition LaunchProbeFleetActionDefinition
    {
        get
        {
            return this.Definition as LaunchProbeFleetActionDefinition;
        }
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        // The probe GUID is written before the costs, and Deserialize reads them back in the same
        // order.
        writer.Write((ulong)this.ProbeGUID);
        FleetActionShipComputedCosts.Serialize(writer, this.fleetShipComputedCosts);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        this.ProbeGUID = (GameEntityGUID)reader.ReadUInt64();
        this.fleetShipComputedCosts = FleetActionShipComputedCosts.Deserialize(reader);
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        FleetActionShipComputedCosts fleetShipComputedCosts;
        // If the movement cost cannot be computed, initialization fails and no probe GUID is
        // generated.
        if (!this.LaunchProbeFleetActionDefinition.MovementCost.ComputeShipCost(this.Fleet, this.Definition, out fleetShipComputedCosts))
        {
            return false;
        }

        this.fleetShipComputedCosts = fleetShipComputedCosts;

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // An invalid generated GUID makes initialization fail.
        this.ProbeGUID = gameEntityRepositoryService.GenerateGUID();
        if (!this.ProbeGUID.IsValid)
        {
            return false;
        }

        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        if (this.fleetShipComputedCosts != null)
        {
            Ship paymentShip = this.ShipWhichWillPayMovementRelatedCosts;
            Game.AssertNotNull(paymentShip);
            // Spent movement grows by the computed cost: a ship that has spent 2 points, with a
            // cost of 3, ends at 5.
            paymentShip.SetPropertyBaseValue<float>(SimulationProperties.Ship.SpentMovement, paymentShip.SpentMovement + this.fleetShipComputedCosts.MovementPointsCost);

            DepartmentOfTheTreasury departmentOfTheTreasury = this.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(departmentOfTheTreasury);

            ICostResolutionContext costResolutionContext = paymentShip;
            Game.AssertNotNull(paymentShip);
            for (int k = 0; k < this.fleetShipComputedCosts.ComputedCosts.Length; k++)
            {
                EntityActionComputedCost computedCost = this.fleetShipComputedCosts.ComputedCosts[k];
                Game.AssertNotNull(computedCost);
                // Costs are negated because the transfer takes them from the ship's stock
                // location; a failed transfer only logs a warning, and the launch continues.
                float amount = -computedCost.Value;
                if (!departmentOfTheTreasury.TryTransferResources(costResolutionContext.StockLocationSimulationObject, computedCost.ResourceName, amount))
                {
                    Game.LogWarning("Cannot afford {0} {1} on {2}.", new object[]
                    {
                        amount,
                        computedCost.ResourceName,
                        paymentShip
                    });
                }
            }

            paymentShip.Refresh();
            this.Fleet.Refresh();
        }

        DepartmentOfDefense departmentOfDefense = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        Probe probe = departmentOfDefense.CreateProbe(ProbeGUID, this.Fleet.GalaxyPosition);
        // The previous position is also forced to the launch point, so both positions start at the
        // fleet.
        probe.ForcePreviousGalaxyPosition(this.Fleet.GalaxyPosition);
        probe.Direction = this.Context_Vector.Vector;
        // Lifetime is the empire's base probe lifetime rounded to the nearest integer; for
        // example, 4.6 gives 5.
        probe.RemainingLifetime = Mathf.RoundToInt(this.Fleet.Empire.GetPropertyValue(SimulationProperties.Empire.ProbeBaseLifetime));
        probe.SetVisionActive(true, true);
        probe.SetVisionAndFogOfWarDirty();

        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            eventService.Notify(new EventProbeLaunched(this.Fleet.Empire, this.Fleet, probe));
        }

        DepartmentOfTransportation departmentOfTransportation = this.Fleet.Empire.GetAgency<DepartmentOfTransportation>();
        Game.AssertNotNull(departmentOfTransportation);
        departmentOfTransportation.MoveProbe(probe);
    }
}
