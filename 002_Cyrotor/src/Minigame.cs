/*
 * Holds the state of one running minigame: its teams, built from the definition, and its
 * objectives, which subclasses create in their constructors. After deserialization, LoadGame wires
 * teams and objectives to the game. Each client end of turn advances the objectives still open and
 * reports the minigame finished once all are won. On the server, ServerEndTurn keeps each team's
 * balancing fleets busy, spawning them when the team's list is null and sending fleets without a
 * useful mission toward the nearest objective with no winner. An objective counts as open while
 * its Winner is null or empty.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Minigame : ISerializable, IGameEntity
{
    public GameEntityGUID GUID { get; private set; }

    public MinigameDefinition MinigameDefinition { get; private set; }

    public StaticString Name => this.MinigameDefinition.Name;

    public MinigameTeam[] Teams { get; private set; }

    public MinigameObjective[] Objectives { get; protected set; }

    public bool IsFinished { get; set; }

    public Minigame(GameEntityGUID guid, MinigameDefinition definition, int objectivesCount)
    {
        this.GUID = guid;
        this.MinigameDefinition = definition;
        // One runtime team per team in the definition, in the same order.
        this.Teams = new MinigameTeam[definition.Teams.Length];
        for (int i = 0; i < this.Teams.Length; i++)
        {
            this.Teams[i] = new MinigameTeam(definition.Teams[i]);
        }
        // Slots stay null until the subclass constructor fills them, one per node position.
        this.Objectives = new MinigameObjective[objectivesCount];
    }

    protected Minigame()
    {
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is serialized through the MinigameDefinition database rather than as an
        // inline element.
        this.MinigameDefinition = (MinigameDefinition)serializer.SerializeElement(
            "MinigameDefinition",
            new DatabaseElementSerializer<MinigameDefinition>(
                this.MinigameDefinition,
                Databases.GetDatabase<MinigameDefinition>(false)));
        this.Teams = serializer.SerializeElement("Teams", this.Teams);
        // Objectives use the SerializeTypeName and IsReference options, since the array holds
        // various concrete objective types.
        this.Objectives = serializer.SerializeElement("Objectives", this.Objectives, SerializationOption.SerializeTypeName | SerializationOption.IsReference);
    }

    public virtual void LoadGame(Game game)
    {
        // Teams are loaded before objectives; each objective's Load resolves its GameNode and its
        // back-reference to this minigame.
        for (int i = 0; i < this.Teams.Length; i++)
        {
            this.Teams[i].LoadGame(game, this);
        }
        for (int j = 0; j < this.Objectives.Length; j++)
        {
            this.Objectives[j].Load(this);
        }
    }

    public virtual void Release()
    {
        for (int i = 0; i < this.Teams.Length; i++)
        {
            this.Teams[i].Release();
        }
        for (int j = 0; j < this.Objectives.Length; j++)
        {
            this.Objectives[j].Release();
        }
    }

    /// <summary>
    /// Linear search by name; returns null when no team matches.
    /// </summary>
    public MinigameTeam GetTeam(StaticString teamName)
    {
        for (int i = 0; i < this.Teams.Length; i++)
        {
            if (this.Teams[i].Name == teamName)
            {
                return this.Teams[i];
            }
        }
        return null;
    }

    public virtual void BuildTeam(StaticString teamName, int[] empires)
    {
        MinigameTeam team = this.GetTeam(teamName);
        // An unknown team name is ignored.
        if (team == null)
        {
            return;
        }
        team.SetEmpires(empires);
    }

    /// <summary>
    /// Returns the first team whose empire list holds this exact empire instance, or null if none
    /// does.
    /// </summary>
    public MinigameTeam GetTeam(Empire empire)
    {
        for (int i = 0; i < this.Teams.Length; i++)
        {
            MinigameTeam minigameTeam = this.Teams[i];
            for (int j = 0; j < minigameTeam.Empires.Count; j++)
            {
                Empire teamEmpire = minigameTeam.Empires[j];
                if (teamEmpire == empire)
                {
                    return minigameTeam;
                }
            }
        }
        return null;
    }

    public virtual void ClientEndTurn()
    {
        // Only objectives without a winner get their end-of-turn update; secured ones stay as they
        // are.
        for (int i = 0; i < this.Objectives.Length; i++)
        {
            var objective = this.Objectives[i];
            if (!StaticString.IsNullOrEmpty(objective.Winner))
            {
                continue;
            }
            objective.ClientEndTurn();
        }
        // The minigame finishes only when every objective has a winner; with no objectives at all
        // the check passes at once.
        for (int j = 0; j < this.Objectives.Length; j++)
        {
            if (StaticString.IsNullOrEmpty(this.Objectives[j].Winner))
            {
                return;
            }
        }
        IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
        Game.AssertNotNull(minigamesManagementService);
        minigamesManagementService.OnMinigameFinished(this);
    }

    public virtual void ClientBeginTurn()
    {
    }

    public virtual void ServerEndTurn(PlayerController serverPlayerController)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        IFleetMissionManagementService fleetMissionService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionService);
        for (int i = 0; i < this.Teams.Length; i++)
        {
            MinigameTeam minigameTeam = this.Teams[i];
            List<GameEntityGUID> balancingFleetGUIDs = minigameTeam.BalancingFleetGUIDs;
            GameEntityGUID[] teamEnemies = this.GetTeamEnemies(minigameTeam);
            // A null list makes this team spawn its balancing fleets; an empty list is skipped.
            if (balancingFleetGUIDs == null)
            {
                this.ServerSpawnBalancingFleets(serverPlayerController, teamEnemies, minigameTeam);
            }
            else
            {
                if (balancingFleetGUIDs.Count == 0)
                {
                    continue;
                }
                // Walking backwards lets RemoveAt drop the GUIDs of fleets no longer in the
                // repository without skipping the next entry.
                for (int j = balancingFleetGUIDs.Count - 1; j >= 0; j--)
                {
                    Fleet fleet;
                    if (!gameEntityRepositoryService.TryGetValue<Fleet>(balancingFleetGUIDs[j], out fleet))
                    {
                        balancingFleetGUIDs.RemoveAt(j);
                    }
                    else
                    {
                        FleetMission fleetMission = fleetMissionService.GetFleetMission(fleet.GUID);
                        if (fleetMission != null)
                        {
                            // A fleet whose mission still targets an objective without a winner is
                            // left alone.
                            if (this.IsFleetMissionLinkedToActiveObjective(fleetMission))
                            {
                                continue;
                            }
                            // Any other mission is cancelled before a new one is posted, so the
                            // fleet is retargeted.
                            OrderCancelFleetMission order = new OrderCancelFleetMission(fleetMission.GUID);
                            serverPlayerController.PostOrder(order);
                        }
                        MinigameObjective closestObjectiveToPosition = this.GetClosestObjectiveToPosition(fleet.GalaxyPosition);
                        // When every objective is won there is no target, so the fleet gets no new
                        // mission, even if its old one was cancelled above.
                        if (closestObjectiveToPosition == null)
                        {
                            continue;
                        }
                        GameEntityGUID[] targetGUIDs = new GameEntityGUID[]
                        {
                            closestObjectiveToPosition.GameNode.GUID
                        };
                        OrderCreateFleetMission createMissionOrder = new OrderCreateFleetMission(
                            this.MinigameDefinition.FleetMissionName,
                            fleet.GUID,
                            teamEnemies,
                            targetGUIDs);
                        serverPlayerController.PostOrder(createMissionOrder);
                    }
                }
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0} #{1}", this.Name, this.GUID);
    }

    private void ServerSpawnBalancingFleets(PlayerController serverPlayerController, GameEntityGUID[] enemyEmpires, MinigameTeam team)
    {
        Dictionary<GameEntityGUID, GalaxyPosition> dictionary = new Dictionary<GameEntityGUID, GalaxyPosition>();
        // The team's call fills the dictionary with fleet GUIDs and their positions; the number of
        // enemy empires is passed along.
        team.ServerSpawnBalancingFleets(
            serverPlayerController,
            enemyEmpires.Length,
            this.GetTeamDefinition(team),
            this.GUID,
            ref dictionary);
        // Each of those fleets is sent to the nearest objective without a winner; fleets with no
        // such target get no order.
        foreach (KeyValuePair<GameEntityGUID, GalaxyPosition> fleetPosition in dictionary)
        {
            MinigameObjective closestObjectiveToPosition = this.GetClosestObjectiveToPosition(fleetPosition.Value);
            if (closestObjectiveToPosition == null)
            {
                continue;
            }
            GameEntityGUID[] targetGUIDs = new GameEntityGUID[]
            {
                    closestObjectiveToPosition.GameNode.GUID
            };
            OrderCreateFleetMission order = new OrderCreateFleetMission(this.MinigameDefinition.FleetMissionName, fleetPosition.Key, enemyEmpires, targetGUIDs);
            serverPlayerController.PostOrder(order);
        }
    }

    /// <summary>
    /// Collects the GUIDs of every empire in every other team; teams are compared by reference.
    /// </summary>
    private GameEntityGUID[] GetTeamEnemies(MinigameTeam team)
    {
        List<GameEntityGUID> list = new List<GameEntityGUID>();
        for (int i = 0; i < this.Teams.Length; i++)
        {
            MinigameTeam minigameTeam = this.Teams[i];
            if (minigameTeam != team)
            {
                for (int j = 0; j < minigameTeam.Empires.Count; j++)
                {
                    list.Add(minigameTeam.Empires[j].GUID);
                }
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// True only when the mission's single target is the node of an objective with no winner. A
    /// mission aimed at any other node returns false, and the caller cancels it.
    /// </summary>
    private bool IsFleetMissionLinkedToActiveObjective(FleetMission fleetMission)
    {
        Game.Assert(fleetMission.TargetGUIDs.Length == 1);
        GameEntityGUID targetGUID = fleetMission.TargetGUIDs[0];
        MinigameObjective minigameObjective = null;
        for (int i = 0; i < this.Objectives.Length; i++)
        {
            if (this.Objectives[i].GameNode.GUID == targetGUID)
            {
                minigameObjective = this.Objectives[i];
                break;
            }
        }
        return minigameObjective != null && StaticString.IsNullOrEmpty(minigameObjective.Winner);
    }

    /// <summary>
    /// Returns the nearest objective without a winner, or null if all are won.
    /// </summary>
    private MinigameObjective GetClosestObjectiveToPosition(GalaxyPosition galaxyPosition)
    {
        MinigameObjective result = null;
        float nearestSqrDistance = float.MaxValue;
        for (int i = 0; i < this.Objectives.Length; i++)
        {
            MinigameObjective minigameObjective = this.Objectives[i];
            if (!StaticString.IsNullOrEmpty(minigameObjective.Winner))
            {
                continue;
            }
            // Squared distance keeps the same ordering as distance without a square root; on equal
            // distances the earlier objective is kept.
            float sqrMagnitude = (galaxyPosition - minigameObjective.GameNode.GalaxyPosition).SquareMagnitude;
            if (sqrMagnitude < nearestSqrDistance)
            {
                result = minigameObjective;
                nearestSqrDistance = sqrMagnitude;
            }
        }
        return result;
    }

    /// <summary>
    /// Matches the runtime team to its definition entry by name; returns null when none matches.
    /// </summary>
    private MinigameDefinition.Team GetTeamDefinition(MinigameTeam team)
    {
        Game.AssertNotNull(this.MinigameDefinition);
        Game.AssertNotNull(this.MinigameDefinition.Teams);
        for (int i = 0; i < this.MinigameDefinition.Teams.Length; i++)
        {
            if (this.MinigameDefinition.Teams[i].Name == team.Name)
            {
                return this.MinigameDefinition.Teams[i];
            }
        }
        return null;
    }
}
