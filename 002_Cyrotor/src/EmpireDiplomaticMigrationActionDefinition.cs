/*
 * Definition of a diplomatic action that migrates population from a minor empire, built as
 * EmpireDiplomaticMigrationAction and never repeatable. After the base diplomatic checks,
 * CanBeExecuted adds two checks. No automated one-ship fleet may still carry a matching batch of
 * the minor's population. At least one non-outpost system of the major empire must have room for
 * PopulationCount and be reachable by path from the minor's home system.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xna.Simulation;

[XmlRoot("EmpireDiplomaticMigrationAction")]
[XmlType("EmpireDiplomaticMigrationAction")]
public class EmpireDiplomaticMigrationActionDefinition : EmpireDiplomaticActionDefinition
{
    [XmlAttribute("PopulationCount")]
    public int PopulationCount { get; set; }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is Empire))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }
        if (!(context is EntityActionContext_EmpireWithRelation))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }
        EmpireDiplomaticMigrationAction action = new EmpireDiplomaticMigrationAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);
        return action;
    }

    public override bool CanBeExecutedMultipleTimes(EntityActionContext context)
    {
        // Never repeatable, unlike the base diplomatic definition.
        return false;
    }

    public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CanBeExecuted(initiator, context, failureInfos))
        {
            return false;
        }
        EntityActionContext_EmpireWithRelation relationContext = context as EntityActionContext_EmpireWithRelation;
        DepartmentOfDefense departmentOfDefense = relationContext.MajorEmpire.GetAgency<DepartmentOfDefense>();
        // An earlier migration is recognised by its shape: an automated fleet with a single ship
        // carrying exactly one population group, whose count equals PopulationCount and whose
        // affinity matches the minor faction's major population affinity. Any such fleet blocks a
        // new migration.
        foreach (Fleet fleet in departmentOfDefense.Fleets)
        {
            if (fleet.IsAutomated && fleet.ShipsCount == 1)
            {
                Ship ship = fleet.Ships[0];
                if (ship.PopulationOnBoard != null && ship.PopulationOnBoard.Length == 1 && ship.PopulationOnBoard[0].Count == this.PopulationCount && ship.PopulationOnBoard[0].Affinity == (StaticString)relationContext.MinorEmpire.Faction.MajorPopulationAffinity.Affinity)
                {
                    if (failureInfos != null)
                    {
                        FailureInfo.Add(FailureFlags.PreviousAutomatedFleetStillAlive, failureInfos);
                    }
                    return false;
                }
            }
        }
        DepartmentOfTheInterior majorInterior = relationContext.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
        DepartmentOfTheInterior minorInterior = relationContext.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        bool hasValidDestination = false;
        // Stops at the first system that is not an outpost, has room and can be reached. Room is
        // tested before the costlier pathfinding because && short-circuits; for example, maximum
        // 10 and current 8 accept PopulationCount 2 but not 3.
        for (int index = 0; index < majorInterior.ColonizedStarSystems.Count; index++)
        {
            ColonizedStarSystem starSystem = majorInterior.ColonizedStarSystems[index];
            if (starSystem.State != StarSystemState.Outpost && IsDestinationFull(starSystem, this.PopulationCount) && CanAutomatedShipReachDestination(relationContext.MajorEmpire, minorInterior.HomeSystem.NodePosition, starSystem.NodePosition))
            {
                hasValidDestination = true;
                break;
            }
        }
        if (!hasValidDestination)
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.NoValidDestination, failureInfos);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Pathfinds with the empire's own data while ignoring closed borders; only whether a path
    /// comes back counts, not its length.
    /// </summary>
    public bool CanAutomatedShipReachDestination(Empire empire, NodePosition origin, NodePosition destination)
    {
        PathfindingData pathfindingData = new PathfindingData(empire);
        PathfindingRequestSettings settings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder);
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);
        GalaxyPath path = pathfindingService.FindPath(pathfindingData, origin, destination, settings);
        return path != null;
    }

    /// <summary>
    /// True when free capacity covers the migrating count: maximum minus current population must be
    /// at least populationToMigrate.
    /// </summary>
    public bool IsDestinationFull(ColonizedStarSystem starSystem, int populationToMigrate)
    {
        return starSystem.MaximumPopulationCount - starSystem.PopulationCount >= populationToMigrate;
    }
}
