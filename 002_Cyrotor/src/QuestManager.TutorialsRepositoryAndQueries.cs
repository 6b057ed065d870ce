/*
 * Keeps the quest repository, a dictionary of `Quest` entities keyed by GUID. Every add or remove
 * is mirrored into the game entity repository and announced through `QuestRepositoryChange`.
 * Tutorials are triggered for the active player's empire by walking the main tutorial list and
 * each entry's chain of alternate versions. Each attempt passes a fixed series of gates before
 * `Trigger` creates the quest instance, and those gates read and write the shared static `State`,
 * so `State.QuestDefinition` and `InitState` must come first. Host-only code cancels quests and
 * drains queued game events. Serialization skips host-only data when a client reads. The `Query*`
 * iterators lazily yield candidate targets, most of them filtered by `IsQuestTargetFree`.
 */
#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public partial class QuestManager : GameAncillary, IQuestDebugInfoProvider, IQuestManagementService, IQuestRepositoryService, ISerializable, IService, IRepositoryService<Quest>, IEnumerable<KeyValuePair<ulong, Quest>>, IDumpable, IEnumerable<Quest>, IEnumerable
{
    /// <summary>
    /// Raised by `OnQuestRepositoryChange` after `Register` adds a quest and after `Unregister`
    /// actually removes one. The event args carry the action and the quest GUID.
    /// </summary>
    public event EventHandler<QuestRepositoryChangeEventArgs> QuestRepositoryChange;

    /// <summary>
    /// Number of quests in the repository dictionary, counting every empire's quests together.
    /// </summary>
    public int Count
    {
        get
        {
            return this.quests.Count;
        }
    }

    /// <summary>
    /// Looks the GUID up directly in the `Dictionary`, so an unknown GUID throws
    /// `KeyNotFoundException` rather than returning null; use `TryGetValue` or `Contains` when
    /// absence is possible.
    /// </summary>
    public IGameEntity this[GameEntityGUID guid]
    {
        get
        {
            return this.quests[guid];
        }
    }

    /// <summary>
    /// Returns true as soon as one tutorial triggers, so at most one tutorial starts per call. Each
    /// main tutorial is tried first, then its alternates in chain order. Example: main A has
    /// alternate B and B has none, so the order is try A, then B, then move on to the next main
    /// tutorial.
    /// </summary>
    bool IQuestManagementService.TryTriggerTutorials(Tags tags, Empire empire)
    {
        // The loop walks a copy, so changes made to `mainTutorials` while a tutorial is being
        // triggered do not shift this loop's indices.
        List<TutorialDefinition> mainTutorialsCopy = new List<TutorialDefinition>(this.mainTutorials);
        // Active keys are read once and the same array is passed to every attempt in this call.
        StaticString[] activeKeys = TutorialManagementService.ActiveKeys;
        // Empires other than the active player's never get tutorials from here; for them the
        // method falls straight through to false.
        if (empire == playerControllerRepositoryService.Target.ActivePlayerController.Empire)
        {
            for (int i = 0; i < mainTutorialsCopy.Count; i++)
            {
                TutorialDefinition tutorialDefinition = mainTutorialsCopy[i];
                // Leaves only by returning on success or by breaking when the current definition
                // names no alternate version.
                while (true)
                {
                    if (this.questManagementService.Target.TryTriggerTutorial(tutorialDefinition, tags, activeKeys, empire, false))
                    {
                        return true;
                    }
                    if (StaticString.IsNullOrEmpty(tutorialDefinition.AlternateVersion))
                    {
                        break;
                    }
                    // The `as` cast gives null when the alternate entry is not a
                    // `TutorialDefinition`; the assert below catches that before the next attempt
                    // uses it.
                    tutorialDefinition = (this.alternateQuests[tutorialDefinition.AlternateVersion] as TutorialDefinition);
                    Game.AssertNotNull(tutorialDefinition);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The gates run in this order: minimum turn and tutorial level, then `State` setup, then tags,
    /// start keys, repetition, variables and prerequisites. `force` bypasses every gate except the
    /// variables check, which can still refuse the tutorial. Each refusal returns false, and writes
    /// a log line only when quest verbose mode is on.
    /// </summary>
    bool IQuestManagementService.TryTriggerTutorial(TutorialDefinition definition, Tags tags, StaticString[] keys, Empire empire, bool force)
    {
        Game.Assert(definition.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo, "Tutorial isn't solo");
        if (!force)
        {
            // The tutorial level is always read from the empire at index 0, whatever empire was
            // passed in.
            int tutorialLevel = (int)this.Game.Empires[0].GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
            int minimumTurn = definition.GetMinimumTurn(tutorialLevel);
            // The check compares against the coming turn. Example: a minimum of 6 at Turn 4 gives
            // 5 < 6 and is refused; at Turn 5 it gives 6 < 6, which is false, so the tutorial
            // proceeds.
            if (this.Game.Turn + 1 < minimumTurn)
            {
                if (GameManager.Preferences.QuestVerboseMode)
                {
                    Quest.Log("[Quests] {0} didn't trigger because game turn hasn't reached quest's minimum ({1})", new object[]
                    {
                        definition.Name,
                        minimumTurn
                    });
                }
                return false;
            }
            // Example: a tutorial level of 1 against a `MinimumTutorialLevel` of 2 refuses the
            // tutorial.
            if (tutorialLevel < (int)definition.MinimumTutorialLevel)
            {
                if (GameManager.Preferences.QuestVerboseMode)
                {
                    Quest.Log("[Quests] {0} didn't trigger because tutorial level is too low ({1}/{2})", new object[]
                    {
                        definition.Name,
                        tutorialLevel,
                        (int)definition.MinimumTutorialLevel
                    });
                }
                return false;
            }
        }
        // A tutorial always has exactly one participant, the given empire, matching the solo
        // assertion above.
        Empire[] participantEmpires = new Empire[]
        {
            empire
        };
        // Must come before `InitState` and before the tag, key, variable and prerequisite checks,
        // because those work from the shared `State` rather than from parameters.
        State.QuestDefinition = definition;
        this.questManagementService.Target.InitState(participantEmpires, null, null, null, null);
        if (!force)
        {
            // A null `tags` or `keys` argument skips that check entirely instead of failing it.
            if (tags != null && !this.CheckTags(definition, tags))
            {
                if (GameManager.Preferences.QuestVerboseMode)
                {
                    Quest.Log("[Quests] {0} didn't trigger because tags failed", new object[]
                    {
                        definition.Name
                    });
                }
                return false;
            }
            if (keys != null && !definition.CheckStartKeys(keys))
            {
                if (GameManager.Preferences.QuestVerboseMode)
                {
                    Quest.Log("[Quests] {0} didn't trigger because keys failed", new object[]
                    {
                        definition.Name
                    });
                }
                return false;
            }
        }
        if (!force && !this.CheckRepetition(definition, empire))
        {
            if (GameManager.Preferences.QuestVerboseMode)
            {
                Quest.Log("[Quests] {0} didn't trigger for {1} because repetition failed", new object[]
                {
                    definition.Name,
                    empire.Name
                });
            }
            return false;
        }
        // These four lists are filled by `CheckVariables`: quest variables, global variables,
        // instructions to run at start, and targets the quest will hold locked.
        List<QuestVariable> questVariableList = new List<QuestVariable>();
        List<QuestVariable> globalVariableList = new List<QuestVariable>();
        List<QuestInstruction> pendingInstructionList = new List<QuestInstruction>();
        List<IQuestTarget> questTargetsToLock = new List<IQuestTarget>();
        // When the definition has no variables block, the check is skipped and all four lists stay
        // empty. This check runs even when `force` is true.
        if (definition.Variables != null && !this.CheckVariables(definition.Variables.Variables, questVariableList, globalVariableList, pendingInstructionList, questTargetsToLock, null, null))
        {
            if (GameManager.Preferences.QuestVerboseMode)
            {
                Quest.Log("[Quests] {0} didn't trigger for {1} because variables failed", new object[]
                {
                    definition.Name,
                    empire.Name
                });
            }
            return false;
        }
        // Prerequisites are evaluated against `State.QuestVariables` and `State.Targets` after the
        // variable check, not against the local lists.
        if (!force && !this.questManagementService.Target.CheckQuestPrerequisites(definition, State.QuestVariables, State.Targets))
        {
            if (GameManager.Preferences.QuestVerboseMode)
            {
                Quest.Log("[Quests] {0} didn't trigger for {1} because prerequisites failed", new object[]
                {
                    definition.Name,
                    empire.Name
                });
            }
            return false;
        }
        // Static rewards are appended to the pending instruction list before it is turned into an
        // array, so they reach `Trigger` together with the instructions from the variables.
        this.GetStaticRewards(definition, pendingInstructionList, participantEmpires);
        QuestVariable[] questVariables = questVariableList.ToArray();
        QuestVariable[] reference = globalVariableList.ToArray();
        QuestInstruction[] pendingInstructions = pendingInstructionList.ToArray();
        if (GameManager.Preferences.QuestVerboseMode)
        {
            Quest.Log("[Quests] {0} triggered for {1}", new object[]
            {
                definition.Name,
                empire.Name
            });
        }
        // Targets are locked only after every check has passed, so a refused attempt never leaves
        // targets locked.
        for (int i = 0; i < questTargetsToLock.Count; i++)
        {
            this.questManagementService.Target.LockQuestTarget(questTargetsToLock[i]);
        }
        // Passes an empty array for the other empires and uses the returned instance id to find
        // the quests created for this trigger.
        ulong instanceId = this.Trigger(participantEmpires, empire, null, new Empire[0], definition, questVariables, reference, pendingInstructions, null);
        // Each quest created by this instance gets its tutorial visibility set right after
        // creation.
        List<Quest> questsByInstanceId = this.questManagementService.Target.GetQuestsByInstanceId(instanceId);
        for (int j = 0; j < questsByInstanceId.Count; j++)
        {
            this.UpdateTutorialVisibility(questsByInstanceId[j]);
        }
        return true;
    }

    /// <summary>
    /// Works only on the host. It cancels the first executable whose definition name matches and
    /// that holds a quest for the empire. Every quest in that executable is marked Failed, not only
    /// the empire's own. Returns false when nothing matches.
    /// </summary>
    bool IQuestManagementService.TryCancelQuest(Empire empire, StaticString questName)
    {
        if (!this.isHosting)
        {
            Game.LogError("Server-only function", new object[0]);
            return false;
        }
        foreach (KeyValuePair<ulong, QuestExecutable> questExecutableEntry in this.questExecutables)
        {
            QuestExecutable value = questExecutableEntry.Value;
            if (questExecutableEntry.Value.QuestDefinition.Name == questName)
            {
                Quest[] quests = questExecutableEntry.Value.Quests;
                for (int i = 0; i < quests.Length; i++)
                {
                    Quest quest = quests[i];
                    if (quest.EmpireIndex == empire.Index)
                    {
                        // Holds one Failed state per quest, in the same order as the `quests`
                        // array that is sent with it in the order.
                        QuestState[] failedStates = new QuestState[quests.Length];
                        for (int j = 0; j < quests.Length; j++)
                        {
                            failedStates[j] = QuestState.Failed;
                        }
                        // The order goes out through the empire's server player controller. The
                        // executable is then unregistered at once, which records occurrence turns
                        // and releases it.
                        OrderCompleteQuest order = new OrderCompleteQuest(value.QuestInstanceID, quests, failedStates, true);
                        empire.PlayerControllers.Server.PostOrder(order);
                        this.questManagementService.Target.Unregister(value);
                        // Returning straight after `Unregister` means the enumeration over
                        // `questExecutables` is never resumed after the entry has been removed
                        // from it.
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Coroutine for the host that drains `queuedEvents` and only then clears `executionLocked`. On
    /// a client it does nothing and leaves the flag as it was.
    /// </summary>
    IEnumerator IQuestManagementService.UnlockExecution()
    {
        if (this.isHosting)
        {
            List<GameEvent> eventsToHandle = new List<GameEvent>();
            DateTime start = DateTime.Now;
            while (this.queuedEvents.Count > 0)
            {
                // Each pass snapshots the queue and clears it, so events queued while handling
                // this batch wait for the next pass. The outer loop ends only when a pass leaves
                // the queue empty.
                eventsToHandle.Clear();
                eventsToHandle.AddRange(this.queuedEvents);
                this.queuedEvents.Clear();
                int indexQueuedEvent = 0;
                while (indexQueuedEvent < eventsToHandle.Count)
                {
                    this.HandleEvent(eventsToHandle[indexQueuedEvent]);
                    // Spreads the work across frames under a time budget. Example: with events
                    // taking 4 ms each, the check passes after the third event (12 ms ≥ 10), the
                    // coroutine yields a frame, and the clock restarts.
                    if ((DateTime.Now - start).TotalMilliseconds >= 10.0)
                    {
                        yield return null;
                        start = DateTime.Now;
                    }
                    indexQueuedEvent++;
                }
            }
            this.executionLocked = false;
        }
        yield break;
    }

    /// <summary>
    /// Removes every locked entry equal to the target, not just the first. Walking backwards keeps
    /// `RemoveAt` from shifting entries that are still to be checked.
    /// </summary>
    void IQuestManagementService.UnlockQuestTarget(IQuestTarget target)
    {
        for (int i = this.lockedQuestTargets.Count - 1; i >= 0; i--)
        {
            if (target.Equals(this.lockedQuestTargets[i]))
            {
                this.lockedQuestTargets.RemoveAt(i);
            }
        }
        if (GameManager.Preferences.QuestVerboseMode)
        {
            // The log names whatever definition is currently in `State`, which need not be the
            // quest that locked the target.
            Quest.Log("[Quests] quest {0} unlocked target {1}", new object[]
            {
                State.QuestDefinition,
                target.ToString()
            });
        }
    }

    /// <summary>
    /// Records the current turn as `LastCompletedOnTurn` on the name, category and subcategory
    /// occurrence records that already exist; missing records are skipped, not created. The
    /// executable is then removed from the table before it is released.
    /// </summary>
    void IQuestManagementService.Unregister(QuestExecutable questExecutable)
    {
        Game.AssertNotNull(questExecutable);
        Game.AssertNotNull(questExecutable.Quests);
        QuestOccurrence questOccurrence;
        if (this.questOccurrences.TryGetValue(questExecutable.QuestDefinition.Name, out questOccurrence))
        {
            questOccurrence.LastCompletedOnTurn = this.Game.Turn;
        }
        if (this.questCategoryOccurrences.TryGetValue(questExecutable.QuestDefinition.Category, out questOccurrence))
        {
            questOccurrence.LastCompletedOnTurn = this.Game.Turn;
        }
        if (this.questSubCategoryOccurrences.TryGetValue(questExecutable.QuestDefinition.SubCategory, out questOccurrence))
        {
            questOccurrence.LastCompletedOnTurn = this.Game.Turn;
        }
        this.questExecutables.Remove(questExecutable.QuestInstanceID);
        questExecutable.Release();
    }

    /// <summary>
    /// Removes the marker from its target's list and drops the list once it is empty, so the map
    /// keeps no empty entries. The marker is unregistered from the game entity repository even when
    /// no list was found.
    /// </summary>
    void IQuestManagementService.Unregister(QuestMarker questMarker)
    {
        Game.AssertNotNull(questMarker);
        Game.AssertNotNull(this.gameEntityRepositoryService);
        Game.Assert(questMarker.BoundTargetGUID.IsValid);
        List<QuestMarker> targetMarkers;
        if (this.questMarkersByTarget.TryGetValue(questMarker.BoundTargetGUID, out targetMarkers))
        {
            targetMarkers.Remove(questMarker);
            if (targetMarkers.Count == 0)
            {
                this.questMarkersByTarget.Remove(questMarker.BoundTargetGUID);
            }
        }
        this.gameEntityRepositoryService.Target.Unregister(questMarker);
    }

    /// <summary>
    /// Lazy: the filtering by empire index happens while the caller enumerates, over the live
    /// dictionary rather than a snapshot.
    /// </summary>
    IEnumerable<Quest> IQuestRepositoryService.AsEnumerable(int empireIndex)
    {
        foreach (Quest quest in this.quests.Values)
        {
            if (quest.EmpireIndex == empireIndex)
            {
                yield return quest;
            }
        }
        yield break;
    }

    public bool Contains(GameEntityGUID guid)
    {
        return this.quests.ContainsKey(guid);
    }

    /// <summary>
    /// Yields only quests that are in progress and whose category is the narrative-event category.
    /// </summary>
    IEnumerable<Quest> IQuestRepositoryService.GetCurrentEvents(int empireIndex)
    {
        foreach (Quest quest in this.quests.Values)
        {
            if (quest.EmpireIndex == empireIndex && quest.State == QuestState.InProgress && quest.Category == QuestDefinition.CategoryNarrativeEvent)
            {
                yield return quest;
            }
        }
        yield break;
    }

    /// <summary>
    /// Like `GetCurrentEvents` but for every category: any in-progress quest of the empire.
    /// </summary>
    IEnumerable<Quest> IQuestRepositoryService.GetCurrentQuests(int empireIndex)
    {
        foreach (Quest quest in this.quests.Values)
        {
            if (quest.EmpireIndex == empireIndex && quest.State == QuestState.InProgress)
            {
                yield return quest;
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns null for an unknown GUID; otherwise the quest's `EmpireIndex` is used as an index
    /// into `Game.Empires`.
    /// </summary>
    public Empire GetEmpireForQuest(GameEntityGUID questGuid)
    {
        Quest quest;
        if (this.quests.TryGetValue(questGuid, out quest))
        {
            return this.Game.Empires[quest.EmpireIndex];
        }
        return null;
    }

    /// <summary>
    /// Yields the quests alone, while the public and non-generic enumerators below yield GUID–quest
    /// pairs.
    /// </summary>
    IEnumerator<Quest> IEnumerable<Quest>.GetEnumerator()
    {
        Dictionary<ulong, Quest>.ValueCollection.Enumerator questEnumerator = this.quests.Values.GetEnumerator();
        while (questEnumerator.MoveNext())
        {
            Quest quest = questEnumerator.Current;
            yield return quest;
        }
        yield break;
    }

    public IEnumerator<KeyValuePair<ulong, Quest>> GetEnumerator()
    {
        return this.quests.GetEnumerator();
    }

    /// <summary>
    /// The non-generic enumerator also yields `KeyValuePair` items, not `Quest` objects.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.quests.GetEnumerator();
    }

    /// <summary>
    /// A null quest throws, while a quest without a definition is only logged and left
    /// unregistered. A GUID that is already present makes `Dictionary.Add` throw before the entity
    /// repository or listeners are touched.
    /// </summary>
    public void Register(Quest quest)
    {
        if (quest == null)
        {
            throw new ArgumentNullException("quest");
        }
        if (quest.QuestDefinition == null)
        {
            Diagnostics.LogError("Quest {0} has no definition", quest.GUID);
            return;
        }
        this.quests.Add(quest.GUID, quest);
        this.gameEntityRepositoryService.Target.Register(quest);
        this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Add, quest.GUID);
    }

    public bool TryGetValue(GameEntityGUID guid, out Quest gameEntity)
    {
        return this.quests.TryGetValue(guid, out gameEntity);
    }

    /// <summary>
    /// Linear scan that returns the first match in dictionary order, or null; with several
    /// same-named quests for one empire, which one comes back is not defined.
    /// </summary>
    public Quest GetQuest(StaticString questName, int empireIndex)
    {
        foreach (Quest quest in this.quests.Values)
        {
            if (quest.EmpireIndex == empireIndex && quest.Name == questName)
            {
                return quest;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches on definition name and on any participant with the given index, and returns the
    /// first such executable found.
    /// </summary>
    public QuestExecutable GetQuestExecutable(StaticString questName, int empireIndex)
    {
        foreach (QuestExecutable questExecutable in this.questExecutables.Values)
        {
            if (questExecutable.QuestDefinition.Name == questName)
            {
                for (int i = 0; i < questExecutable.Participants.Length; i++)
                {
                    if (questExecutable.Participants[i].Index == empireIndex)
                    {
                        return questExecutable;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null instead of throwing when the instance id is unknown.
    /// </summary>
    public QuestExecutable GetQuestExecutable(ulong instanceId)
    {
        if (this.questExecutables.ContainsKey(instanceId))
        {
            return this.questExecutables[instanceId];
        }
        return null;
    }

    /// <summary>
    /// Picks the executable whose quest for this empire started latest. Because the comparison is
    /// strict, ties keep the first one found. Example: matches started on turns 3 and 7 give the
    /// turn-7 executable. Starting at -2 lets a quest with `TurnWhenStarted` of -1 or more qualify.
    /// </summary>
    public QuestExecutable GetMostRecentQuestExecutable(StaticString questName, int empireIndex)
    {
        int latestTurnStarted = -2;
        QuestExecutable questExecutable = null;
        foreach (KeyValuePair<ulong, QuestExecutable> questExecutableEntry in this.questExecutables)
        {
            QuestExecutable value = questExecutableEntry.Value;
            if (value.QuestDefinition.Name == questName)
            {
                for (int i = 0; i < value.Quests.Length; i++)
                {
                    Quest quest = value.Quests[i];
                    if (quest.EmpireIndex == empireIndex && quest.TurnWhenStarted > latestTurnStarted)
                    {
                        latestTurnStarted = quest.TurnWhenStarted;
                        questExecutable = value;
                    }
                }
            }
        }
        return questExecutable;
    }

    /// <summary>
    /// Both object overloads reject null and then delegate to the GUID overload.
    /// </summary>
    public void Unregister(Quest quest)
    {
        if (quest == null)
        {
            throw new ArgumentNullException("quest");
        }
        this.Unregister(quest.GUID);
    }

    public void Unregister(IGameEntity gameEntity)
    {
        if (gameEntity == null)
        {
            throw new ArgumentNullException("gameEntity");
        }
        this.Unregister(gameEntity.GUID);
    }

    /// <summary>
    /// An unknown GUID is ignored: no event is raised and the entity repository is not called.
    /// Listeners are told before the entity repository unregisters, the reverse of the order in
    /// `Register`.
    /// </summary>
    public void Unregister(GameEntityGUID guid)
    {
        if (this.quests.Remove(guid))
        {
            this.OnQuestRepositoryChange(QuestRepositoryChangeAction.Remove, guid);
            this.gameEntityRepositoryService.Target.Unregister(guid);
        }
    }

    private void OnQuestRepositoryChange(QuestRepositoryChangeAction action, GameEntityGUID gameEntityGuid)
    {
        // Skips raising when no handler is attached.
        if (this.QuestRepositoryChange != null)
        {
            this.QuestRepositoryChange(this, new QuestRepositoryChangeEventArgs(action, gameEntityGuid));
        }
    }

    /// <summary>
    /// The value each call returns is assigned back to the field, so the same code restores the
    /// fields when reading and writes them out otherwise.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.nextPossibleGlobalQuestTurn = serializer.SerializeAttribute<int>("NextPossibleGlobalQuestTurn", this.nextPossibleGlobalQuestTurn);
        this.nextInstanceID = serializer.SerializeAttribute<ulong>("NextInstanceID", this.nextInstanceID);
        this.currentTurn = serializer.SerializeAttribute<int>("CurrentTurn", this.currentTurn);
    }

    /// <summary>
    /// Repository, marker and effect data are exchanged with every peer. The remaining elements
    /// hold host-only state, which a reading client steps over by name in the same order so the
    /// stream stays aligned.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.quests = serializer.SerializeElement<ulong, Quest>("Quests", this.quests);
        this.questMarkersByTarget = serializer.SerializeElement<ulong, List<QuestMarker>>("QuestMarkers", this.questMarkersByTarget);
        this.questEffects = serializer.SerializeElement<ulong, QuestEffect>("QuestEffects", this.questEffects);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Skipping applies only when reading on a client; a client that writes still goes through
        // the else branch and serializes everything.
        if (serializer.Mode == Serializer.SerializationMode.Read && !this.isHosting)
        {
            serializer.Skip("QuestsCheckedThisTurn");
            serializer.Skip("QuestExecutables");
            serializer.Skip("QuestOccurences");
            serializer.Skip("QuestCategoryOccurences");
            serializer.Skip("QuestSubCategoryOccurences");
            serializer.Skip("GlobalQuestVariables");
            serializer.Skip("DroppedUniqueItems");
            serializer.Skip("PendingQuestTriggers");
            serializer.Skip("QuestsPendingExecution");
            serializer.Skip("SubCategoryTriggeringProbabilities");
            serializer.Skip("RandomRequestId");
            serializer.Skip("LockedQuestTargets");
            // Data at version 0 does not contain these two elements, so they are neither read nor
            // skipped there.
            if (versionNumber >= 1u)
            {
                serializer.Skip("questDescriptorsByTarget");
                serializer.Skip("technoDescriptors");
            }
        }
        else
        {
            this.questsCheckedThisTurn = serializer.SerializeElement<StaticString>("QuestsCheckedThisTurn", this.questsCheckedThisTurn);
            this.questExecutables = serializer.SerializeElement<ulong, QuestExecutable>("QuestExecutables", this.questExecutables);
            this.questOccurrences = serializer.SerializeElement<StaticString, QuestOccurrence>("QuestOccurences", this.questOccurrences);
            this.questCategoryOccurrences = serializer.SerializeElement<StaticString, QuestOccurrence>("QuestCategoryOccurences", this.questCategoryOccurrences);
            this.questSubCategoryOccurrences = serializer.SerializeElement<StaticString, QuestOccurrence>("QuestSubCategoryOccurences", this.questSubCategoryOccurrences);
            // Global quest variables live in the shared `State` rather than on this instance.
            State.GlobalQuestVariables = serializer.SerializeElement<int, QuestVariableRepository>("GlobalQuestVariables", State.GlobalQuestVariables);
            this.droppedUniqueItems = serializer.SerializeElement<IDroppable>("DroppedUniqueItems", this.droppedUniqueItems, SerializationOption.SerializeTypeName | SerializationOption.REF);
            this.pendingQuestTriggers = serializer.SerializeElement<QuestQuestTrigger>("PendingQuestTriggers", this.pendingQuestTriggers);
            this.questsPendingExecution = serializer.SerializeElement<ulong>("QuestsPendingExecution", this.questsPendingExecution);
            this.subCategoryTriggeringProbabilities = serializer.SerializeElement<StaticString, float[]>("SubCategoryTriggeringProbabilities", this.subCategoryTriggeringProbabilities);
            this.randomRequestId = serializer.SerializeElement<int>("RandomRequestId", this.randomRequestId);
            this.lockedQuestTargets = serializer.SerializeElement<IQuestTarget>("LockedQuestTargets", this.lockedQuestTargets, SerializationOption.SerializeTypeName | SerializationOption.REF);
            if (versionNumber >= 1u)
            {
                this.questDescriptorsByTarget = serializer.SerializeElement<ulong, List<StaticString>>("questDescriptorsByTarget", this.questDescriptorsByTarget);
                this.technoDescriptors = serializer.SerializeElement<ulong, List<StaticString>>("technoDescriptors", this.technoDescriptors);
            }
        }
    }

    /// <summary>
    /// Lazy iterator over major empires that are not eliminated, followed by all minor empires;
    /// minors are not checked for elimination. Each candidate is wrapped as a `QuestTargetEntity`
    /// by GUID and yielded only when that target is not locked.
    /// </summary>
    private IEnumerable<Empire> QueryEmpires(StaticString keyword)
    {
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
        {
            if (!majorEmpire.HasBeenEliminated)
            {
                var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
                if (this.questManagementService.Target.IsQuestTargetFree(target))
                {
                    yield return majorEmpire;
                }
            }
        }
        foreach (MinorEmpire minorEmpire in this.Game.EnumerableMinorEmpires)
        {
            QuestTargetEntity target = new QuestTargetEntity { GUID = minorEmpire.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return minorEmpire;
            }
        }
        yield break;
    }

    /// <summary>
    /// The major-empire half of `QueryEmpires`, with the same elimination and lock filtering.
    /// </summary>
    private IEnumerable<MajorEmpire> QueryMajorEmpires(StaticString keyword)
    {
        foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
        {
            if (!majorEmpire.HasBeenEliminated)
            {
                var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
                if (this.questManagementService.Target.IsQuestTargetFree(target))
                {
                    yield return majorEmpire;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Every minor empire whose target is not locked.
    /// </summary>
    private IEnumerable<MinorEmpire> QueryMinorEmpires(StaticString keyword)
    {
        foreach (MinorEmpire minorEmpire in this.Game.EnumerableMinorEmpires)
        {
            var target = new QuestTargetEntity { GUID = minorEmpire.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return minorEmpire;
            }
        }
        yield break;
    }

    /// <summary>
    /// Yields the empire stored under `EmpireTargetName`, or nothing when that target is missing or
    /// locked.
    /// </summary>
    private IEnumerable<MajorEmpire> QueryCurrentEmpire(StaticString keyword)
    {
        MajorEmpire majorEmpire;
        if (this.TryGetTarget<MajorEmpire>(QuestManager.EmpireTargetName, out majorEmpire))
        {
            var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return majorEmpire;
            }
        }
        yield break;
    }

    /// <summary>
    /// Reads the participant targets from the shared `State`, so it yields nothing when
    /// `State.Targets` is null or has no participants entry.
    /// </summary>
    private IEnumerable<MajorEmpire> QueryParticipants(StaticString keyword)
    {
        IEnumerable<SimulationObjectWrapper> wrappers;
        if (State.Targets != null && State.Targets.TryGetValue(QuestManager.ParticipantsTargetName, out wrappers))
        {
            foreach (SimulationObjectWrapper wrapper in wrappers)
            {
                MajorEmpire majorEmpire = wrapper as MajorEmpire;
                Game.AssertNotNull(majorEmpire);
                var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
                if (this.questManagementService.Target.IsQuestTargetFree(target))
                {
                    yield return majorEmpire;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Same pattern as `QueryParticipants`, for the initiator target entry.
    /// </summary>
    private IEnumerable<MajorEmpire> QueryInitiator(StaticString keyword)
    {
        IEnumerable<SimulationObjectWrapper> wrappers;
        if (State.Targets != null && State.Targets.TryGetValue(QuestManager.InitiatorTargetName, out wrappers))
        {
            foreach (SimulationObjectWrapper wrapper in wrappers)
            {
                MajorEmpire majorEmpire = wrapper as MajorEmpire;
                Game.AssertNotNull(majorEmpire);
                var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
                if (this.questManagementService.Target.IsQuestTargetFree(target))
                {
                    yield return majorEmpire;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Like the participant query, but accepts any `IGameEntity`, not only major empires.
    /// </summary>
    private IEnumerable<IGameEntity> QueryContext(StaticString keyword)
    {
        IEnumerable<SimulationObjectWrapper> wrappers;
        if (State.Targets != null && State.Targets.TryGetValue(QuestManager.ContextTargetName, out wrappers))
        {
            foreach (SimulationObjectWrapper wrapper in wrappers)
            {
                IGameEntity entity = wrapper as IGameEntity;
                Game.AssertNotNull(entity);
                var target = new QuestTargetEntity { GUID = entity.GUID };
                if (this.questManagementService.Target.IsQuestTargetFree(target))
                {
                    yield return entity;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Same pattern as `QueryParticipants`, for the team target entry.
    /// </summary>
    private IEnumerable<MajorEmpire> QueryTeam(StaticString keyword)
    {
        IEnumerable<SimulationObjectWrapper> wrappers;
        if (State.Targets != null && State.Targets.TryGetValue(QuestManager.TeamTargetName, out wrappers))
        {
            foreach (SimulationObjectWrapper wrapper in wrappers)
            {
                MajorEmpire majorEmpire = wrapper as MajorEmpire;
                Game.AssertNotNull(majorEmpire);
                var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
                if (this.questManagementService.Target.IsQuestTargetFree(target))
                {
                    yield return majorEmpire;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Always yields exactly one value, the cached speed multiplier, with no lock check.
    /// </summary>
    private IEnumerable<float> QueryGameSpeedMultiplier(StaticString keyword)
    {
        yield return this.cachedGameSpeedMultiplier;
        yield break;
    }

    /// <summary>
    /// Yields the lesser empire stored under `LesserEmpireTargetName`, or nothing when it is
    /// missing or locked.
    /// </summary>
    private IEnumerable<LesserEmpire> QueryLesserEmpire(StaticString keyword)
    {
        LesserEmpire lesserEmpire;
        if (this.TryGetTarget<LesserEmpire>(QuestManager.LesserEmpireTargetName, out lesserEmpire))
        {
            var target = new QuestTargetEntity { GUID = lesserEmpire.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return lesserEmpire;
            }
        }
        yield break;
    }

    /// <summary>
    /// Every pirate empire whose target is not locked.
    /// </summary>
    private IEnumerable<PirateEmpire> QueryPirateEmpire(StaticString keyword)
    {
        foreach (PirateEmpire pirateEmpire in this.Game.EnumerablePirateEmpires)
        {
            var target = new QuestTargetEntity { GUID = pirateEmpire.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return pirateEmpire;
            }
        }
        yield break;
    }

    /// <summary>
    /// Builds on `QueryEmpires`, so eliminated majors and locked targets are already gone. It then
    /// drops the current empire by index and any non-major empire through the `as` cast. The lock
    /// check runs a second time as each item is yielded.
    /// </summary>
    private IEnumerable<MajorEmpire> QueryOtherMajorEmpires(StaticString keyword)
    {
        MajorEmpire currentEmpire;
        if (this.TryGetTarget<MajorEmpire>(QuestManager.EmpireTargetName, out currentEmpire))
        {
            IEnumerable<Empire> empires = this.QueryEmpires(keyword);
            foreach (Empire empire in empires)
            {
                if (empire.Index != currentEmpire.Index)
                {
                    MajorEmpire majorEmpire = empire as MajorEmpire;
                    if (majorEmpire != null)
                    {
                        var target = new QuestTargetEntity { GUID = majorEmpire.GUID };
                        if (this.questManagementService.Target.IsQuestTargetFree(target))
                        {
                            yield return majorEmpire;
                        }
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Each galaxy constellation whose target is not locked.
    /// </summary>
    private IEnumerable<Constellation> QueryConstellations(StaticString keyword)
    {
        foreach (Constellation constellation in this.Game.Galaxy.Constellations)
        {
            var target = new QuestTargetEntity { GUID = constellation.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return constellation;
            }
        }
        yield break;
    }

    /// <summary>
    /// Always yields the single galaxy, with no lock check.
    /// </summary>
    private IEnumerable<Galaxy> QueryGalaxy(StaticString keyword)
    {
        yield return this.Game.Galaxy;
        yield break;
    }

    /// <summary>
    /// Yields exactly one element, whatever `State.GameEvent` holds at the moment of enumeration.
    /// </summary>
    private IEnumerable<GameEvent> QueryGameEvent(StaticString keyword)
    {
        GameEvent currentGameEvent = State.GameEvent;
        yield return currentGameEvent;
        yield break;
    }

    /// <summary>
    /// Takes the first quest variable whose name equals the keyword. If its value is a collection,
    /// the elements are yielded one by one. A string is yielded whole even though it is enumerable.
    /// Example: a list of 3 planets yields 3 items, while "abc" yields "abc" once. An absent
    /// variable yields nothing, and there is no lock check.
    /// </summary>
    private IEnumerable<object> QueryQuestVariable(StaticString keyword)
    {
        if (State.QuestVariables != null)
        {
            QuestVariable questVariable = (from match in State.QuestVariables
                                           where (StaticString)match.Name == keyword
                                           select match).FirstOrDefault<QuestVariable>();
            if (questVariable != null)
            {
                IEnumerable enumerable = questVariable.Object as IEnumerable;
                if (enumerable != null && !(questVariable.Object is string))
                {
                    IEnumerator variableEnumerator = enumerable.GetEnumerator();
                    while (variableEnumerator.MoveNext())
                    {
                        object variableElement = variableEnumerator.Current;
                        yield return variableElement;
                    }
                }
                else
                {
                    yield return questVariable.Object;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Walks the Senate's active laws by index, re-reading `Count` on each step, and yields each
    /// law whose target is not locked.
    /// </summary>
    private IEnumerable<ActiveLaw> QueryActiveLawsFromEmpire(MajorEmpire empire)
    {
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        int indexActiveLaw = 0;
        while (indexActiveLaw < departmentOfDomesticAffairs.Senate.ActiveLaws.Count)
        {
            ActiveLaw activeLaw = departmentOfDomesticAffairs.Senate.ActiveLaws[indexActiveLaw];
            var target = new QuestTargetEntity { GUID = activeLaw.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return activeLaw;
            }
            indexActiveLaw++;
        }
        yield break;
    }

    /// <summary>
    /// Always yields exactly one value: the category string from the node's definition.
    /// </summary>
    private IEnumerable<string> QueryCategoryFromSpecialNode(SpecialNode specialNode)
    {
        string category = specialNode.SpecialNodeDefinition.Category;
        yield return category;
        yield break;
    }

    /// <summary>
    /// Yields the colonized planets of the system whose targets are not locked, in list order.
    /// </summary>
    private IEnumerable<ColonizedPlanet> QueryColonizedPlanetsFromColonizedStarSystem(ColonizedStarSystem colonizedStarSystem)
    {
        Game.AssertNotNull(colonizedStarSystem);
        ReadOnlyCollection<ColonizedPlanet> planets = colonizedStarSystem.PlanetsColonized;
        int indexColonizedPlanet = 0;
        while (indexColonizedPlanet < planets.Count)
        {
            ColonizedPlanet colonizedPlanet = planets[indexColonizedPlanet];
            var target = new QuestTargetEntity { GUID = colonizedPlanet.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return colonizedPlanet;
            }
            indexColonizedPlanet++;
        }
        yield break;
    }

    /// <summary>
    /// Reads the empire's colonized star systems from its interior department and yields those
    /// whose targets are not locked.
    /// </summary>
    private IEnumerable<ColonizedStarSystem> QueryColonizedStarSystemsFromEmpire(MajorEmpire majorEmpire)
    {
        Game.AssertNotNull(majorEmpire);
        DepartmentOfTheInterior departmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
        ReadOnlyCollection<ColonizedStarSystem> colonizedStarSystems = departmentOfTheInterior.ColonizedStarSystems;
        int indexColonizedStarSystem = 0;
        while (indexColonizedStarSystem < colonizedStarSystems.Count)
        {
            ColonizedStarSystem starSystem = colonizedStarSystems[indexColonizedStarSystem];
            var target = new QuestTargetEntity { GUID = starSystem.GUID };
            if (this.questManagementService.Target.IsQuestTargetFree(target))
            {
                yield return starSystem;
            }
            indexColonizedStarSystem++;
        }
        yield break;
    }
}
