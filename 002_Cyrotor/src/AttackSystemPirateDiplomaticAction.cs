/*
 * Runs a pirate mark: the pirate empire's fleets are sent against a colonized star system for a
 * limited number of turns. On the server, ServerInitialize picks the contender fleets, generates
 * one mark mission GUID per contender and posts an order to spawn an attack fleet; these GUIDs
 * reach clients through Serialize and Deserialize. Load resolves the contender fleets, registers
 * the mark on its node and with the pirates manager, and subscribes to fleet removals and battle
 * reports that update the damaged and destroyed ship lists. Each ClientEndTurn counts down, checks
 * for an interruption and, while the pirates blockade the colony, accumulates leeched resources.
 * Once interrupted, ServerTurnEnded posts a termination order, ClientTerminate moves the fleets to
 * roaming missions and pays the leeched totals to the acting empire, and Release undoes what Load
 * registered.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using AI;

/// <summary>
/// SerializeElements gates on this version: saves below 1 carry no leeched totals and saves below 2
/// carry no raw totals or ship lists, so those fields keep their empty initial values on load.
/// </summary>
[SerializationVersion(2)]
public class AttackSystemPirateDiplomaticAction : PirateDiplomaticAction
{
    public static readonly StaticString ActionDefinitionReference = "AttackSystemPirateDiplomaticAction";
    /// <summary>
    /// Key looked up in the FleetMissionDefinition database; the resulting definition is the
    /// mission ClientAddContender gives to every contender.
    /// </summary>
    public static readonly StaticString MissionDefinitionReference = "PirateMarkMission";

    /// <summary>
    /// Persisted GUIDs of the pirate fleets taking part; contenders holds the resolved fleets and
    /// is rebuilt in Load rather than saved. ClientInitialize pairs contenders[i] with
    /// markMissionGUIDs[i], so both keep the same order.
    /// </summary>
    private List<GameEntityGUID> contenderGUIDs = new List<GameEntityGUID>();
    private List<Fleet> contenders = new List<Fleet>();

    /// <summary>
    /// A ship GUID sits in at most one of these lists: recording a destruction removes it from the
    /// damaged list, and a damaged ship is not added once it is known destroyed.
    /// </summary>
    private List<GameEntityGUID> damagedShipGUIDs = new List<GameEntityGUID>();
    private List<GameEntityGUID> destroyedShipGUIDs = new List<GameEntityGUID>();

    /// <summary>
    /// Totals per resource name: the raw dictionary sums the colony property values seen each
    /// blockaded turn, the other sums those values times the definition's Modifier; only the
    /// modified totals are paid out in ClientTerminate.
    /// </summary>
    private Dictionary<StaticString, float> leechedResources = new Dictionary<StaticString, float>();
    private Dictionary<StaticString, float> rawLeechedResources = new Dictionary<StaticString, float>();

    /// <summary>
    /// ClientTerminate requires this to hold one GUID per contender, in contender order, for the
    /// roaming missions it creates.
    /// </summary>
    public GameEntityGUID[] NewMissionGUIDs;

    #region Private fields
    private StarSystemNode starSystemNode;
    private IPiratesManagementService piratesManager;
    private IGameEntityRepositoryService entityRepositoryService;
    private IEventService eventService;
    /// <summary>
    /// Counts the ends of turn on which the colony was blockaded by the pirate guard and not owned
    /// by the acting empire.
    /// </summary>
    private int turnsSpentBlockading = 0;

    /// <summary>
    /// Generated in ServerInitialize, one per contender, carried by the binary
    /// Serialize/Deserialize pair and consumed by ClientInitialize; it is not part of the attribute
    /// or element serialization.
    /// </summary>
    private GameEntityGUID[] markMissionGUIDs;
    /// <summary>
    /// Cache behind the FleetMissionDefinition property.
    /// </summary>
    private FleetMissionDefinition fleetMissionDefinition;
    #endregion

    public AttackSystemPirateDiplomaticAction(ulong entityActionID, AttackSystemPirateDiplomaticActionDefinition definition, Empire empire, EntityActionContext_StarSystemNode context)
        : base(entityActionID, definition, empire, context)
    {
    }

    protected AttackSystemPirateDiplomaticAction()
    { 
    }

    #region Loader contract

    public override bool SkipSerialization 
    {
        get { return false; }
    }

    /// <summary>
    /// InterruptionCause is not stored here, so a reloaded mark starts as Ongoing and ClientEndTurn
    /// works out the cause again.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.RemainingTurns = serializer.SerializeAttribute("RemainingTurns", this.RemainingTurns);
        this.turnsSpentBlockading = serializer.SerializeAttribute("TurnsSpentBlockading", this.turnsSpentBlockading);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.contenderGUIDs = serializer.SerializeElement<GameEntityGUID>("ContenderGUIDs", this.contenderGUIDs);

        // Elements written by newer versions are skipped when reading an older save, which keeps
        // its empty dictionaries and lists.
        var version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.leechedResources = serializer.SerializeElement<StaticString, float>("LeechedResources", this.leechedResources);
        }

        if (version >= 2)
        {
            this.rawLeechedResources = serializer.SerializeElement<StaticString, float>("RawLeechedResources", this.rawLeechedResources);
            this.damagedShipGUIDs = serializer.SerializeElement<GameEntityGUID>("DamagedShipGUIDs", this.damagedShipGUIDs);
            this.destroyedShipGUIDs = serializer.SerializeElement<GameEntityGUID>("DestroyedShipGUIDs", this.destroyedShipGUIDs);
        }
    }

    #endregion

    /// <summary>
    /// Looked up lazily on first access. If the database has no entry the error is logged and null
    /// is returned, and because the field stays null the lookup and log repeat on every later
    /// access.
    /// </summary>
    public FleetMissionDefinition FleetMissionDefinition
    {
        get
        {
            if (this.fleetMissionDefinition == null)
            {
                var database = Databases.GetDatabase<FleetMissionDefinition>(false);
                Game.AssertNotNull(database);

                if (!database.TryGetValue(MissionDefinitionReference, out this.fleetMissionDefinition))
                {
                    Data.LogError($"Could not retrieve FleetMission '{MissionDefinitionReference}'");
                }
            }
            return this.fleetMissionDefinition;
        }
    }

    public int RemainingTurns
    {
        get;
        private set;
    }

    /// <summary>
    /// Defaults to Ongoing, the first enum member. Once set to any other value it is never reset by
    /// this class.
    /// </summary>
    public MarkInterruptionCause InterruptionCause
    {
        get;
        private set;
    }

    public bool HasBeenInterrupted
    {
        get { return this.InterruptionCause != MarkInterruptionCause.Ongoing; }
    }

    public int ContenderCount
    {
        get { return this.contenderGUIDs.Count; }
    }

    public int DamagedShipsCount
    {
        get { return this.damagedShipGUIDs.Count; }
    }

    public int DestroyedShipsCount
    {
        get { return this.destroyedShipGUIDs.Count; }
    }

    public Dictionary<StaticString, float> LeechedResources
    {
        get { return this.leechedResources; }
    }

    public Dictionary<StaticString, float> RawLeechedResources
    {
        get { return this.rawLeechedResources; }
    }

    public int TurnsSpentBlockading 
    { 
        get { return this.turnsSpentBlockading; } 
    }

    /// <summary>
    /// Gives the fleet a new mission of the mark definition owned by the fleet's empire, with an
    /// empty first GUID array and this node's GUID in the second. The fleet is unassigned before
    /// the mission is registered and assigned, so it leaves any mission it had. Its pirate fleet
    /// data becomes Attacking, which asserts the fleet is known to the pirates manager. Requires
    /// Load to have run, since it reads starSystemNode and piratesManager.
    /// </summary>
    public void ClientAddContender(Fleet contender, GameEntityGUID missionGUID)
    {
        var fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionManagementService);

        var fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
        Game.AssertNotNull(fleetMissionRepositoryService);

        var mission = new FleetMission(this.FleetMissionDefinition, contender.Empire.GUID, missionGUID, new GameEntityGUID[0], new GameEntityGUID[] { this.starSystemNode.GUID });
        fleetMissionManagementService.UnassignFleet(contender.GUID);
        fleetMissionRepositoryService.Register(mission);
        fleetMissionManagementService.AssignFleet(contender.GUID, mission.GUID);

        Game.Assert(this.piratesManager.FleetDataByGUID.ContainsKey(contender.GUID), "Trying to add a contender for a pirate mark but it isn't linked to the pirate empire...");

        PirateFleetData fleetData = this.piratesManager.FleetDataByGUID[contender.GUID];
        fleetData.CurrentState = PirateFleetData.State.Attacking;

        // When called from ClientInitialize the fleet is already in contenders, so this check
        // keeps the lists from getting duplicates.
        if (!this.contenders.Contains(contender))
        {
            this.contenders.Add(contender);
            this.contenderGUIDs.Add(contender.GUID);
        }
    }

    /// <summary>
    /// The cause then sticks because ClientEndTurn only recomputes it while Ongoing, and
    /// ServerTurnEnded posts the termination order at the end of the turn.
    /// </summary>
    public void ClientPayBounty()
    {
        // Will trigger the interruption.
        InterruptionCause = MarkInterruptionCause.BountyPaid;
    }

    /// <remarks>Intended to update counts for diplomatic action report.</remarks>
    public void NotifySimplifiedEncounterApplied(List<Ship> damagedShips, List<Ship> destroyedShips)
    {
        // Damaged ships are handled first, so a ship that appears in both lists of one call ends
        // up only in destroyedShipGUIDs: the second loop removes it from the damaged list.
        for (int i = 0; i < damagedShips.Count; i++)
        {
            GameEntityGUID shipGUID = damagedShips[i].GUID;

            if (this.destroyedShipGUIDs.Contains(shipGUID))
            {
                continue;
            }

            if (!this.damagedShipGUIDs.Contains(shipGUID))
            {
                this.damagedShipGUIDs.Add(shipGUID);
            }
        }

        // Remove is a no-op when the ship was never recorded as damaged.
        for (int i = 0; i < destroyedShips.Count; i++)
        {
            GameEntityGUID shipGUID = destroyedShips[i].GUID;

            this.damagedShipGUIDs.Remove(shipGUID);

            if (!this.destroyedShipGUIDs.Contains(shipGUID))
            {
                this.destroyedShipGUIDs.Add(shipGUID);
            }
        }
    }

    /// <summary>
    /// Returns null with a warning before Load has set the node or after Release has cleared it.
    /// </summary>
    public ColonizedStarSystem GetTargetColony()
    {
        if (this.starSystemNode == null)
        {
            Game.LogWarning($"Trying to get the TargetColony of a {this.GetType()} which has not been loaded or has been released.");
            return null;
        }

        return GetTargetColony(this.starSystemNode);
    }

    /// <summary>
    /// The return value of TryGetColony is not checked; callers treat a null result as meaning no
    /// colony sits at the node's position.
    /// </summary>
    public ColonizedStarSystem GetTargetColony(StarSystemNode targetNode)
    {
        var colonyRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonyRepository);

        ColonizedStarSystem colony;
        colonyRepository.TryGetColony(targetNode.NodePosition, out colony);

        return colony;
    }

    public float GetCancelCost()
    {
        var definition = (this.Definition as AttackSystemPirateDiplomaticActionDefinition);
        Game.AssertNotNull(definition);

        return definition.GetCancelCost(this);
    }

    /// <summary>
    /// Checks run in order and the first failure wins; a non-positive cost returns false without
    /// adding any failure info. The cost is tested as a negative transfer from the empire's money,
    /// and the failure text rounds it up, so a cost of 12.3 is shown as 13 with the dust tag.
    /// </summary>
    public bool CanEmpireCancelMark(Empire empire, out float cost, List<FailureInfo> failureInfos = null)
    {
        cost = GetCancelCost();

        if (cost <= 0)
            return false;

        if (HasBeenInterrupted)
        {
            FailureInfo.Add(FailureFlags.MarkAlreadyInterrupted, failureInfos);
            return false;
        }

        if (empire == this.Empire)
        {
            FailureInfo.Add(FailureFlags.CannotCancelOwnMark, failureInfos);
            return false;
        }

        var treasury = empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(treasury);

        float costDustTransfer = (-cost);
        if (!treasury.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, ref costDustTransfer))
        {
            FailureInfo.Add(FailureFlags.CannotAfford, Mathf.Ceil(cost) + "[dustColored]", failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The context must be an EntityActionContext_StarSystemNode, because the cast throws
    /// otherwise. Fleets whose GUID no longer resolves are logged and left out of contenders, while
    /// their GUIDs stay in contenderGUIDs.
    /// </summary>
    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        starSystemNode = ((EntityActionContext_StarSystemNode)Context).StarSystemNode;
        starSystemNode.ActivePirateMark = this;

        this.piratesManager = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(this.piratesManager);
        this.piratesManager.RegisterPirateMark(this);

        this.entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(this.entityRepositoryService);
        this.entityRepositoryService.GameEntityRepositoryChange += this.EntityRepositoryService_GameEntityRepositoryChange;

        this.eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(this.eventService);
        this.eventService.EventRaised += this.EventService_EventRaised;

        Fleet fleet;
        for (int i = 0; i < this.contenderGUIDs.Count; i++)
        {
            if (this.entityRepositoryService.TryGetValue(this.contenderGUIDs[i], out fleet))
            {
                this.contenders.Add(fleet);
            }
            else
            {
                Game.LogError($"Could not retrieve Fleet #{this.contenderGUIDs[i]}");
            }
        }

        return true;
    }

    /// <summary>
    /// Only removals matter. A removed contender is dropped from both lists, and an empty list
    /// makes GetInterruptionCause report FleetsDestroyed at the next end of turn.
    /// </summary>
    private void EntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        if (e.Action != GameEntityRepositoryChangeAction.Remove)
        {
            return;
        }

        var fleetGUID = (GameEntityGUID)e.GameEntityGuid;

        // Remove removed fleets from contenders

        if (!this.contenderGUIDs.Remove(fleetGUID))
        {
            return;
        }

        for (int i = 0; i < this.contenders.Count; i++)
        {
            if (this.contenders[i].GUID == fleetGUID)
            {
                this.contenders.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Counts ship losses of the colony's owner in battles fought at this node and reported to the
    /// pirate empire. A destroyed ship moves from the damaged list to the destroyed list. A
    /// surviving ship counts as damaged when its health is below its initial value and it is not
    /// already tracked, so each ship is counted once.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        var battleReport = e.RaisedEvent as EventBattleReport;
        if (battleReport == null)
        {
            return;
        }

        if (battleReport.Encounter.Orbit != this.starSystemNode)
        {
            return;
        }

        if (battleReport.Empire != this.PirateEmpire)
        {
            return;
        }

        ColonizedStarSystem targetColony = GetTargetColony();
        if (targetColony == null)
        {
            return;
        }

        EncounterGroup encounterGroup = battleReport.Encounter.GetGroupByEmpireIndex(targetColony.Empire.Index);
        if (encounterGroup == null)
        {
            return;
        }

        for (int i = 0; i < encounterGroup.Flotillas.Length; i++)
        {
            var flotilla = encounterGroup.Flotillas[i];
            for (int j = 0; j < flotilla.Ships.Length; j++)
            {
                var ship = flotilla.Ships[j];

                if (ship.Status == EncounterEntityStatus.Destroyed)
                {
                    this.damagedShipGUIDs.Remove(ship.ShipGUID);
                    if (!this.destroyedShipGUIDs.Contains(ship.ShipGUID))
                    {
                        this.destroyedShipGUIDs.Add(ship.ShipGUID);
                    }
                }
                else if (ship.GetPropertyValue(SimulationProperties.Ship.Health) < ship.GetInitialPropertyValue(SimulationProperties.Ship.Health) &&
                    !this.destroyedShipGUIDs.Contains(ship.ShipGUID) && !this.damagedShipGUIDs.Contains(ship.ShipGUID))
                {
                    this.damagedShipGUIDs.Add(ship.ShipGUID);
                }
            }
        }
    }

    /// <summary>
    /// Reverses Load: clears the node's active mark, unregisters from the pirates manager and
    /// unsubscribes both handlers before the base release. Afterwards GetTargetColony() returns
    /// null.
    /// </summary>
    public override void Release()
    {
        if (this.starSystemNode != null)
        {
            this.starSystemNode.ActivePirateMark = null;
            this.starSystemNode = null;
        }

        if (this.piratesManager != null)
        {
            this.piratesManager.UnregisterPirateMark(this);
            this.piratesManager = null;
        }

        if (this.entityRepositoryService != null)
        {
            this.entityRepositoryService.GameEntityRepositoryChange -= this.EntityRepositoryService_GameEntityRepositoryChange;
            this.entityRepositoryService = null;
        }

        if (this.eventService != null)
        {
            this.eventService.EventRaised -= this.EventService_EventRaised;
            this.eventService = null;
        }

        base.Release();
    }

    /// <summary>
    /// Ongoing is the default value, and every other value means HasBeenInterrupted is true.
    /// </summary>
    public enum MarkInterruptionCause
    {
        Ongoing,
        MissionExpired,
        SystemNoLongerThere,
        TargetIsOwner,
        TargetIsFriendly,
        TargetIsFrozen,
        FleetsDestroyed,
        BountyPaid
    }

    /// <summary>
    /// Runs on each client at the end of a turn. The countdown happens before the interruption
    /// check, so with 1 turn left RemainingTurns becomes 0 and the check returns MissionExpired.
    /// </summary>
    public override void ClientEndTurn()
    {
        base.ClientEndTurn();

        --this.RemainingTurns;

        // Check for another interruption.
        if (!this.HasBeenInterrupted)
        {
            InterruptionCause = this.GetInterruptionCause();

            if (this.HasBeenInterrupted)
            {
                return;
            }
        }

        // Leeching needs an existing colony that is blockaded, is not owned by the acting empire,
        // and whose node is guarded by the pirate empire.
        var targetColony  = this.GetTargetColony();
        if (targetColony == null ||
            !targetColony.IsBeingBlockaded ||
            targetColony.Empire == this.Empire ||
            targetColony.Node.GuardingEmpireIndex != this.PirateEmpire.Index)
        {
            return;
        }

        // Counted before the definition check, so blockaded turns are tallied even when the
        // definition leeches nothing.
        this.turnsSpentBlockading++;

        var definition = this.Definition as AttackSystemPirateDiplomaticActionDefinition;
        Game.AssertNotNull(definition);

        if (definition.LeechedResources == null)
        {
            return;
        }

        for (int i = 0; i < definition.LeechedResources.Length; i++)
        {
            AttackSystemPirateDiplomaticActionDefinition.LeechedResource leechedResource = definition.LeechedResources[i];
            float value = targetColony.GetPropertyValue(leechedResource.PropertyName);

            // Non-positive property values add nothing and create no dictionary entry.
            if (value <= 0)
                continue;

            // Each dictionary is checked on its own, since older saves may hold only leeched. Example: a
            // property value of 20 with Modifier 0.5 adds 20 to raw and 10 to leeched.
            if (!this.rawLeechedResources.ContainsKey(leechedResource.ResourceName))
            {
                this.rawLeechedResources[leechedResource.ResourceName] = 0.0f;
            }

            if (!this.leechedResources.ContainsKey(leechedResource.ResourceName))
            {
                this.leechedResources[leechedResource.ResourceName] = 0.0f;
            }

            this.rawLeechedResources[leechedResource.ResourceName] += value;
            this.leechedResources[leechedResource.ResourceName] += value * leechedResource.Modifier;
        }

    }

    /// <summary>
    /// Fails when the context node holds no colony. Otherwise the contenders come from the pirates
    /// manager's choice of attack fleets against the colony's owner. A spawn order is posted only
    /// when the manager returns a spawn point.
    /// </summary>
    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        var targetNode = ((EntityActionContext_StarSystemNode)this.Context).StarSystemNode;
        Game.AssertNotNull(targetNode);
        var targetColony = GetTargetColony(targetNode);

        if (targetColony == null)
        {
            Game.LogError($"Started a {this.GetType()} without a valid target colony.");

            return false;
        }

        var pmms = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(pmms);

        var contenders = pmms.GetFleetsForAttack(targetColony.Empire, targetNode);
        foreach (var contender in contenders)
        {
            this.contenderGUIDs.Add(contender.GUID);
        }

        var entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(entityRepositoryService);
        // One mission GUID per contender, index-aligned with contenderGUIDs, as the assertion in
        // Serialize expects.
        this.markMissionGUIDs = entityRepositoryService.GenerateGUID(this.contenderGUIDs.Count);

        GameNode spawnPoint = pmms.GetAttackFleetSpawnPoint(targetColony.Empire, targetNode);
        if (spawnPoint != null)
        {
            var spawnFleet = new OrderSpawnPirateFleetForAttack(this.Empire.Index, this.Id, spawnPoint.NodePosition);
            this.Empire.PlayerControllers.Server.PostOrder(spawnFleet);
        }

        return true;
    }

    /// <summary>
    /// Once interrupted, the action is set to wait for termination and a terminate order is posted
    /// through the server controller.
    /// </summary>
    public override void ServerTurnEnded(PlayerController serverPlayerController)
    {
        base.ServerTurnEnded(serverPlayerController);

        if (this.HasBeenInterrupted)
        {
            this.SetAsWaitingForTerminationSignal();
            Order terminateOrder = new OrderTerminateAttackSystemPirateDiplomaticAction(this.Empire.Index, this.Id);
            serverPlayerController.PostOrder(terminateOrder);
        }
    }

    /// <summary>
    /// Layout: contender count, each contender GUID, then each mission GUID. Deserialize reads one
    /// count for both arrays, which is why the lengths must match.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        Game.Assert(this.contenderGUIDs.Count == this.markMissionGUIDs.Length, "Mission GUIDs have not been generated properly.");

        writer.Write(this.contenderGUIDs.Count);
        for (int i = 0; i < this.contenderGUIDs.Count; i++)
        {
            writer.Write(this.contenderGUIDs[i]);
        }

        for (int i = 0; i < this.markMissionGUIDs.Length; i++)
        {
            writer.Write(this.markMissionGUIDs[i]);
        }
    }

    /// <summary>
    /// Replaces both collections with freshly read ones rather than appending to them.
    /// </summary>
    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        int contendersCount = reader.ReadInt32();

        this.contenderGUIDs = new List<GameEntityGUID>(contendersCount);
        for (int i = 0; i < contendersCount; i++)
        {
            this.contenderGUIDs.Add((GameEntityGUID)reader.ReadUInt64());
        }

        this.markMissionGUIDs = new GameEntityGUID[contendersCount];
        for (int i = 0; i < contendersCount; i++)
        {
            this.markMissionGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }

    /// <summary>
    /// Requires Load to have resolved contenders, because each fleet is paired with the mission
    /// GUID at the same index. The duration comes from the definition for the initiator's empire.
    /// The owner of the target colony is then notified that its system is marked.
    /// </summary>
    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        for (int i = 0; i < this.contenders.Count; i++)
        {
            this.ClientAddContender(this.contenders[i], this.markMissionGUIDs[i]);
        }

        var definition = this.Definition as AttackSystemPirateDiplomaticActionDefinition;
        Game.AssertNotNull(definition);
        this.RemainingTurns = definition.GetDuration(this.Initiator.GetEmpire());

        var targetColony = GetTargetColony();
        if (targetColony == null)
        {
            Game.LogError($"Started a { this.GetType() } without a valid target colony.");
            return;
        }

        var eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventSystemMarkedByPirates(targetColony.Empire, this.starSystemNode));
    }

    /// <summary>
    /// Only logs; the contenders keep their mark missions and Attacking state.
    /// </summary>
    protected override void ClientCancel()
    {
        Game.LogWarning($"{this.GetType()} #{this.Id} was cancelled! The fleets it involved will not refresh their mission!");

        base.ClientCancel();
    }

    /// <summary>
    /// Each contender gets a fresh mission from the pirates manager's selected power level, using
    /// the GUID at its index and two empty GUID arrays, and goes back to Roaming. Then the modified
    /// leeched totals, not the raw ones, are offered to the acting empire's treasury; the result of
    /// each transfer is ignored.
    /// </summary>
    protected override void ClientTerminate()
    {
        Game.AssertNotNull(this.NewMissionGUIDs);
        Game.Assert(this.NewMissionGUIDs.Length == this.ContenderCount, "New mission GUIDs have not been generated properly.");

        var fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionManagementService);
        var fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
        Game.AssertNotNull(fleetMissionRepositoryService);
        Game.AssertNotNull(this.piratesManager.SelectedPowerLevelDefinition);
        FleetMissionDefinition fleetMissionDefinition = piratesManager.SelectedPowerLevelDefinition.FleetMissionDefinition;
        Game.AssertNotNull(fleetMissionDefinition);

        for (int i = 0; i < this.contenders.Count; i++)
        {
            var fleet = this.contenders[i];
            var fleetGUID = fleet.GUID;
            var mission = new FleetMission(fleetMissionDefinition, fleet.Empire.GUID, this.NewMissionGUIDs[i], new GameEntityGUID[0], new GameEntityGUID[0]);

            fleetMissionManagementService.UnassignFleet(fleetGUID);
            fleetMissionRepositoryService.Register(mission);
            fleetMissionManagementService.AssignFleet(fleet.GUID, mission.GUID);

            Game.Assert(this.piratesManager.FleetDataByGUID.ContainsKey(fleetGUID), "Trying to remove a contender for a pirate mark but it isn't linked to the pirate empire anymore...");

            PirateFleetData data = this.piratesManager.FleetDataByGUID[fleetGUID];
            data.CurrentState = PirateFleetData.State.Roaming;
        }

        var treasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(treasury);

        foreach (KeyValuePair<StaticString, float> pair in this.leechedResources)
        {
            treasury.TryTransferResources(this.Empire, pair.Key, pair.Value);
        }

        base.ClientTerminate();
    }

    /// <summary>
    /// Sends the mission report event with this action itself, so its counts and leeched totals can
    /// be read, before the base finalize.
    /// </summary>
    protected override void ClientFinalize()
    {
        var eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventPirateMissionReport(this.Empire, this.starSystemNode, this));

        base.ClientFinalize();
    }

    /// <summary>
    /// The first matching check wins. For example, an expired mark whose fleets are all gone
    /// reports MissionExpired. The exact type comparison means an owner whose runtime type is
    /// anything other than MajorEmpire counts as TargetIsFriendly, as does an owner holding the
    /// pirate marks protection ability toward the pirate empire.
    /// </summary>
    private MarkInterruptionCause GetInterruptionCause()
    {
        if (this.RemainingTurns <= 0)
        {
            return MarkInterruptionCause.MissionExpired;
        }

        if (this.contenderGUIDs.Count == 0)
        {
            return MarkInterruptionCause.FleetsDestroyed;
        }

        var targetColony = GetTargetColony();
        if (targetColony == null)
        {
            return MarkInterruptionCause.SystemNoLongerThere;
        }

        if (targetColony.Empire == this.Empire)
        {
            return MarkInterruptionCause.TargetIsOwner;
        }

        Empire empire = targetColony.Empire;
        if (empire.GetType() != typeof(MajorEmpire))
        {
            return MarkInterruptionCause.TargetIsFriendly;
        }

        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(
            empire,
            this.PirateEmpire,
            DiplomaticAbilityDefinition.Names.PirateMarksProtection))
        {
            return MarkInterruptionCause.TargetIsFriendly;
        }

        if (this.starSystemNode.IsLocked)
        {
            return MarkInterruptionCause.TargetIsFrozen;
        }

        return MarkInterruptionCause.Ongoing;
    }
}
