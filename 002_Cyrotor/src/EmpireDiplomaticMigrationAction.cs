/*
 * Sends a batch of the minor empire's population by automated ship from its home system to one of
 * the major empire's star systems. On server initialization it keeps the major's colonized systems
 * that are not outposts and that pass the definition's destination and reachability checks. It
 * sorts those by distance from the minor's home system and sends the population to the nearest
 * one.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Simulation.Game.Orders.DepartmentOfLabour;

public class EmpireDiplomaticMigrationAction : EmpireDiplomaticAction
{
    /// <summary>
    /// Set in ServerInitialize before sorting, because StarSystemDistanceComparer reads it.
    /// </summary>
    private ColonizedStarSystem homeSystem;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    public EmpireDiplomaticMigrationAction()
    {
    }

    public EmpireDiplomaticMigrationAction(ulong entityActionID, EmpireDiplomaticMigrationActionDefinition definition,
        Empire empire, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, empire, context)
    {
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        EmpireDiplomaticMigrationActionDefinition migrationActionDefinition = this.Definition as EmpireDiplomaticMigrationActionDefinition;
        this.homeSystem = this.Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;

        int populationCount = (this.Definition as EmpireDiplomaticMigrationActionDefinition).PopulationCount;
        DepartmentOfTheInterior doi = this.Context_Empire.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
        List<ColonizedStarSystem> availableStarSystems = new List<ColonizedStarSystem>();
        foreach (ColonizedStarSystem styarSystem in doi.ColonizedStarSystems)
        {
            if (styarSystem.State != StarSystemState.Outpost &&
                migrationActionDefinition.IsDestinationFull(styarSystem, populationCount) &&
                migrationActionDefinition.CanAutomatedShipReachDestination(this.Context_Empire.MajorEmpire, this.homeSystem.NodePosition, styarSystem.NodePosition))
            {
                availableStarSystems.Add(styarSystem);
            }
        }
        // With no candidate system, an error is logged and initialization fails, so no ship is
        // sent.
        if (availableStarSystems.Count == 0)
        {
            Diagnostics.LogError("No valid star system found for EmpireDiplomaticMigrationAction");
            return false;
        }

        // Sorting by ascending distance puts the system closest to the home system first, and that
        // system is chosen.
        availableStarSystems.Sort(this.StarSystemDistanceComparer);
        ColonizedStarSystem styarSystemTarget = availableStarSystems[0];
        // The population travels with the minor faction's major population affinity.
        TransitingPopulation transitingPopulation = new TransitingPopulation(populationCount, this.Context_Empire.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false);
        OrderSendAutomatedShip orderSendAutomatedShip = new OrderSendAutomatedShip(this.Context_Empire.MajorEmpire.Index, this.homeSystem.NodePosition, styarSystemTarget.GUID, transitingPopulation);
        this.Context_Empire.MajorEmpire.PlayerControllers.Server.PostOrder(orderSendAutomatedShip);

        return true;
    }

    /// <summary>
    /// Orders two systems by the distance from the home system's node to each system's node; a
    /// negative result puts left first.
    /// </summary>
    private int StarSystemDistanceComparer(ColonizedStarSystem left, ColonizedStarSystem right)
    {
        float distanceToHomeSystemLeft = this.homeSystem.Node.GetDistance(left.Node);
        float distanceToHomeSystemRight = this.homeSystem.Node.GetDistance(right.Node);
        return distanceToHomeSystemLeft.CompareTo(distanceToHomeSystemRight);
    }
}
