/*
 * Holds one garrison's part in an encounter: a copy of its setup data plus the ships added to it,
 * with aggregate checks over those ships. The static helpers choose where a fleet may retreat.
 * GetReachableNeighboursAfterRetreatFromNode gathers neighbouring nodes that are linked, visible,
 * diplomatically open and reachable by pathfinding, then sorts them by how friendly the
 * influencing and owning empires are. GetBestEscapeNodeForFleet takes the first node of that
 * order. Each helper needs IPathfindingService from Services and returns null, false or nothing
 * when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class EncounterGarrison : IDisposable, IEncounterGarrisonRequestedData
{
    private bool disposed;

    /// <summary>
    /// Ship list; AddShip keeps it free of duplicates and Dispose empties it.
    /// </summary>
    private List<IEncounterShipRequestedData> ships = new List<IEncounterShipRequestedData>();

    public EncounterGarrison()
    {
    }

    /// <summary>
    /// Copies every field from the setup, but not its ships, which must be added with AddShip.
    /// Throws ArgumentNullException on a null setup.
    /// </summary>
    public EncounterGarrison(IEncounterGarrisonRequestedData garrisonSetup)
        : this()
    {
        if (garrisonSetup == null)
        {
            throw new ArgumentNullException("garrisonSetup");
        }
        this.Garrison = garrisonSetup.Garrison;
        this.GarrisonGUID = garrisonSetup.GarrisonGUID;
        this.GarrisonLocalizedName = garrisonSetup.GarrisonLocalizedName;
        this.Hero = garrisonSetup.Hero;
        this.HeroShipGUID = garrisonSetup.HeroShipGUID;
        this.EmpireIndex = garrisonSetup.EmpireIndex;
        this.Reinforcement = garrisonSetup.Reinforcement;
        this.IsCamouflaged = garrisonSetup.IsCamouflaged;
        this.Ranking = garrisonSetup.Ranking;
        this.EstimatedEscapeNode = garrisonSetup.EstimatedEscapeNode;
    }

    public Garrison Garrison { get; private set; }

    public GameEntityGUID GarrisonGUID { get; private set; }

    public Cyrotor.StaticString GarrisonLocalizedName { get; private set; }

    public Hero Hero { get; private set; }

    public GameEntityGUID HeroShipGUID { get; private set; }

    public int EmpireIndex { get; private set; }

    public bool Reinforcement { get; private set; }

    public bool IsCamouflaged { get; private set; }

    public int Ranking { get; private set; }

    /// <summary>
    /// True when every ship is locked, so a garrison with no ships counts as fully locked.
    /// </summary>
    public bool FullyLocked
    {
        get
        {
            for (int i = 0; i < this.ships.Count; i++)
            {
                if (!this.ships[i].Locked)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// True as soon as one ship is involved, and false for an empty garrison.
    /// </summary>
    public bool InvolvedInEncounter
    {
        get
        {
            for (int i = 0; i < this.ships.Count; i++)
            {
                if (this.ships[i].InvolvedInEncounter)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Like FullyLocked, this is true for an empty garrison.
    /// </summary>
    public bool FullyInvolvedInEncounter
    {
        get
        {
            for (int i = 0; i < this.ships.Count; i++)
            {
                if (!this.ships[i].InvolvedInEncounter)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public GameNode EstimatedEscapeNode { get; private set; }

    /// <summary>
    /// Lazy iteration by index over the ships in insertion order.
    /// </summary>
    public IEnumerable<IEncounterShipRequestedData> ShipsData
    {
        get
        {
            if (this.ships != null)
            {
                int index = 0;
                while (index < this.ships.Count)
                {
                    yield return this.ships[index];
                    index++;
                }
            }
            yield break;
        }
    }

    /// <summary>
    /// Returns the best-ranked reachable neighbour of the orbit. Returns null when the fleet is
    /// null, the service is missing, or no neighbour qualifies.
    /// </summary>
    public static GameNode GetBestEscapeNodeForFleet(Fleet fleet, GameNode encounterOrbit)
    {
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        if (pathfindingService == null)
        {
            return null;
        }
        if (fleet != null)
        {
            List<GameNode> gameNodes = new List<GameNode>();
            EncounterGarrison.GetReachableNeighboursAfterRetreatFromNode(encounterOrbit, fleet, ref gameNodes);
            if (gameNodes.Count > 0)
            {
                return gameNodes[0];
            }
        }
        return null;
    }

    /// <summary>
    /// A target inside another empire's influence is refused unless the relation grants
    /// WelcomeFleetsAfterRetreat. That relation is read through the foreign affairs department of
    /// the fleet's displayed empire. The check is skipped for targets with no influencing system,
    /// for targets influenced by the fleet's own empire, and when the department is missing. A
    /// target that gets past this counts as reachable when the pathfinding transition cost from the
    /// start node is finite.
    /// </summary>
    public static bool CanNodeBeReachedByFleetAfterRetreat(GameNode startingNode, GameNode target, Fleet fleet, PathfindingData pathfindingData)
    {
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        if (pathfindingService == null)
        {
            return false;
        }
        DepartmentOfForeignAffairs departmentOfForeignAffairs = fleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
        ColonizedStarSystem systemWhichInfluences = target.SystemWhichInfluences;
        if (systemWhichInfluences != null)
        {
            Empire empire = systemWhichInfluences.Empire;
            if (empire.Index != fleet.Empire.Index && departmentOfForeignAffairs != null)
            {
                DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
                if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.WelcomeFleetsAfterRetreat))
                {
                    return false;
                }
            }
        }
        PathfindingRequestSettings pathfindingRequestSetting = new PathfindingRequestSettings(fleet.GetPathfindingFlags());
        if (!float.IsInfinity(pathfindingService.GetTransitionCost(pathfindingData, startingNode.NodePosition, target.NodePosition, pathfindingRequestSetting).Cost))
        {
            return true;
        }
        return false;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// A ship already in the list is ignored, so adding it twice leaves one entry.
    /// </summary>
    public void AddShip(IEncounterShipRequestedData encounterShip)
    {
        if (!this.ships.Contains(encounterShip))
        {
            this.ships.Add(encounterShip);
        }
    }

    /// <summary>
    /// Only fleets with a simulation object are updated. The current estimate is passed to
    /// GetEscapeNode and replaced by its result.
    /// </summary>
    public void UpdateEscapeNode()
    {
        Fleet fleet = this.Garrison as Fleet;
        if (fleet != null && fleet.SimulationObject != null)
        {
            this.EstimatedEscapeNode = fleet.GetEscapeNode(this.EstimatedEscapeNode);
        }
    }

    /// <summary>
    /// Drops only the garrison reference; the GUID, name and ships stay available.
    /// </summary>
    public void ReleaseGarrison()
    {
        this.Garrison = null;
    }

    /// <summary>
    /// Appends to the list, creating it when it is null, rather than clearing it. Wormhole links
    /// are skipped unless the fleet's empire has wormhole technology. The far end of each link must
    /// not be invisible to that empire.
    /// </summary>
    private static void GetReachableNeighboursAfterRetreatFromNode(GameNode node, Fleet fleet, ref List<GameNode> neighbours)
    {
        if (neighbours == null)
        {
            neighbours = new List<GameNode>();
        }
        if (fleet == null || fleet.Empire == null)
        {
            return;
        }
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        if (pathfindingService == null)
        {
            return;
        }
        if (node == null || node.Links == null)
        {
            return;
        }
        // Pathfinding data is generated once and reused for every link.
        PathfindingData pathfindingDatum = fleet.GeneratePathfindingData();
        for (int i = 0; i < node.Links.Count; i++)
        {
            Link item = node.Links[i];
            if (item is WormholeLink && !fleet.Empire.HasWormholeTechnology)
            {
                continue;
            }
            GameNode gameNode = null;
            if (item.ExtremityNode1 == node)
            {
                if (!item.ExtremityNode2.Visibility.IsInvisible(fleet.Empire.Index))
                {
                    gameNode = item.ExtremityNode2;
                }
            }
            else if (!item.ExtremityNode1.Visibility.IsInvisible(fleet.Empire.Index))
            {
                gameNode = item.ExtremityNode1;
            }
            if (gameNode != null && EncounterGarrison.CanNodeBeReachedByFleetAfterRetreat(node, gameNode, fleet, pathfindingDatum))
            {
                neighbours.Add(gameNode);
            }
        }
        if (neighbours.Count > 0)
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            // Sorts best first by the retreat score of the influencing empire. For example, an
            // own-empire node (2) comes before a friendly one (1), which comes before an unclaimed
            // or neutral one (0), which comes before any other (-1). Ties fall back to the score
            // of the owner of the first Colony-state system found at the node position. Remaining
            // ties fall back to ascending node GUID, which keeps the order deterministic.
            neighbours.Sort(delegate(GameNode left, GameNode right)
            {
                Empire leftInfluencer = null;
                if (left.SystemWhichInfluences != null)
                {
                    leftInfluencer = left.SystemWhichInfluences.Empire;
                }
                Empire rightInfluencer = null;
                if (right.SystemWhichInfluences != null)
                {
                    rightInfluencer = right.SystemWhichInfluences.Empire;
                }
                int leftScore = EncounterGarrison.GetEmpireScoreForRetreat(fleet.Empire, leftInfluencer);
                int rightScore = EncounterGarrison.GetEmpireScoreForRetreat(fleet.Empire, rightInfluencer);
                // Comparing right against left gives descending order, so higher scores come
                // first.
                int comparison = rightScore.CompareTo(leftScore);
                if (comparison == 0)
                {
                    Empire leftOwner = null;
                    foreach (ColonizedStarSystem valueAtPosition in colonizedStarSystemRepositoryService.GetValues(left.NodePosition))
                    {
                        if (valueAtPosition.State != StarSystemState.Colony)
                        {
                            continue;
                        }
                        leftOwner = valueAtPosition.Empire;
                        break;
                    }
                    Empire rightOwner = null;
                    foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(right.NodePosition))
                    {
                        if (colonizedStarSystem.State != StarSystemState.Colony)
                        {
                            continue;
                        }
                        rightOwner = colonizedStarSystem.Empire;
                        break;
                    }
                    int leftOwnerScore = EncounterGarrison.GetEmpireScoreForRetreat(fleet.Empire, leftOwner);
                    int rightOwnerScore = EncounterGarrison.GetEmpireScoreForRetreat(fleet.Empire, rightOwner);
                    comparison = rightOwnerScore.CompareTo(leftOwnerScore);
                    if (comparison == 0)
                    {
                        comparison = left.GUID.CompareTo(right.GUID);
                    }
                }
                return comparison;
            });
        }
    }

    /// <summary>
    /// Scores an empire for retreat: 0 when there is none and 2 when it is the source itself.
    /// Otherwise the score is 1 for FriendlyInfluence, 0 for NeutralInfluence and -1 for anything
    /// else. These abilities are read from the other empire's relation toward the source.
    /// </summary>
    private static int GetEmpireScoreForRetreat(Empire source, Empire otherEmpire)
    {
        if (otherEmpire == null)
        {
            return 0;
        }
        Game.AssertNotNull(source);
        if (source.Index == otherEmpire.Index)
        {
            return 2;
        }
        DepartmentOfForeignAffairs departmentOfForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(source);
        Game.AssertNotNull(diplomaticRelation);
        if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.FriendlyInfluence))
        {
            return 1;
        }
        if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.NeutralInfluence))
        {
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Clears the references and the ship list once; later calls return at once.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            this.Garrison = null;
            this.GarrisonLocalizedName = null;
            this.ships.Clear();
            this.Hero = null;
            this.disposed = true;
        }
    }
}
