/*
 * Tracks quest state for one empire: it owns the empire's QuestJournal, cancels tutorial quests
 * that the empire's tutorial level no longer allows, and cancels in-progress quests once the
 * empire is eliminated and no participant survives. It also handles two orders against a choice
 * step: PrepareQuestChoice records the picked objective set index, and ValidateQuestChoice marks
 * the step validated and raises EventQuestChoiceMade. Each preprocessor returns false on its first
 * failed check; each processor repeats the checks, logs the order and then writes to the quest
 * entity. OnInitialize fetches services, subscribes to raised events and registers a turn-begin
 * pass, OnLoad attaches a quest simulation object to the empire, and OnRelease undoes these steps.
 * The first quest event seen while the journal has visible quests sets a persisted flag and posts
 * a narration event once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Each attribute pairs an order type with a name that matches the prefix of one
/// Preprocessor/Processor method pair below. The serialization version of 1 matches the threshold
/// SerializeElements checks before reading the quest-unlocks wrapper.
/// </summary>
[OrderProcessor(typeof(OrderPrepareQuestChoice), "PrepareQuestChoice")]
[OrderProcessor(typeof(OrderValidateQuestChoice), "ValidateQuestChoice")]
[SerializationVersion(1u)]
public class DepartmentOfInternalAffairs : Agency
{
    /// <summary>
    /// These weak service references are fetched and asserted alive in OnInitialize and set to null
    /// in OnRelease.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

    private Cyrotor.WeakReference<IEndTurnService> endTurnService;

    private Cyrotor.WeakReference<IEventService> eventService;

    /// <summary>
    /// Set once, by EventService_EventRaised, and saved as an attribute so that the narration event
    /// is not raised again after a reload.
    /// </summary>
    private bool questGameplayUnlocked;

    /// <summary>
    /// Simulation child carrying the ClassQuests descriptor; it is created or restored in OnLoad,
    /// added to the empire there, and disposed in OnRelease.
    /// </summary>
    private SimulationObjectWrapper questUnlocksSimulationObjectWrapper;

    public DepartmentOfInternalAffairs(Empire empire) : base(empire)
    {
    }

    /// <summary>
    /// Created empty in OnInitialize, replaced by the saved journal in SerializeElements, refreshed
    /// in OnLoadGame and set to null in OnRelease; the quest methods dereference it without a null
    /// check.
    /// </summary>
    public QuestJournal QuestJournal { get; private set; }

    /// <summary>
    /// Used both as the tag looked for on the wrapper's simulation object and as the key for
    /// fetching the descriptor from the database.
    /// </summary>
    public static readonly StaticString ReadOnlyClassQuests = "ClassQuests";

    public SimulationObjectWrapper QuestUnlocksSimulationObjectWrapper
    {
        get
        {
            return questUnlocksSimulationObjectWrapper;
        }
    }

    #region QuestManagement
    /// <summary>
    /// Cancels each in-progress tutorial whose MinimumTutorialLevel is above the empire's
    /// TutorialLevel. For example, at level 1 a tutorial with minimum 2 is cancelled (1 &lt; 2) and
    /// one with minimum 1 is kept. Runs from OnLoadGame and from the turn-begin pass.
    /// </summary>
    public void CancelInvalidTutorials()
    {
        IQuestManagementService questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
        Diagnostics.Assert(questManagementService != null);
        int currentLevel = (int)base.Empire.GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
        ReadOnlyCollection<Quest> inProgressQuests = this.QuestJournal[QuestState.InProgress];
        // The journal may have no list for this state, in which case there is nothing to cancel.
        if (inProgressQuests == null)
        {
            return;
        }
        // Iterating from the end means that if a cancellation shrinks the list this collection
        // views, the indices still to visit are not shifted.
        for (int i = inProgressQuests.Count - 1; i >= 0; i--)
        {
            Quest quest = inProgressQuests[i];
            // Non-tutorial quests yield null from the cast and are skipped.
            TutorialDefinition tutorialDefinition = quest.QuestDefinition as TutorialDefinition;
            if (tutorialDefinition == null)
            {
                continue;
            }
            if (currentLevel < (int)tutorialDefinition.MinimumTutorialLevel)
            {
                questManagementService.TryCancelQuest(this.empire, tutorialDefinition.Name);
            }
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The returned value is assigned back, so the same call serves both saving and loading.
        this.questGameplayUnlocked = serializer.SerializeAttribute<bool>("questGameplayUnlocked", this.questGameplayUnlocked);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.QuestJournal = serializer.SerializeElement<QuestJournal>("QuestJournal", this.QuestJournal);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Saves below version 1 hold no wrapper element, so the field stays null and OnLoad
        // creates a new wrapper.
        if (versionNumber >= 1u)
        {
            this.questUnlocksSimulationObjectWrapper = serializer.SerializeElement<SimulationObjectWrapper>("QuestUnlocksSimulationObjectWrapper", this.questUnlocksSimulationObjectWrapper);
        }
    }

    /// <summary>
    /// Acts only when the eliminated empire is this one and the elimination is authorized. An
    /// in-progress quest is cancelled only when its executable exists and every participant has
    /// HasBeenEliminated; a quest with no participants counts as all eliminated, because the inner
    /// loop never clears the flag.
    /// </summary>
    public void OnEmpireEliminated(Empire empire, bool authorized)
    {
        if (empire.Index == base.Empire.Index && authorized)
        {
            var questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
            var questRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
            Diagnostics.Assert(questManagementService != null);
            Diagnostics.Assert(questRepositoryService != null);

            ReadOnlyCollection<Quest> inProgressQuests = this.QuestJournal[QuestState.InProgress];
            if (inProgressQuests != null)
            {
                for (int i = 0; i < inProgressQuests.Count; i++)
                {
                    // Quests with no executable in the repository are left untouched.
                    QuestExecutable questExecutable = questRepositoryService.GetQuestExecutable(inProgressQuests[i].QuestInstanceID);
                    if (questExecutable != null)
                    {
                        // Starts true, and the first participant still alive clears it and ends
                        // the scan.
                        bool allParticipantsAreDead = true;
                        for (int p = 0; p < questExecutable.Participants.Length; p++)
                        {
                            if (!questExecutable.Participants[p].HasBeenEliminated)
                            {
                                allParticipantsAreDead = false;
                                break;
                            }
                        }
                        if (allParticipantsAreDead)
                        {
                            questManagementService.TryCancelQuest(this.empire, inProgressQuests[i].QuestDefinition.Name);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks run in this order: the guid is valid, the quest is in the quest repository, the named
    /// step exists, its definition is a choice, the availability array has arrived, the index is in
    /// range, that choice is available, and a same-named executable step with choice data exists.
    /// The first failure logs a warning and returns false. On success this is not only a check: it
    /// writes the index into the executable's per-empire choice slots.
    /// </summary>
    private bool PrepareQuestChoicePreprocessor(OrderPrepareQuestChoice order)
    {
        if (!order.QuestGUID.IsValid)
        {
            Diagnostics.LogWarning("The quest entity guid should be valid.");
            return false;
        }
        IQuestRepositoryService questRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
        Diagnostics.Assert(questRepositoryService != null);
        Quest quest;
        if (!questRepositoryService.TryGetValue(order.QuestGUID, out quest))
        {
            Diagnostics.LogWarning("The quest entity is not in the quest repository.");
            return false;
        }
        QuestStep stepByName = quest.GetStepByName(order.StepName);
        if (stepByName == null)
        {
            Diagnostics.LogWarning("The quest step name is incorrect : {0}", new object[]
            {
                order.StepName
            });
            return false;
        }
        // Looks up the definition through the step's own name, which matches order.StepName
        // because GetStepByName found the step.
        QuestStepDefinition stepDefinitionByName = quest.QuestDefinition.GetStepDefinitionByName(stepByName.Name);
        if (stepDefinitionByName.Choice == null)
        {
            Diagnostics.LogWarning("The quest step given is not a choice step : {0}", new object[]
            {
                order.StepName
            });
            return false;
        }
        if (stepByName.ChoicesAvailability == null)
        {
            Diagnostics.LogWarning("The quest step {0} has not yet received the choices availability info from the server : {0}", new object[]
            {
                order.StepName
            });
            return false;
        }
        // With three choice items the valid indexes are 0 to 2, so an index of 3 or -1 stops here.
        // This range check runs before ChoicesAvailability is indexed on the next check.
        if (order.ObjectiveSetIndex < 0 || order.ObjectiveSetIndex >= stepDefinitionByName.Choice.ChoiceItems.Length)
        {
            Diagnostics.LogWarning("The choice index given is not valid : {0}", new object[]
            {
                order.ObjectiveSetIndex
            });
            return false;
        }
        if (!stepByName.ChoicesAvailability[order.ObjectiveSetIndex])
        {
            Diagnostics.LogWarning("The choice index given is not available : {0}", new object[]
            {
                order.ObjectiveSetIndex
            });
            return false;
        }
        QuestExecutable questExecutable = questRepositoryService.GetQuestExecutable(quest.QuestInstanceID);
        if (questExecutable == null)
        {
            Diagnostics.LogWarning("The guid is not a QuestExecutable entity guid!");
            return false;
        }
        //get the associated quest step executable by name.
        QuestStepExecutable correspondingExecutableStep = null;
        // Linear search by name; the first executable step whose name matches is used.
        for (int i = 0; i < questExecutable.Steps.Length; i++)
        {
            QuestStepExecutable stepExec = questExecutable.Steps[i];
            if (stepExec.Name == order.StepName)
            {
                correspondingExecutableStep = stepExec;
                break;
            }
        }
        if (correspondingExecutableStep == null)
        {
            Diagnostics.LogWarning("Could not find step named {0} in quest step executable!", new object[]
            {
                order.StepName
            });
            return false;
        }
        if (correspondingExecutableStep.ChoiceData == null)
        {
            Diagnostics.LogWarning("The step {0} has no choice data!", new object[]
            {
                order.StepName
            });
            return false;
        }

        // Slots are indexed by the quest's EmpireIndex, so each empire's pick is kept apart from
        // the others.
        correspondingExecutableStep.ChoiceData.ChosenObjectiveSetIndexes[quest.EmpireIndex] = order.ObjectiveSetIndex;

        return true;
    }

    /// <summary>
    /// Repeats the first six preprocessor checks, but logs errors instead of warnings and skips the
    /// executable checks. It then resolves the quest through the game entity repository instead of
    /// the quest repository and stores the index on the quest step. The coroutine finishes in a
    /// single step.
    /// </summary>
    private IEnumerator PrepareQuestChoiceProcessor(OrderPrepareQuestChoice order)
    {
        if (!order.QuestGUID.IsValid)
        {
            Diagnostics.LogError("The quest entity guid should be valid.");
            yield break;
        }
        IQuestRepositoryService questRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
        Diagnostics.Assert(questRepositoryService != null);
        Quest quest;
        if (!questRepositoryService.TryGetValue(order.QuestGUID, out quest))
        {
            Diagnostics.LogError("The quest entity is not in the quest repository.");
            yield break;
        }
        QuestStep stepByName = quest.GetStepByName(order.StepName);
        if (stepByName == null)
        {
            Diagnostics.LogError("The quest step name is incorrect : {0}", new object[]
            {
                order.StepName
            });
            yield break;
        }
        QuestStepDefinition stepDefinitionByName = quest.QuestDefinition.GetStepDefinitionByName(stepByName.Name);
        if (stepDefinitionByName.Choice == null)
        {
            Diagnostics.LogError("The quest step given is not a choice step : {0}", new object[]
            {
                order.StepName
            });
            yield break;
        }
        if (stepByName.ChoicesAvailability == null)
        {
            Diagnostics.LogError("The quest step {0} has not yet received the choices availability info from the server : {0}", new object[]
            {
                order.StepName
            });
            yield break;
        }
        if (order.ObjectiveSetIndex < 0 || order.ObjectiveSetIndex >= stepDefinitionByName.Choice.ChoiceItems.Length)
        {
            Diagnostics.LogError("The choice index given is not valid : {0}", new object[]
            {
                order.ObjectiveSetIndex
            });
            yield break;
        }
        if (!stepByName.ChoicesAvailability[order.ObjectiveSetIndex])
        {
            Diagnostics.LogError("The choice index given is not available : {0}", new object[]
            {
                order.ObjectiveSetIndex
            });
            yield break;
        }
        // The order is logged only after every check has passed.
        order.Log();
        if (order.QuestGUID.IsValid)
        {
            IGameEntityRepositoryService entityRepository = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Diagnostics.Assert(entityRepository != null);
            IGameEntity gameEntity;
            // If the entity is missing or is not a Quest, nothing is written and nothing is
            // logged.
            if (entityRepository.TryGetValue(order.QuestGUID, out gameEntity))
            {
                Quest repositoryQuest = gameEntity as Quest;
                if (repositoryQuest != null)
                {
                    QuestStep questStep = repositoryQuest.GetStepByName(order.StepName);
                    Diagnostics.Assert(questStep != null);
                    questStep.ChosenObjectiveSetIndex = order.ObjectiveSetIndex;
                }
            }
        }
        else
        {
            Diagnostics.LogError("The quest entity guid should be valid.");
        }
        yield break;
    }

    /// <summary>
    /// Lighter than the prepare check: it resolves the quest through the game entity repository and
    /// requires only a choice step whose availability has arrived. It does not check that an index
    /// was chosen or that the index is valid.
    /// </summary>
    private bool ValidateQuestChoicePreprocessor(OrderValidateQuestChoice order)
    {
        if (!order.QuestGUID.IsValid)
        {
            Diagnostics.LogWarning("The quest entity guid should be valid.");
            return false;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(gameEntityRepositoryService != null);
        IGameEntity gameEntity;
        if (!gameEntityRepositoryService.TryGetValue(order.QuestGUID, out gameEntity))
        {
            Diagnostics.LogWarning("The quest entity is not in the game entity repository.");
            return false;
        }
        Quest quest = gameEntity as Quest;
        if (quest == null)
        {
            Diagnostics.LogWarning("The guid is not a quest entity guid!");
            return false;
        }
        QuestStep stepByName = quest.GetStepByName(order.StepName);
        if (stepByName == null)
        {
            Diagnostics.LogWarning("The quest step name is incorrect : {0}", new object[]
            {
                order.StepName
            });
            return false;
        }
        QuestStepDefinition stepDefinitionByName = quest.QuestDefinition.GetStepDefinitionByName(stepByName.Name);
        if (stepDefinitionByName.Choice == null)
        {
            Diagnostics.LogWarning("The quest step given is not a choice step : {0}", new object[]
            {
                order.StepName
            });
            return false;
        }
        if (stepByName.ChoicesAvailability == null)
        {
            Diagnostics.LogWarning("The quest step {0} has not yet received the choices availability info from the server : {0}", new object[]
            {
                order.StepName
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// After the same checks as its preprocessor, it marks the step ChoiceValidated and raises
    /// EventQuestChoiceMade carrying the step's ChosenObjectiveSetIndex. That index is the one
    /// stored earlier by the PrepareQuestChoice processor, so a prepare order has to be processed
    /// before this order for the event to carry the player's pick.
    /// </summary>
    private IEnumerator ValidateQuestChoiceProcessor(OrderValidateQuestChoice order)
    {
        if (!order.QuestGUID.IsValid)
        {
            Diagnostics.LogError("The quest entity guid should be valid.");
            yield break;
        }
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(gameEntityRepositoryService != null);
        IGameEntity gameEntity;
        if (!gameEntityRepositoryService.TryGetValue(order.QuestGUID, out gameEntity))
        {
            Diagnostics.LogError("The quest entity is not in the game entity repository.");
            yield break;
        }
        Quest quest = gameEntity as Quest;
        if (quest == null)
        {
            Diagnostics.LogError("The guid is not a quest entity guid!");
            yield break;
        }
        var stepByName = quest.GetStepByName(order.StepName);
        if (stepByName == null)
        {
            Diagnostics.LogError("The quest step name is incorrect : {0}", new object[]
            {
                order.StepName
            });
            yield break;
        }
        var stepDefinition = quest.QuestDefinition.GetStepDefinitionByName(stepByName.Name);
        if (stepDefinition.Choice == null)
        {
            Diagnostics.LogError("The quest step given is not a choice step : {0}", new object[]
            {
                order.StepName
            });
            yield break;
        }
        if (stepByName.ChoicesAvailability == null)
        {
            Diagnostics.LogError("The quest step {0} has not yet received the choices availability info from the server : {0}", new object[]
            {
                order.StepName
            });
            yield break;
        }
        // The order is logged only after every check has passed.
        order.Log();
        if (order.QuestGUID.IsValid)
        {
            IGameEntityRepositoryService entityRepository = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Diagnostics.Assert(entityRepository != null);
            IGameEntity repositoryEntity;
            if (entityRepository.TryGetValue(order.QuestGUID, out repositoryEntity))
            {
                Quest repositoryQuest = repositoryEntity as Quest;
                if (repositoryQuest != null)
                {
                    QuestStep questStep = repositoryQuest.GetStepByName(order.StepName);
                    questStep.StepState = QuestStepState.ChoiceValidated;
                    Diagnostics.Assert(questStep != null);
                    // The event service is fetched here rather than through the weak reference
                    // field; if it is missing, the step is still marked validated but no event is
                    // raised.
                    IEventService eventNotificationService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                    if (eventNotificationService != null)
                    {
                        eventNotificationService.Notify(new EventQuestChoiceMade(base.Empire, repositoryQuest, questStep.Name, questStep.ChosenObjectiveSetIndex));
                    }
                }
            }
        }
        else
        {
            Diagnostics.LogError("The quest entity guid should be valid.");
        }
        yield break;
    }

    #endregion
    #region Agency
    /// <summary>
    /// The base initialization runs first. The journal then starts empty until loading replaces or
    /// refreshes it. The EventRaised subscription made here is removed in OnRelease.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        this.QuestJournal = new QuestJournal();
        this.playerControllerRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Diagnostics.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
        this.endTurnService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IEndTurnService>();
        Diagnostics.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
        this.eventService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IEventService>();
        Diagnostics.Assert(this.eventService != null && this.eventService.IsAlive);
        this.eventService.Target.EventRaised += EventService_EventRaised;
        // Registers CancelInvalidTutorials on the empire's GameClientState_Turn_Begin pass, so
        // stale tutorials are checked at the start of each client turn.
        base.Empire.RegisterPass("GameClientState_Turn_Begin", "CancelInvalidTutorials", GameClientState_Turn_Begin_CancelInvalidTutorials, new string[0]);
    }

    /// <summary>
    /// Ensures the quest wrapper exists, with the name "Quests", and carries the ClassQuests
    /// descriptor. It then adds the wrapper as a child of the empire and refreshes the empire so
    /// its simulation picks up the new values.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        if (this.questUnlocksSimulationObjectWrapper == null)
        {
            this.questUnlocksSimulationObjectWrapper = new SimulationObjectWrapper("Quests");
        }
        // A wrapper restored from a save may already have the tag, and this check stops the
        // descriptor from being added twice.
        if (!this.questUnlocksSimulationObjectWrapper.SimulationObject.Tags.Contains(DepartmentOfInternalAffairs.ReadOnlyClassQuests))
        {
            IDatabase<SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
            Diagnostics.Assert(database != null);
            SimulationDescriptor descriptor;
            if (database.TryGetValue(DepartmentOfInternalAffairs.ReadOnlyClassQuests, out descriptor))
            {
                this.questUnlocksSimulationObjectWrapper.AddDescriptor(descriptor, false);
            }
            else
            {
                // The wrapper is still attached to the empire even when the descriptor cannot be
                // found.
                Diagnostics.LogError("Cannot retrieve the '{0}' descriptor from database.", new object[]
                {
                    DepartmentOfInternalAffairs.ReadOnlyClassQuests
                });
            }
        }
        base.Empire.AddChild(this.questUnlocksSimulationObjectWrapper);
        base.Empire.Refresh(false);
    }

    /// <summary>
    /// After the base load, tutorials that no longer fit the empire's level are cancelled. The
    /// journal is then rebuilt from the repository's quests for this empire's index.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        this.CancelInvalidTutorials();
        IQuestRepositoryService questrepositoryService = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
        Diagnostics.Assert(questrepositoryService != null);
        if (questrepositoryService != null)
        {
            // The null check keeps loading going if the quest repository service is absent, even
            // though the assert above reports it.
            this.QuestJournal.Refresh(questrepositoryService.AsEnumerable(base.Empire.Index));
        }
    }

    /// <summary>
    /// Unsubscribes only while the event service is still alive, disposes the wrapper and clears
    /// every reference. After this the quest methods must not run, because they dereference
    /// QuestJournal without a null check.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();
        if (this.eventService != null && this.eventService.IsAlive)
        {
            this.eventService.Target.EventRaised -= EventService_EventRaised;
        }
        if (this.questUnlocksSimulationObjectWrapper != null)
        {
            this.questUnlocksSimulationObjectWrapper.Dispose();
            this.questUnlocksSimulationObjectWrapper = null;
        }
        this.endTurnService = null;
        this.eventService = null;
        this.playerControllerRepository = null;
        this.QuestJournal = null;
    }
    #endregion
    #region Pass

    /// <summary>
    /// Callback for the turn-begin pass; the context and name arguments are ignored, and the
    /// coroutine completes immediately.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_CancelInvalidTutorials(string context, string name)
    {
        this.CancelInvalidTutorials();
        yield break;
    }

    /// <summary>
    /// While the flag is unset, the first EventOnQuest that arrives while the journal has visible
    /// quests and the event service is alive sets the flag and posts EventGameplayUnlockedNarration
    /// for this empire. Other event types are ignored. The flag is set before Notify, so if Notify
    /// raises further events synchronously, this handler already sees it set and does not narrate
    /// again.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        if (!this.questGameplayUnlocked)
        {
            EventOnQuest eventOnQuest = e.RaisedEvent as EventOnQuest;
            if (eventOnQuest != null && this.QuestJournal.HasVisibleQuests() && this.eventService.IsAlive)
            {
                this.questGameplayUnlocked = true;
                this.eventService.Target.Notify(new EventGameplayUnlockedNarration(base.Empire));
            }
        }
    }
    #endregion
}
