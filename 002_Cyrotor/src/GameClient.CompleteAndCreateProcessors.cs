/*
 * Order processors apply incoming game orders to the client state: they complete quests and create
 * alliances, encounters, coordination requests, diplomatic contracts and fleet missions. Each is
 * an IEnumerator coroutine that fetches services from Services and definitions from Databases,
 * checks the order's GUIDs, indices and names, and then registers new entities with repositories
 * or updates existing ones. Several then notify the event service so empires and the AI learn of
 * the change. None yields a value; a failed check ends the coroutine with yield break, usually
 * after logging. Beyond the Game, its empires and the shared services, the processors keep no
 * common state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
    /// <summary>
    /// Diagnostics flag passed with each error that CreateFleetMissionProcessor logs.
    /// </summary>
    private const Diagnostics.Flags FleetMissionDiagnosticsFlags = (Diagnostics.Flags)128;

    /// <summary>
    /// Removes the quest's effects (and markers if asked), then applies the new state and
    /// completion turn to each listed quest. It files each into its empire's journal and raises the
    /// event and counters that fit the quest category. Finally it signals the end of the metaplot
    /// when the first quest found is the metaplot end quest.
    /// </summary>
    private IEnumerator CompleteQuestProcessor(OrderCompleteQuest order)
    {
        order.Log();
        var questManagementService = Services.GetService<IQuestManagementService>();
        Game.AssertNotNull(questManagementService);
        questManagementService.RemoveEffectsOfQuest(order.QuestInstanceID);
        if (order.RemoveMarkers)
        {
            questManagementService.RemoveMarkersOfQuest(order.QuestInstanceID);
        }
        // Slots line up with QuestGUIDs; a GUID the repository does not hold leaves its slot null,
        // and the loop below then fails on it inside its try, so the exception is logged and later
        // quests are still handled.
        Quest[] quests = new Quest[order.QuestGUIDs.Length];
        StaticString firstQuestName = StaticString.Empty;
        for (int i = 0; i < order.QuestGUIDs.Length; i++)
        {
            var guid = order.QuestGUIDs[i];
            Game.Assert(guid.IsValid, "The quest entity guid should be valid.");
            IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
            if (questRepositoryService != null && questRepositoryService.TryGetValue(guid, out Quest quest))
            {
                // Only the first quest actually found sets the name, so the metaplot check below
                // looks at that quest alone.
                if (StaticString.IsNullOrEmpty(firstQuestName))
                {
                    firstQuestName = quest.QuestDefinition.Name;
                }
                quests[i] = quest;
                // QuestStates is read at the same index as QuestGUIDs, so it must have at least as
                // many entries.
                quest.State = order.QuestStates[i];
                quest.TurnWhenCompleted = order.Turn;
                quest.NotifyQuestUpdated();
            }
        }
        // Each quest gets its own try so a failure on one quest is logged without stopping the
        // rest.
        foreach (Quest quest in quests)
        {
            try
            {
                Empire empire = this.Game.Empires[quest.EmpireIndex];
                DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
                if (departmentOfInternalAffairs != null)
                {
                    departmentOfInternalAffairs.QuestJournal.Complete(quest);
                    IEventService eventService = Services.GetService<IEventService>();
                    if (eventService != null)
                    {
                        // The category picks the event: narrative events only notify, deeds notify
                        // and may count, every other category notifies and may count as a quest.
                        if (quest.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent)
                        {
                            eventService.Notify(new EventNarrativeEventCompleted(empire, quest));
                        }
                        else if (quest.QuestDefinition.Category == QuestDefinition.CategoryDeed)
                        {
                            eventService.Notify(new EventDeedCompleted(empire, quest));
                            // A deed counts toward DeedsAchieved only when its new state is
                            // Completed; any other state is still notified but leaves the counter
                            // alone, e.g. a value of 3 becomes 4 only for a Completed deed.
                            if (quest.State == QuestState.Completed)
                            {
                                float deedsAchieved = empire.GetPropertyValue(SimulationProperties.Empire.DeedsAchieved);
                                empire.SetPropertyBaseValue(SimulationProperties.Empire.DeedsAchieved, deedsAchieved + 1f);
                                empire.Refresh(false);
                            }
                        }
                        else
                        {
                            eventService.Notify(new EventQuestCompleted(empire, quest));
                            // Tutorial and hidden quests never raise QuestsCompleted, and unlike
                            // deeds no state check is made here, so any other quest passed to this
                            // processor adds one.
                            if (!(quest.QuestDefinition is TutorialDefinition) && !quest.QuestDefinition.Hidden)
                            {
                                float questsCompleted = empire.GetPropertyValue(SimulationProperties.Empire.QuestsCompleted);
                                empire.SetPropertyBaseValue(SimulationProperties.Empire.QuestsCompleted, questsCompleted + 1f);
                                empire.Refresh(false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Game.LogException(ex);
            }
        }
        // Compared against the name captured in the first loop, not against every completed quest.
        if (firstQuestName == GameClient.MetaplotEndQuestName)
        {
            IEventService metaplotEventService = Services.GetService<IEventService>();
            if (metaplotEventService != null)
            {
                metaplotEventService.Notify(new EventMetaplotFinished());
            }
        }
        yield break;
    }

    /// <summary>
    /// Builds an alliance from a GUI element definition, adds the listed empires, refreshes it
    /// once, and announces it to every major empire still in the game.
    /// </summary>
    private IEnumerator CreateAllianceProcessor(OrderCreateAlliance order)
    {
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        order.Log();
        IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
        // An invalid GUID is rejected before any database or repository work, so nothing is
        // created.
        if (!order.GUID.IsValid)
        {
            Game.LogError("Order processor failed because the GUID is not valid.", new object[0]);
            yield break;
        }
        IDatabase<AllianceGuiElement> database = Databases.GetDatabase<AllianceGuiElement>(false);
        AllianceGuiElement element = null;
        // A missing GUI element ends the order with a warning and creates no alliance.
        if (!database.TryGetValue(order.AllianceGuiElementName, out element))
        {
            LogWarning("Processor failed because the element '{0}' could not be found in database.", new object[]
            {
                order.AllianceGuiElementName
            });
            yield break;
        }
        Alliance alliance = allianceRepositoryService.CreateAlliance(order.GUID, element, false, true);
        IEventService eventService = Services.GetService<IEventService>();
        for (int i = 0; i < order.EmpireIndices.Length; i++)
        {
            // Each index is used directly on Game.Empires; the assert only checks the entry is not
            // null.
            Empire empireAt = Game.Empires[order.EmpireIndices[i]];
            Game.AssertNotNull(empireAt);
            alliance.AddEmpire(empireAt);
        }
        // The refresh runs once, after all members are added, rather than per empire.
        allianceRepositoryService.RefreshAlliance(alliance);
        // The event goes to every non-eliminated major empire, members or not, so all of them
        // learn the alliance exists.
        using (IEnumerator<MajorEmpire> enumerator = Game.EnumerableNonEliminatedMajorEmpires.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Empire empire = enumerator.Current;
                eventService.Notify(new EventAllianceCreated(empire, alliance));
            }
        }
        yield break;
    }

    /// <summary>
    /// Builds an encounter at a game node like CreateEncounterProcessor, then joins its contenders,
    /// applies the attacker and defender initial setups, and raises battle setup events. Every
    /// failed lookup ends the coroutine silently without logging.
    /// </summary>
    private IEnumerator CreateAndInitEncounterProcessor(OrderCreateAndInitEncounter order)
    {
        IEncounterRepositoryService repository = Services.GetService<IEncounterRepositoryService>();
        Game.AssertNotNull(repository);

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            yield break;
        }

        // OrbitGUID must name an entity that is a GameNode; anything else ends the order.
        if (!gameEntityRepositoryService.TryGetValue(order.OrbitGUID, out IGameEntity gameEntity))
        {
            yield break;
        }

        GameNode gameNode = gameEntity as GameNode;
        if (gameNode == null)
        {
            yield break;
        }

        IDatabase<EncounterArenaDefinition> database = Databases.GetDatabase<EncounterArenaDefinition>(false);
        if (database == null)
        {
            yield break;
        }

        if (!database.TryGetValue(order.EncounterArenaDefinitionName, out EncounterArenaDefinition encounterArenaDefinition))
        {
            yield break;
        }
        // The arena definition is stored on the node before the encounter is built from it.
        gameNode.EncounterArenaDefinition = encounterArenaDefinition;

        Encounter encounter = new Encounter(order.EncounterGUID, gameNode, encounterArenaDefinition, order.CanBeReplayed, (ulong)order.ParentEncounterGUID);
        // The encounter is registered before its contenders are parsed, so if parsing fails it
        // stays registered with no setups applied and no events raised.
        repository.Register(encounter);
        if (!ParseEncounterContendersJoinData(encounter, order.ContendersJoinData))
        {
            yield break;
        }
        // Only the first group in each role receives a setup, and only when the order carries one.
        EncounterGroup group = encounter.GetFirstGroupByRole(EncounterGroupRole.Attacker);
        if (group != null && order.AttackingGroupSetup != null)
        {
            group.SetInitialSetup(order.AttackingGroupSetup);
        }

        EncounterGroup defenderGroup = encounter.GetFirstGroupByRole(EncounterGroupRole.Defender);
        if (defenderGroup != null && order.DefendingGroupSetup != null)
        {
            defenderGroup.SetInitialSetup(order.DefendingGroupSetup);
        }
        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            // One EventBattleSetup per contender, each addressed to that contender's empire,
            // followed by a single AI event for the whole encounter.
            foreach (EncounterContender contender in encounter.GetContenders())
            {
                eventService.Notify(new EventBattleSetup(contender.Empire, encounter));
            }
            eventService.Notify(new AIEventBattleSetup(encounter));
        }
    }

    /// <summary>
    /// Looks up the issuing empire by index and asks the coordination request repository to create
    /// the request from the order's type, galaxy position and message.
    /// </summary>
    private IEnumerator CreateCoordinationRequestProcessor(OrderCreateCoordinationRequest order)
    {
        Game.AssertNotNull(order);
        order.Log();
        Empire issuingEmpire = Game.Empires[order.EmpireIndex];
        ICoordinationRequestRepositoryService coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
        Game.AssertNotNull(coordinationRequestRepositoryService);
        coordinationRequestRepositoryService.CreateCoordinationRequest(order.CoordinationRequestGUID, issuingEmpire, order.RequestType, order.GalaxyPosition, order.Message, true);
        yield break;
    }

    /// <summary>
    /// Checks the contract GUID and both empire indices, then builds the contract with its options
    /// and empire point investments. It registers the contract first as a game entity and then in
    /// the diplomatic contract repository.
    /// </summary>
    private IEnumerator CreateDiplomaticContractProcessor(OrderCreateDiplomaticContract order)
    {
        Diagnostics.Log(order.ToString());
        if (!order.ContractGUID.IsValid)
        {
            Diagnostics.LogError("Contract GUID is not valid.");
            yield break;
        }
        // Both indices must lie in 0..Empires.Length-1; with 4 empires, index 4 or -1 on either
        // side ends the order with an error.
        if (order.EmpireWhichInitiatedIndex < 0 || order.EmpireWhichInitiatedIndex >= this.Game.Empires.Length || order.EmpireWhichReceivesIndex < 0 || order.EmpireWhichReceivesIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogError("Invalid empires index (initiator: {0}, reveiver: {1}).", new object[]
            {
                order.EmpireWhichInitiatedIndex,
                order.EmpireWhichReceivesIndex
            });
            yield break;
        }
        Empire empireWhichInitiated = this.Game.Empires[order.EmpireWhichInitiatedIndex];
        Empire empireWhichReceives = this.Game.Empires[order.EmpireWhichReceivesIndex];
        DiplomaticContract contract = new DiplomaticContract(order.ContractGUID, empireWhichInitiated, empireWhichReceives, order.Options)
        {
            EmpireWhichProposesEmpirePointInvestment = order.EmpireWhichProposesEmpirePointInvestment,
            EmpireWhichReceivesEmpirePointInvestment = order.EmpireWhichReceivesEmpirePointInvestment
        };
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // Registering as a game entity lets GUID lookups through the entity repository find the
        // contract.
        gameEntityRepositoryService.Register(contract);
        IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        ((IDiplomaticContractRepositoryControl)diplomaticContractRepositoryService).Register(contract);
        yield break;
    }

    /// <summary>
    /// Performs the same lookups and node update as CreateAndInitEncounterProcessor and registers
    /// the encounter, but joins no contenders, applies no setups and sends no events.
    /// </summary>
    private IEnumerator CreateEncounterProcessor(OrderCreateEncounter order)
    {
        IEncounterRepositoryService repository = Services.GetService<IEncounterRepositoryService>();
        Game.AssertNotNull(repository);

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            yield break;
        }

        if (!gameEntityRepositoryService.TryGetValue(order.OrbitGUID, out IGameEntity gameEntity))
        {
            yield break;
        }

        GameNode gameNode = gameEntity as GameNode;
        if (gameNode == null)
        {
            yield break;
        }

        IDatabase<EncounterArenaDefinition> database = Databases.GetDatabase<EncounterArenaDefinition>(false);
        if (database == null)
        {
            yield break;
        }

        if (!database.TryGetValue(order.EncounterArenaDefinitionName, out EncounterArenaDefinition encounterArenaDefinition))
        {
            yield break;
        }
        gameNode.EncounterArenaDefinition = encounterArenaDefinition;

        Encounter encounter = new Encounter(order.EncounterGUID, gameNode, encounterArenaDefinition, order.CanBeReplayed, (ulong)order.ParentEncounterGUID);
        repository.Register(encounter);
    }

    /// <summary>
    /// Validates the fleet and every target, finds the mission definition, then moves the fleet
    /// onto a new mission owned by the fleet's empire. Each failed check logs under
    /// FleetMissionDiagnosticsFlags and ends the order before any assignment changes.
    /// </summary>
    private IEnumerator CreateFleetMissionProcessor(OrderCreateFleetMission order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The game entity repository cannot be found");
            yield break;
        }
        if (!order.MissionGUID.IsValid)
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The guid generation failed");
            yield break;
        }
        if (!order.FleetGUID.IsValid)
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The fleet guid is invalid");
            yield break;
        }
        // This variable is reused as the out target for every lookup below, so after the target
        // loops it no longer holds the fleet; the fleet is kept in its own variable first.
        IGameEntity gameEntity;
        if (!gameEntityRepositoryService.TryGetValue(order.FleetGUID, out gameEntity))
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The fleet game entity #{0} is not in the repository", new object[]
            {
                order.FleetGUID
            });
            yield break;
        }
        Fleet fleet = gameEntity as Fleet;
        if (fleet == null)
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The game entity #{0} is not a fleet", new object[]
            {
                order.FleetGUID
            });
            yield break;
        }
        // Both target arrays may be empty but must not be null.
        if (order.TargetEmpiresGUIDs == null)
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "Missing target empires array");
            yield break;
        }
        if (order.TargetGUIDs == null)
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "Missing targets array");
            yield break;
        }
        // Target GUIDs are only checked for presence in the repository, not for their entity type.
        if (order.TargetEmpiresGUIDs.Length > 0)
        {
            for (int i = 0; i < order.TargetEmpiresGUIDs.Length; i++)
            {
                if (!gameEntityRepositoryService.TryGetValue(order.TargetEmpiresGUIDs[i], out gameEntity))
                {
                    Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The target empire game entity #{0} is not in the repository", new object[]
                    {
                        order.TargetEmpiresGUIDs[i]
                    });
                    yield break;
                }
            }
        }
        if (order.TargetGUIDs.Length > 0)
        {
            for (int j = 0; j < order.TargetGUIDs.Length; j++)
            {
                if (!gameEntityRepositoryService.TryGetValue(order.TargetGUIDs[j], out gameEntity))
                {
                    Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The target game entity #{0} is not in the repository", new object[]
                    {
                        order.TargetGUIDs[j]
                    });
                    yield break;
                }
            }
        }
        IDatabase<FleetMissionDefinition> database = Databases.GetDatabase<FleetMissionDefinition>(false);
        Game.AssertNotNull(database);
        FleetMissionDefinition missionDefinition;
        if (!database.TryGetValue(order.FleetMissionName, out missionDefinition))
        {
            Diagnostics.LogError(FleetMissionDiagnosticsFlags, "The fleet mission definition is not in the database", new object[]
            {
                order.FleetMissionName
            });
            yield break;
        }
        IFleetMissionManagementService fleetMissionManagementService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionManagementService);
        IFleetMissionRepositoryService fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
        Game.AssertNotNull(fleetMissionRepositoryService);
        // The mission's owner is the fleet's empire GUID, not an index taken from the order.
        FleetMission fleetMission = new FleetMission(missionDefinition, fleet.Empire.GUID, order.MissionGUID, order.TargetEmpiresGUIDs, order.TargetGUIDs);
        // The fleet is unassigned from any current mission first, then the new mission is
        // registered, and only then is the fleet assigned to it by its GUID.
        fleetMissionManagementService.UnassignFleet(fleet.GUID);
        fleetMissionRepositoryService.Register(fleetMission);
        fleetMissionManagementService.AssignFleet(fleet.GUID, fleetMission.GUID);
        yield break;
    }
}
