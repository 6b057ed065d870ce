/*
 * Runs one live instance of a quest for a group of empires, moving it through its steps and
 * turning game events into queued quest instructions, orders and rewards. The full constructor
 * builds teams and step executables from the definition. ChangeStep then starts a step either in
 * choice mode or in objective mode. Each Execute call feeds one event through ExecuteStep, which
 * may finish the step, hand out rewards through OnStepFinished and follow a step trigger to the
 * next step. Serialization stores GUIDs and names, and Load must run afterwards to resolve them
 * back into entities and re-subscribe to repository changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestExecutable : ISerializable, IQuestExecutionContext, IQuestInitializationContext, IQuestContext
{
    /// <summary>
    /// Fetched once in the parameterless constructor and used for prerequisite checks, variable
    /// evaluation, reward evaluation and target locking. If it is missing, only an error is logged,
    /// so later calls through it would fail.
    /// </summary>
    private IQuestManagementService questManagementService;

    /// <summary>
    /// Re-entrancy guard for Execute. While it is set, a nested Execute call only queues its event,
    /// and the outer loop picks that event up.
    /// </summary>
    private bool isLocked;

    /// <summary>
    /// Events waiting to be run by Execute. Every call adds its argument to this queue, including a
    /// null event.
    /// </summary>
    private Queue<GameEvent> eventsReceived;

    private ReadOnlyCollection<QuestTeam> teamsReadOnly;

    private List<Cyrotor.Unity.Game.Orders.Order> orders = new List<Cyrotor.Unity.Game.Orders.Order>();

    /// <summary>
    /// Set by a step trigger inside ProcessOutcomeTriggers while a step finishes. Execute reads it
    /// to choose the next step and then resets it to empty. An empty value after a finished step
    /// ends the quest.
    /// </summary>
    private StaticString nextStepName;

    private List<QuestTeam> teams;

    /// <summary>
    /// Kept in the same order as Participants so that Load can rebuild that array by index. States
    /// and Quests are indexed the same way.
    /// </summary>
    private GameEntityGUID[] participantsGUIDs;

    private List<GameEntityGUID> inactiveParticipantsGUIDs;

    private GameEntityGUID[] questGUIDs;

    private GameEntityGUID initiatorGUID;

    private GameEntityGUID contextGUID;

    /// <summary>
    /// Instructions whose NotDelayed flag is set, kept apart from the delayed ones. The
    /// Instructions property lists this queue first.
    /// </summary>
    private Queue<QuestInstruction> pendingInstructions;

    private Queue<QuestInstruction> delayedInstructions;

    private QuestVariableRepositoryExtended questVariableRepository;

    /// <summary>
    /// Turn number recorded by ChangeStep. In a choice step, a later EventBeginTurn resolves the
    /// choice even if no choice event arrived. The value -1 means no step has started yet.
    /// </summary>
    private int turnWhenLastStepStarted;

    /// <summary>
    /// Leaves the definition, participants and steps unset. The full constructor or deserialization
    /// followed by Load must fill them before the quest can run.
    /// </summary>
    public QuestExecutable()
    {
        QuestDefinition = null;

        QuestVariables = new List<QuestVariable>();

        pendingInstructions = new Queue<QuestInstruction>();

        delayedInstructions = new Queue<QuestInstruction>();

        PendingQuestTriggers = new Queue<QuestQuestTrigger>();

        eventsReceived = new Queue<GameEvent>();

        this.CurrentStepName = StaticString.Empty;

        nextStepName = StaticString.Empty;

        isLocked = false;

        States = new QuestState[] { };

        participantsGUIDs = null;

        questVariableRepository = new QuestVariableRepositoryExtended();

        // Start at -1 so that any real turn counts as later than the last step start.
        turnWhenLastStepStarted = -1;

        teams = new List<QuestTeam>();

        Steps = null;

        CurrentTeam = null;

        // The value -1 means no objective set is being evaluated. The code sets this and
        // CurrentTeam only for the length of one objective-set pass and then resets them.
        CurrentObjectiveSetIndex = -1;

        questManagementService = Services.GetService<IQuestManagementService>();

        if (questManagementService == null)
        {
            Diagnostics.LogError("Unable to retrieve the quest management service.");
        }
    }

    /// <summary>
    /// Sets up a quest that has not started yet. Every participant begins in NotStarted, and no
    /// step is entered until ChangeStep is called. The caller's pending instructions are queued
    /// first, then the deactivation of inactive participants. After that, teams are built and every
    /// step is created and then initialized. Finally the instance subscribes to repository changes,
    /// and Release removes that subscription.
    /// </summary>
    public QuestExecutable(ulong instanceId, QuestDefinition definition, Empire[] participants, Empire initiator, IGameEntity context, Empire[] inactiveParticipants, Quest[] quests, QuestVariable[] variables, QuestVariable[] globalQuestVariables, QuestInstruction[] pendingInstructions, QuestTeam[] providedTeams = null, ulong contextGUID = 0UL)
        : this()
    {
        Game.AssertNotNull(definition);
        Game.AssertNotNull(participants);
        Game.AssertNotNull(inactiveParticipants);
        Game.AssertNotNull(quests);
        Game.AssertNotNull(variables);
        this.QuestInstanceID = instanceId;

        this.QuestDefinition = definition;

        Participants = participants;
        // Sized to match Participants. The loop below fills it, so index i of participantsGUIDs,
        // States and Participants all refer to the same empire.
        this.participantsGUIDs = new GameEntityGUID[this.Participants.Length];

        this.Initiator = initiator;
        if (this.Initiator != null)
        {
            this.initiatorGUID = this.Initiator.GUID;
        }

        this.Context = context;
        if (this.Context != null)
        {
            this.contextGUID = this.Context.GUID;
        }

        this.InactiveParticipants = new List<Empire>(inactiveParticipants);
        this.inactiveParticipantsGUIDs = new List<GameEntityGUID>();

        this.States = new QuestState[this.Participants.Length];
        for (int participantIndex = 0; participantIndex < this.Participants.Length; participantIndex++)
        {
            this.participantsGUIDs[participantIndex] = this.Participants[participantIndex].GUID;
            this.States[participantIndex] = QuestState.NotStarted;
        }

        for (int inactiveParticipantIndex = 0; inactiveParticipantIndex < this.InactiveParticipants.Count; inactiveParticipantIndex++)
        {
            this.inactiveParticipantsGUIDs.Add(this.InactiveParticipants[inactiveParticipantIndex].GUID);
        }

        this.Quests = quests;
        this.questGUIDs = new GameEntityGUID[this.Quests.Length];

        for (int questIndex = 0; questIndex < this.Quests.Length; questIndex++)
        {
            this.questGUIDs[questIndex] = this.Quests[questIndex].GUID;
        }

        // QuestVariables reads from and writes to the repository, so these variables are stored in
        // questVariableRepository.
        this.QuestVariables.AddRange(variables);

        // initialize the quest variable repository
        questVariableRepository.Initialize(Participants);

        // copy any global variables that we already know about
        for (int indexGlobalQuestVariable = 0; indexGlobalQuestVariable < globalQuestVariables.Length; indexGlobalQuestVariable++)
        {
            StaticString variableName = globalQuestVariables[indexGlobalQuestVariable].Name;
            questVariableRepository.AddGlobalVariable(variableName);
        }

        // schedule a delayed instruction to disable the empires that have to wait for the next turn to start a quest
        if (pendingInstructions != null)
        {
            // PushInstruction sends each instruction to the pending or delayed queue according to
            // its NotDelayed flag. A null entry in the array throws ArgumentNullException.
            for (int index = 0; index < pendingInstructions.Length; index++)
            {
                QuestInstruction questInstruction = pendingInstructions[index];
                this.PushInstruction(questInstruction);
            }
        }

        // Pushed even when there are no inactive participants; in that case the index array is
        // empty.
        int[] inactiveParticipantIndexes = this.InactiveParticipants.Select(empire => empire.Index).ToArray();
        this.PushInstruction(new QuestInstruction_SetParticipantActive(inactiveParticipantIndexes, false));

        // when not in freeForAll but in multibriscola, we pre-initialize the teams
        bool freeRetaliation = this.QuestDefinition.FreeForAll;

        // A Multi context with FreeForAll gives each participant a one-member team, named by the
        // definition for that empire's index. A Multi context without FreeForAll clones the
        // distribution's teams, so edits here do not change the definition. It then takes their
        // members from providedTeams, matching teams by name.
        if (this.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi)
        {
            if (freeRetaliation)
            {
                for (int empireIndexTeam = 0; empireIndexTeam < Participants.Length; empireIndexTeam++)
                {
                    teams.Add(new QuestTeam(QuestDefinition.GetTeamNameForFreeForAllObjectiveSet(Participants[empireIndexTeam].Index), new Empire[1] { Participants[empireIndexTeam] }));
                }
            }
            else
            {
                QuestTriggeringContextMulti multi = this.QuestDefinition.QuestTriggeringContext as QuestTriggeringContextMulti;

                if (multi.Distribution != null && multi.Distribution.Teams != null)
                {
                    for (int teamIndex = 0; teamIndex < multi.Distribution.Teams.Length; teamIndex++)
                    {
                        QuestTeam definedTeam = multi.Distribution.Teams[teamIndex];
                        QuestTeam questTeam = definedTeam.Clone() as QuestTeam;
                        if (providedTeams != null)
                        {
                            // The first provided team with the same name supplies the members. A
                            // defined team with no match keeps whatever members its clone already
                            // had.
                            QuestTeam teamWithMembers = Array.Find(providedTeams, team => team.Name == definedTeam.Name);
                            if (teamWithMembers != null)
                            {
                                questTeam.Members = teamWithMembers.Members;
                            }
                        }

                        this.teams.Add(questTeam);
                    }
                }
            }
        }

        // This applies to every triggering context, not only Multi. Any objective set whose team
        // name is not yet known gets an empty team, so each name used by a step resolves through
        // GetTeamByName later. Teams already added above are reused and not duplicated.
        if (!freeRetaliation)
        {
            // When not in freeForAll, We pre-initialize the teams with the name given in the QuestXalConfiguration
            // Note that in multibriscola from xal, we may have additional freeRetaliation quests.
            // we're going to complete the team list, we'll start with those reverseEngineered from their names
            for (int stepDefinitionIndex = 0; stepDefinitionIndex < this.QuestDefinition.Steps.Length; stepDefinitionIndex++)
            {
                QuestStepDefinition questStepDefinition = this.QuestDefinition.Steps[stepDefinitionIndex];
                for (int objectiveSetDefinitionIndex = 0; objectiveSetDefinitionIndex < questStepDefinition.ObjectiveSets.Length; objectiveSetDefinitionIndex++)
                {
                    QuestObjectiveSetDefinition objectiveSetDefinition = questStepDefinition.ObjectiveSets[objectiveSetDefinitionIndex];
                    Game.Assert(!StaticString.IsNullOrEmpty(objectiveSetDefinition.TeamName));
                    QuestTeam questTeam = this.GetTeamByName(objectiveSetDefinition.TeamName);
                    if (questTeam == null)
                    {
                        questTeam = new QuestTeam(objectiveSetDefinition.TeamName, new Empire[0]);
                        this.teams.Add(questTeam);
                    }
                }
            }
        }

        // We build the steps from their definitions
        Game.Assert(this.QuestDefinition.Steps != null && this.QuestDefinition.Steps.Length > 0);
        // Every step is created before any of them is initialized. Because of this, a lookup made
        // through this context during Initialize, such as GetObjectiveProgressionByName, finds the
        // whole Steps array filled in.
        this.Steps = new QuestStepExecutable[this.QuestDefinition.Steps.Length];
        for (int indexStepDefinition = 0; indexStepDefinition < this.QuestDefinition.Steps.Length; indexStepDefinition++)
        {
            QuestStepDefinition questStepDefinition = this.QuestDefinition.Steps[indexStepDefinition];
            QuestStepExecutable questStepExecutable = new QuestStepExecutable(questStepDefinition, this);
            this.Steps[indexStepDefinition] = questStepExecutable;
        }

        // now we initialize the quest steps, using this quest executable as a context
        for (int stepIndex = 0; stepIndex < this.Steps.Length; ++stepIndex)
        {
            QuestStepExecutable stepExecutable = Steps[stepIndex];
            stepExecutable.Initialize(this);
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        gameEntityRepositoryService.GameEntityRepositoryChange += GameEntityRepositoryService_GameEntityRepositoryChange;
    }

    /// <summary>
    /// Marks each objective of the current step dirty and recomputes its progression, but only for
    /// objective sets with a valid, active team. A step waiting for a choice is left alone, and any
    /// other step state throws. CurrentObjectiveSetIndex and CurrentTeam point at each set while
    /// its objectives update, so variable lookups resolve against that set.
    /// </summary>
    public void RefreshAllProgressions()
    {
        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;
        switch (currentStepExecutable.StepState)
        {
            case QuestStepExecutableState.WaitingForChoice:
                return;
            case QuestStepExecutableState.ExecutingObjectives:
                {
                    for (int objectiveSetIndex = 0; objectiveSetIndex < currentStepExecutable.ObjectiveSets.Count; objectiveSetIndex++)
                    {
                        QuestObjectiveSetExecutable objectiveSet = currentStepExecutable.ObjectiveSets[objectiveSetIndex];
                        if (objectiveSet.HasAValidTeam && this.IsTeamActive(objectiveSet.Team))
                        {
                            this.CurrentObjectiveSetIndex = objectiveSet.Index;
                            this.CurrentTeam = objectiveSet.Team;

                            for (int objectiveIndex = 0; objectiveIndex < objectiveSet.Objectives.Count; objectiveIndex++)
                            {
                                QuestObjectiveExecutable questObjective = objectiveSet.Objectives[objectiveIndex];
                                objectiveSet.Objectives[objectiveIndex].ProgressionDirty = true;
                                objectiveSet.Objectives[objectiveIndex].UpdateProgression(this);
                            }

                            this.CurrentTeam = null;
                            this.CurrentObjectiveSetIndex = -1;
                        }
                    }
                    break;
                }
            default:
                throw new NotImplementedException();
        }
    }

    #region Serialization

    /// <summary>
    /// The same method both writes and reads: each call returns the value to assign, which is the
    /// current one on save or the stored one on load. Only names, indexes and GUIDs are kept here.
    /// Load turns the GUIDs back into entities.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.QuestInstanceID = serializer.SerializeAttribute("GUID", this.QuestInstanceID);

        this.CurrentStepName = serializer.SerializeAttribute("CurrentStepName", this.CurrentStepName);

        this.CurrentObjectiveSetIndex = serializer.SerializeAttribute("CurrentObjectiveSetIndex", this.CurrentObjectiveSetIndex);

        this.nextStepName = serializer.SerializeAttribute("NextStepName", this.nextStepName);

        turnWhenLastStepStarted = serializer.SerializeAttribute("TurnWhenLastStepStarted", turnWhenLastStepStarted);

        initiatorGUID = serializer.SerializeAttribute("initiatorGUID", initiatorGUID);
        contextGUID = serializer.SerializeAttribute("contextGUID", contextGUID);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is stored as a database reference and resolved from the QuestDefinition
        // database.
        this.QuestDefinition = serializer.SerializeElement("QuestDefinition", new DatabaseElementSerializer<QuestDefinition>(this.QuestDefinition, Databases.GetDatabase<QuestDefinition>(false)));

        questVariableRepository = serializer.SerializeElement("VariableRepository", questVariableRepository);

        teams = serializer.SerializeElement("Teams", teams);

        Steps = serializer.SerializeElement("Steps", Steps);

        participantsGUIDs = serializer.SerializeElement("ParticipantsGUID", participantsGUIDs);

        questGUIDs = serializer.SerializeElement("QuestGUIDs", questGUIDs);

        States = serializer.SerializeElement("State", States);

        // The queues are passed to the serializer as lists and rebuilt afterwards, so their order
        // is kept on both save and load.
        List<QuestInstruction> pendingInstructionsList = new List<QuestInstruction>(this.pendingInstructions);
        pendingInstructionsList = serializer.SerializeElement("PendingInstructions", pendingInstructionsList);
        this.pendingInstructions = new Queue<QuestInstruction>(pendingInstructionsList);

        List<QuestInstruction> delayedInstructionsList = new List<QuestInstruction>(this.delayedInstructions);
        delayedInstructionsList = serializer.SerializeElement("DelayedInstructions", delayedInstructionsList);
        this.delayedInstructions = new Queue<QuestInstruction>(delayedInstructionsList);

        List<QuestQuestTrigger> pendingTriggers = new List<QuestQuestTrigger>(this.PendingQuestTriggers);
        pendingTriggers = serializer.SerializeElement("PendingQuestTriggers", pendingTriggers);
        this.PendingQuestTriggers = new Queue<QuestQuestTrigger>(pendingTriggers);

        this.inactiveParticipantsGUIDs = serializer.SerializeElement("InactiveParticipantsGUIDs", this.inactiveParticipantsGUIDs);

        // A finished quest is expected to have been destroyed before saving. The loop logs this
        // once, at the first Completed or Failed state, and then stops.
        for (int stateIndex = 0; stateIndex < States.Length; stateIndex++)
        {
            if (States[stateIndex] == QuestState.Completed || States[stateIndex] == QuestState.Failed)
            {
                Quest.LogError("[Quests] QuestExecutable #{0} ({1}) was serialized as finished, it should have been destroyed.", this.QuestInstanceID, this.QuestDefinition.Name);
                break;
            }
        }
    }

    #endregion

    #region Deserialization
    /// <summary>
    /// Must run after deserialization, because only GUIDs were restored. Any GUID missing from the
    /// repository is logged and leaves a null slot (participants, quests) or no entry (inactive
    /// participants). A missing context is logged only as a plain message and set to null. The
    /// quest variable repository is loaded before the steps. The repository subscription is added
    /// here again because a deserialized instance never ran the full constructor.
    /// </summary>
    public void Load()
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        this.Participants = new Empire[this.participantsGUIDs.Length];
        IGameEntity entity;
        for (int empireIndex = 0; empireIndex < this.participantsGUIDs.Length; empireIndex++)
        {
            if (gameEntityRepositoryService.TryGetValue(this.participantsGUIDs[empireIndex], out entity))
            {
                this.Participants[empireIndex] = entity as Empire;
            }
            else
            {
                Diagnostics.LogError("Could not retrieve quest executable participant, GUID {0} not in repository", this.participantsGUIDs[empireIndex]);
            }
        }

        if (initiatorGUID.IsValid)
        {
            if (gameEntityRepositoryService.TryGetValue(this.initiatorGUID, out entity))
            {
                this.Initiator = entity as Empire;
            }
            else
            {
                Diagnostics.LogError("Could not retrieve quest executable initiator, GUID {0} not in repository", this.initiatorGUID);
            }
        }

        if (contextGUID.IsValid)
        {
            if (gameEntityRepositoryService.TryGetValue(this.contextGUID, out entity))
            {
                this.Context = entity;
            }
            else
            {
                this.Context = null;
                Diagnostics.Log("Could not retrieve quest executable context, GUID {0} not in repository", this.contextGUID);
            }
        }

        this.InactiveParticipants = new List<Empire>();
        for (int inactiveParticipantIndex = 0; inactiveParticipantIndex < this.inactiveParticipantsGUIDs.Count; inactiveParticipantIndex++)
        {
            if (gameEntityRepositoryService.TryGetValue(this.inactiveParticipantsGUIDs[inactiveParticipantIndex], out entity))
            {
                this.InactiveParticipants.Add(entity as Empire);
            }
            else
            {
                Diagnostics.LogError("Could not retrieve quest executable inactive participant, GUID {0} not in repository", this.inactiveParticipantsGUIDs[inactiveParticipantIndex]);
            }
        }

        this.Quests = new Quest[this.questGUIDs.Length];
        for (int questIndex = 0; questIndex < this.questGUIDs.Length; questIndex++)
        {
            if (gameEntityRepositoryService.TryGetValue(this.questGUIDs[questIndex], out entity))
            {
                this.Quests[questIndex] = entity as Quest;
            }
            else
            {
                Diagnostics.LogError("Could not retrieve quest, GUID {0} not in repository", this.questGUIDs[questIndex]);
            }
        }

        this.questVariableRepository.Load();

        // load the quest steps
        for (int stepIndex = 0; stepIndex < this.Steps.Length; ++stepIndex)
        {
            QuestStepExecutable stepExecutable = Steps[stepIndex];
            stepExecutable.Load(this);
        }

        // re-hook the entity repository service events
        gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
    }
    #endregion

    #region Properties

    public StaticString CurrentStepName { get; set; }

    /// <summary>
    /// Returns a new list on each call: pending instructions first, then delayed ones. Changing the
    /// list does not change either queue.
    /// </summary>
    public List<QuestInstruction> Instructions
    {
        get
        {
            List<QuestInstruction> instructionList = new List<QuestInstruction>();
            instructionList.AddRange(this.pendingInstructions);
            instructionList.AddRange(this.delayedInstructions);
            return instructionList;
        }
    }

    public List<Cyrotor.Unity.Game.Orders.Order> Orders
    {
        get
        {
            return this.orders;
        }
    }

    public Empire[] Participants { get; private set; }

    public Empire Initiator { get; private set; }

    public IGameEntity Context { get; private set; }

    public GameEntityGUID ContextGUID
    {
        get
        {
            return contextGUID;
        }
    }

    public List<Empire> InactiveParticipants { get; private set; }

    /// <summary>
    /// Created on first access as a read-only view of the teams list. Callers can read it but
    /// cannot add or remove teams through it.
    /// </summary>
    public ReadOnlyCollection<QuestTeam> Teams
    {
        get
        {
            if (teamsReadOnly == null)
            {
                teamsReadOnly = teams.AsReadOnly();
            }
            return teamsReadOnly;
        }
    }

    public Quest[] Quests { get; set; }

    public ulong QuestInstanceID { get; private set; }

    public QuestState[] States { get; set; }

    public Queue<QuestQuestTrigger> PendingQuestTriggers { get; set; }

    /// <summary>
    /// Forwards to the quest-level variable repository. It gives null only when that repository is
    /// null.
    /// </summary>
    public List<QuestVariable> QuestVariables
    {
        get
        {
            return questVariableRepository != null ? questVariableRepository.QuestVariables : null;
        }
        protected set
        {
            if (questVariableRepository != null)
            {
                questVariableRepository.QuestVariables = value;
            }
        }
    }

    public int CurrentObjectiveSetIndex { get; set; }

    public QuestObjectiveExecutable CurrentObjective { get; set; }

    public QuestTeam CurrentTeam { get; set; }

    public QuestStepExecutable[] Steps { get; private set; }

    /// <summary>
    /// Looks up the step whose name equals CurrentStepName with a linear search. It returns null
    /// before ChangeStep has run, when the name is Empty, or when no step has that name.
    /// </summary>
    public QuestStepExecutable CurrentStepExecutable
    {
        get
        {
            QuestStepExecutable currentStepExecutable = null;
            if (this.CurrentStepName != null)
            {
                for (int stepExecutableIndex = 0; stepExecutableIndex < Steps.Length; stepExecutableIndex++)
                {
                    if (this.CurrentStepName == Steps[stepExecutableIndex].Name)
                    {
                        currentStepExecutable = Steps[stepExecutableIndex];
                        break;
                    }
                }
            }

            return currentStepExecutable;
        }
    }

    public QuestDefinition QuestDefinition { get; private set; }

    #endregion

    #region IQuestContext
    /// <summary>Returns all variables defined in the current step (and the previous steps in the quest)</summary>
    /// <remarks>Given the way these instructions are applied it is not possible to delete a variable. This could be considered an issue but is key to ensure that the implementation is not too complex.</remarks>
    public IEnumerable<QuestVariable> GetAllVariablesForEmpire(int empireIndex)
    {
        if (this.questVariableRepository != null)
        {
            foreach (QuestVariable questVariable in this.questVariableRepository.AllQuestVariables)
            {
                yield return questVariable;
            }
        }

        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;
        if (currentStepExecutable != null)
        {
            foreach (QuestVariable variable in currentStepExecutable.QuestVariableRepository.AllQuestVariables)
            {
                yield return variable;
            }

            QuestObjectiveSetExecutable objectiveSetExecutable = currentStepExecutable.GetObjectiveSetByEmpire(empireIndex);
            if (objectiveSetExecutable != null)
            {
                foreach (QuestVariable variable in objectiveSetExecutable.QuestVariableRepository.AllQuestVariables)
                {
                    yield return variable;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Processes queued events until the quest finishes or the queue is empty. After a finished
    /// step, it moves to nextStepName if a trigger set one, or otherwise marks the quest finished.
    /// A call made during execution only queues its event and returns false. At most six events are
    /// processed per call: on the seventh pass a warning reports 6 and the rest of the queue is
    /// dropped. OnQuestFinished runs only after the lock is released.
    /// </summary>
    public bool Execute(GameEvent e = null)
    {
        this.eventsReceived.Enqueue(e);

        if (this.isLocked)
        {
            return false;
        }

        this.isLocked = true;

        bool isQuestFinished = false;
        int executionLoopCounter = 0;
        while (!isQuestFinished && eventsReceived.Count > 0)
        {
            executionLoopCounter++;
            // The counter goes up before the check, so passes 1 to 6 run normally. The warning
            // prints executionLoopCounter - 1, which is the number of events already handled.
            if (executionLoopCounter > 6)
            {
                Diagnostics.LogWarning("Abort QuestExecutable execution after {0} consecutive executions (quest = '{1}').", executionLoopCounter - 1, this.QuestDefinition.Name);
                eventsReceived.Clear();
                break;
            }

            GameEvent receivedEvent = eventsReceived.Dequeue();

            var isStepFinished = ExecuteStep(this.CurrentStepExecutable, receivedEvent);
            if (isStepFinished)
            {
                this.OnStepFinished();
                // ChangeStep runs before nextStepName is cleared. The new step's objectives
                // therefore start with the trigger's target still recorded, and it is only reset
                // afterwards.
                if (!StaticString.IsNullOrEmpty(nextStepName))
                {
                    this.ChangeStep(nextStepName);
                    nextStepName = StaticString.Empty;
                }
                else
                {
                    isQuestFinished = true;
                }
            }
        }

        this.isLocked = false;
        if (isQuestFinished)
        {
            this.OnQuestFinished();
        }
        return isQuestFinished;
    }

    /// <summary>
    /// Releases every step and the quest variable repository, removes the repository-change
    /// handler, and empties every queue and list. Participants, Quests and Steps are set to null,
    /// so after this call the instance cannot run, be printed or be looked up.
    /// </summary>
    public void Release()
    {
        for (int stepIndex = 0; stepIndex < Steps.Length; ++stepIndex)
        {
            QuestStepExecutable stepExecutable = Steps[stepIndex];
            stepExecutable.Release();
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        if (gameEntityRepositoryService != null)
        {
            gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
        }

        this.questVariableRepository.Release();
        this.Participants = null;
        this.Quests = null;
        this.QuestVariables.Clear();
        this.pendingInstructions.Clear();
        this.delayedInstructions.Clear();
        this.PendingQuestTriggers.Clear();
        this.eventsReceived.Clear();
        this.teams.Clear();
        this.Steps = null;
    }

    /// <summary>
    /// Enters the named step and marks every participant InProgress. In a choice step, each
    /// participant's enabled choice items are found by running prerequisite checks against the
    /// quest and global variables, and the step then waits for a decision. With exactly one
    /// participant and exactly one enabled item, the choice is applied at once: that item's team
    /// receives all participants, and the step runs its objectives straight away.
    /// </summary>
    public void ChangeStep(StaticString stepName)
    {
        QuestStepDefinition CurrentStepDefinition = this.QuestDefinition.GetStepDefinitionByName(stepName);
        Game.AssertNotNull(CurrentStepDefinition);

        this.CurrentStepName = stepName;

        for (int indexParticipants = 0; indexParticipants < States.Length; indexParticipants++)
        {
            this.States[indexParticipants] = QuestState.InProgress;
        }

        int[] allEmpireIndex = Participants.Select(empire => empire.Index).ToArray();

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        this.turnWhenLastStepStarted = endTurnService.Turn;

        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;

        Game.AssertNotNull(currentStepExecutable);

        bool isChoiceStep = CurrentStepDefinition.Choice != null;
        bool generateTeamNow = false;

        if (isChoiceStep)
        {
            currentStepExecutable.StepState = QuestStepExecutableState.WaitingForChoice;

            for (int index = 0; index < currentStepExecutable.ObjectiveSets.Count; index++)
            {
                QuestObjectiveSetExecutable objectivesSetExecutable = currentStepExecutable.ObjectiveSets[index];
                QuestTeam questTeam = this.GetTeamByName(objectivesSetExecutable.TeamName);
                // Teams of a choice step are emptied so that choices made later build them from
                // nothing. Here a team must exist under each set's team name, since a null team is
                // not checked before Clear.
                questTeam.Clear();
            }

            List<QuestVariable> targets = new List<QuestVariable>();
            targets.AddRange(QuestVariables);
            targets.AddRange(questVariableRepository.GetGlobalVariables());

            // evalutate the choice availability
            for (int participantIndex = 0; participantIndex < Participants.Length; participantIndex++)
            {
                Empire participant = Participants[participantIndex];

                bool[] isEnabled = new bool[CurrentStepDefinition.Choice.ChoiceItems.Length];

                // Prepares the management state for this participant before its prerequisites are
                // checked. The checks read the target lists from questManagementService.State.
                questManagementService.InitState(this.Participants, this.Initiator, this.Context, null, participant);
                int numberOfPrerequisiteOk = 0;
                int lastPrerequisiteOkIndex = 0;
                for (int indexChoiceItem = 0; indexChoiceItem < CurrentStepDefinition.Choice.ChoiceItems.Length; indexChoiceItem++)
                {
                    QuestStepChoiceItemDefinition choiceItem = CurrentStepDefinition.Choice.ChoiceItems[indexChoiceItem];

                    isEnabled[indexChoiceItem] = questManagementService.CheckQuestPrerequisites(choiceItem.QuestPrerequisites, targets, questManagementService.State.Targets, string.Format("Quest {0} step {1}", this.QuestDefinition.Name, CurrentStepDefinition.Name));

                    if (isEnabled[indexChoiceItem])
                    {
                        numberOfPrerequisiteOk++;
                        lastPrerequisiteOkIndex = indexChoiceItem;
                    }
                }

                // Exactly one enabled item counts as uncontroversial. For example, with isEnabled
                // = [false, true, false], numberOfPrerequisiteOk is 1 and lastPrerequisiteOkIndex
                // is 1. If two items were enabled, the step would wait for a choice instead.
                bool uncontroversialChoice = (numberOfPrerequisiteOk == 1);

                if (uncontroversialChoice && this.Participants.Length == 1)
                {
                    generateTeamNow = true;
                    QuestStepChoiceItemDefinition choiceItem = CurrentStepDefinition.Choice.ChoiceItems[lastPrerequisiteOkIndex];
                    // The item's ObjectiveSetIndex picks the objective set whose team receives the
                    // single participant.
                    QuestObjectiveSetExecutable objectiveSetExecutable = currentStepExecutable.ObjectiveSets[choiceItem.ObjectiveSetIndex];
                    QuestTeam questTeam = this.GetTeamByName(objectiveSetExecutable.TeamName);
                    Game.AssertNotNull(questTeam);
                    questTeam.Members = this.Participants;
                }

                int[] participantIndexes = new[] { participant.Index };
                this.PushInstruction(new QuestInstruction_UpdateChoice(participantIndexes, currentStepExecutable.Name, isEnabled));

                if (!generateTeamNow)
                {
                    // Sent only while the step still waits. The step state shown is
                    // ChoiceValidated when only one item was possible, and WaitingForChoice
                    // otherwise.
                    this.PushInstruction(new QuestInstruction_UpdateStep(participantIndexes, QuestState.InProgress, uncontroversialChoice ? QuestStepState.ChoiceValidated : QuestStepState.WaitingForChoice, CurrentStepName));
                }
            }
        }

        // While the choice is open, objective sets run only their choice-start actions, and
        // objectives only set up their progression. The progression values go to every participant
        // so the choice can be shown. InitializeStepExecution runs later, once ExecuteStep
        // resolves the choice.
        if (isChoiceStep && !generateTeamNow)
        {
            for (int objectiveSetExecutableIndex = 0; objectiveSetExecutableIndex < currentStepExecutable.ObjectiveSets.Count; objectiveSetExecutableIndex++)
            {
                QuestObjectiveSetExecutable currentObjectiveSetExecutable = currentStepExecutable.ObjectiveSets[objectiveSetExecutableIndex];
                if (currentObjectiveSetExecutable.StartActions != null)
                {
                    for (int indexStartAction = 0; indexStartAction < currentObjectiveSetExecutable.StartActions.Length; indexStartAction++)
                    {
                        currentObjectiveSetExecutable.StartActions[indexStartAction].OnChoiceStart(this);
                    }
                }
                for (int objectiveIndex = 0; objectiveIndex < currentObjectiveSetExecutable.Objectives.Count; objectiveIndex++)
                {
                    QuestObjectiveExecutable questObjective = currentObjectiveSetExecutable.Objectives[objectiveIndex];
                    questObjective.InitializeProgression(this, true);
                    this.PushInstruction(new QuestInstruction_UpdateObjectiveProgression(allEmpireIndex, currentObjectiveSetExecutable.Objectives[objectiveIndex].Name, currentObjectiveSetExecutable.Objectives[objectiveIndex].Progression));
                }
            }
        }
        else // ExecuteObjectives
        {
            currentStepExecutable.StepState = QuestStepExecutableState.ExecutingObjectives;
            this.InitializeStepExecution(currentStepExecutable);
            this.PushInstruction(new QuestInstruction_UpdateStep(allEmpireIndex, QuestState.InProgress, QuestStepState.ExecutingObjectives, CurrentStepName));
        }
    }

    /// <summary>
    /// Records an outcome on CurrentObjective, which the caller must have set. An outcome name that
    /// is not in the objective's definition is logged, and the previous chosen outcome is kept.
    /// OnStepFinished later reads ChosenOutcome to queue the outcome update, trigger the outcome's
    /// effects and, for a completed set, give its rewards.
    /// </summary>
    public void ChooseOutcome(StaticString outcome)
    {
        Game.AssertNotNull(this.CurrentStepName);
        Game.AssertNotNull(this.CurrentObjective);

        QuestStepDefinition questStepDefinition = this.QuestDefinition.GetStepDefinitionByName(this.CurrentStepName);
        Game.AssertNotNull(questStepDefinition);
        QuestObjectiveDefinition objectiveDefinition = questStepDefinition.GetObjectiveDefinitionByName(this.CurrentObjective.Name);
        QuestOutcomeDefinition outCome = objectiveDefinition.GetOutcomeByName(outcome);

        if (outCome != null)
        {
            this.CurrentObjective.ChosenOutcome = outcome;
        }
        else
        {
            Quest.LogError("[Quests] in quest {0}, step {1}, objective {2}, attempted to choose outcome {3} which does not exist!", this.QuestDefinition.Name, this.CurrentStepName, this.CurrentObjective.Name, outcome);
        }
    }

    /// <summary>
    /// Linear search by name. The first matching team is returned, or null if none matches.
    /// </summary>
    public QuestTeam GetTeamByName(StaticString teamName)
    {
        for (int teamIndex = 0; teamIndex < Teams.Count; teamIndex++)
        {
            QuestTeam t = Teams[teamIndex];
            if (t.Name == teamName)
            {
                return t;
            }
        }
        return null;
    }

    public Empire GetParticipant(int empireIndex)
    {
        for (int participantIndex = 0; participantIndex < Participants.Length; participantIndex++)
        {
            Empire e = Participants[participantIndex];
            if (e.Index == empireIndex)
            {
                return Participants[participantIndex];
            }
        }
        return null;
    }

    /// <summary>
    /// Relies on Quests being in the same order as Participants: the index of the matching
    /// participant is used to read Quests.
    /// </summary>
    public Quest GetQuestByEmpire(int empireIndex)
    {
        for (int participantIndex = 0; participantIndex < Participants.Length; participantIndex++)
        {
            if (Participants[participantIndex].Index == empireIndex)
            {
                return Quests[participantIndex];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches every step, not only the current one, and returns the progression of the first
    /// objective with this name. Returns null if no objective matches.
    /// </summary>
    public QuestProgressionRange GetObjectiveProgressionByName(StaticString objectiveName)
    {
        for (int stepExecutableIndex = 0; stepExecutableIndex < Steps.Length; stepExecutableIndex++)
        {
            QuestStepExecutable stepExecutable = Steps[stepExecutableIndex];

            for (int objectiveSetExecutableIndex = 0; objectiveSetExecutableIndex < stepExecutable.ObjectiveSets.Count; objectiveSetExecutableIndex++)
            {
                QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[objectiveSetExecutableIndex];

                for (int objectiveIndex = 0; objectiveIndex < objectiveSetExecutable.Objectives.Count; objectiveIndex++)
                {
                    QuestObjectiveExecutable objective = objectiveSetExecutable.Objectives[objectiveIndex];
                    if (objective.Name == objectiveName)
                    {
                        return objective.Progression;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gives the state of the first objective set in the named step whose valid team contains the
    /// empire. If no step or set matches, it reports NotStarted and returns false.
    /// </summary>
    public bool TryGetStepState(int empireIndex, StaticString stepName, out QuestState stepState)
    {
        for (int stepExecutableIndex = 0; stepExecutableIndex < Steps.Length; stepExecutableIndex++)
        {
            QuestStepExecutable stepExecutable = Steps[stepExecutableIndex];
            if (stepName == stepExecutable.Name)
            {
                for (int objectiveSetExecutableIndex = 0; objectiveSetExecutableIndex < stepExecutable.ObjectiveSets.Count; objectiveSetExecutableIndex++)
                {
                    QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[objectiveSetExecutableIndex];
                    if (objectiveSetExecutable.HasAValidTeam && objectiveSetExecutable.Team.ContainsEmpire(empireIndex))
                    {
                        stepState = objectiveSetExecutable.State;
                        return true;
                    }
                }
            }
        }

        stepState = QuestState.NotStarted;
        return false;
    }

    /// <summary>
    /// Searches every step for the first objective with this name. On a miss it reports InProgress
    /// and returns false.
    /// </summary>
    public bool TryGetObjectiveState(StaticString objectiveName, out QuestState objectiveState)
    {
        for (int stepExecutableIndex = 0; stepExecutableIndex < Steps.Length; stepExecutableIndex++)
        {
            QuestStepExecutable stepExecutable = Steps[stepExecutableIndex];

            for (int objectiveSetExecutableIndex = 0; objectiveSetExecutableIndex < stepExecutable.ObjectiveSets.Count; objectiveSetExecutableIndex++)
            {
                QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[objectiveSetExecutableIndex];

                for (int objectiveIndex = 0; objectiveIndex < objectiveSetExecutable.Objectives.Count; objectiveIndex++)
                {
                    QuestObjectiveExecutable objective = objectiveSetExecutable.Objectives[objectiveIndex];
                    if (objective.Name == objectiveName)
                    {
                        objectiveState = objective.State;
                        return true;
                    }
                }
            }
        }

        objectiveState = QuestState.InProgress;
        return false;
    }

    /// <summary>
    /// Sorts each instruction by its NotDelayed flag into the pending or delayed queue. A null
    /// instruction throws ArgumentNullException. InitializeStepExecution is the one place that adds
    /// to pendingInstructions directly, without this check.
    /// </summary>
    public void PushInstruction(QuestInstruction questInstruction)
    {
        if (questInstruction == null)
        {
            throw new ArgumentNullException("questInstruction");
        }
        if (questInstruction.NotDelayed)
        {
            pendingInstructions.Enqueue(questInstruction);
        }
        else
        {
            delayedInstructions.Enqueue(questInstruction);
        }
    }

    public void PushOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        this.orders.Add(order);
    }

    /// <summary>
    /// Only variables whose definition is interpreted are re-evaluated; all others return false
    /// without changes. If CurrentTeam has members, the management state is prepared with those
    /// members as the focus. The expression is then evaluated against the variables visible from
    /// the current step and team.
    /// </summary>
    public bool RefreshInterpretedVariable(QuestVariable variable)
    {
        var variableDef = QuestDefinition.GetVariableDefinitionByName(variable.Name);
        if (variableDef != null)
        {
            var interpretedDefinition = variableDef as QuestInterpretedVariableDefinition;

            if (interpretedDefinition != null)
            {
                if (this.CurrentTeam != null && this.CurrentTeam.Members != null && this.CurrentTeam.Members.Length > 0)
                {
                    questManagementService.InitState(this.Participants, this.Initiator, this.Context, this.CurrentTeam.Members);
                }
                else
                {
                    questManagementService.InitState(this.Participants, this.Initiator, this.Context);
                }

                var context = BuildInterpreterContext();
                variable.Object = interpretedDefinition.Evaluate(context, questManagementService.State.Targets);
                return true;
            }
        }

        return false;
    }

    /// <summary>Retrieve the current QuestVariable for the given name in the current step or quest. 
    /// One cannot use the QuestManagementState because section targets are either not initialized or emptied before this method is even called.</summary>
    public QuestVariable RetrieveQuestVariableByName(string name)
    {
        QuestVariable variable = this.questVariableRepository.GetVariableByName(name);
        if (variable != null)
        {
            return variable;
        }

        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;
        if (currentStepExecutable != null)
        {
            variable = currentStepExecutable.QuestVariableRepository.GetVariableByName(name);
            if (variable != null)
            {
                return variable;
            }

            if (this.CurrentTeam != null)
            {
                QuestObjectiveSetExecutable objectivesSetExecutable = currentStepExecutable.GetObjectiveSetByTeamName(this.CurrentTeam.Name);
                if (objectivesSetExecutable != null && objectivesSetExecutable.HasAValidTeam)
                {
                    for (int j = 0; j < objectivesSetExecutable.QuestVariables.Count; j++)
                    {
                        variable = objectivesSetExecutable.QuestVariables[j];
                        if (variable.Name.Equals(name))
                        {
                            return variable;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// For each localization variable whose source variable holds this exact name provider, sets
    /// the variable to the provider's localized name and sends that value to all participants. If a
    /// variable or its source cannot be found, the entry is skipped.
    /// </summary>
    public void UpdateLocalization(ILocalizedNameProvider localizedNameProvider)
    {
        List<QuestLocalizationVariableDefinition> localizationVariables = new List<QuestLocalizationVariableDefinition>();
        if (QuestDefinition.Variables != null && QuestDefinition.Variables.Variables != null)
        {
            for (int i = 0; i < QuestDefinition.Variables.Variables.Length; i++)
            {
                QuestLocalizationVariableDefinition localizationVarDef = QuestDefinition.Variables.Variables[i] as QuestLocalizationVariableDefinition;
                if (localizationVarDef != null)
                {
                    localizationVariables.Add(localizationVarDef);
                }
            }
        }

        for (int i = 0; i < localizationVariables.Count; i++)
        {
            QuestVariable varExec = this.RetrieveQuestVariableByName(localizationVariables[i].VarName);
            QuestVariable sourceVarExec = this.RetrieveQuestVariableByName(localizationVariables[i].Source);
            if (varExec != null && sourceVarExec != null)
            {
                ILocalizedNameProvider name = null;
                if (sourceVarExec.TryGetValue<ILocalizedNameProvider>(out name) && name == localizedNameProvider)
                {
                    varExec.Object = localizedNameProvider.LocalizedName;
                    int[] allEmpireIndex = Participants.Select(empire => empire.Index).ToArray();
                    this.PushInstruction(new QuestInstruction_UpdateLocalizationVariable(allEmpireIndex, varExec.Name, localizedNameProvider.LocalizedName));
                }
            }
        }
    }

    public void ClearInstructions()
    {
        this.pendingInstructions.Clear();
        this.delayedInstructions.Clear();
    }

    public void ClearOrders()
    {
        this.orders.Clear();
    }

    /// <summary>
    /// Removes the empire from both inactive lists. The activation instruction is pushed only if
    /// the empire was actually in the list, so repeated calls send nothing more.
    /// </summary>
    public void SetParticipantAsActive(Empire empire)
    {
        bool removed = this.InactiveParticipants.Remove(empire);
        this.inactiveParticipantsGUIDs.Remove(empire.GUID);
        if (removed)
        {
            this.PushInstruction(new QuestInstruction_SetParticipantActive(new[] { empire.Index }, true));
        }
    }

    /// <summary>
    /// Collects the variables in this order: quest variables and quest globals, then current-step
    /// variables and step globals, then variables and globals of CurrentTeam's objective set. The
    /// step and set levels are added only when a current step, and for the set a current team,
    /// exist.
    /// </summary>
    public InterpreterContext BuildInterpreterContext(Cyrotor.Unity.Simulation.SimulationObject contextSimulationObject = null)
    {
        InterpreterContext interpreterContext = new InterpreterContext();
        var variablesList = new List<QuestVariable>();
        variablesList.AddRange(this.QuestVariables);
        variablesList.AddRange(this.questVariableRepository.GetGlobalVariables());
        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;
        if (currentStepExecutable != null)
        {
            variablesList.AddRange(currentStepExecutable.QuestVariables);
            variablesList.AddRange(currentStepExecutable.QuestVariableRepository.GetGlobalVariables());

            if (this.CurrentTeam != null)
            {
                QuestObjectiveSetExecutable objectivesSetExecutable = currentStepExecutable.GetObjectiveSetByTeamName(this.CurrentTeam.Name);
                if (objectivesSetExecutable != null)
                {
                    variablesList.AddRange(objectivesSetExecutable.QuestVariables);
                    variablesList.AddRange(objectivesSetExecutable.QuestVariableRepository.GetGlobalVariables());
                }
            }
        }

        QuestManager.LoadInterpreterVariables(interpreterContext, variablesList, contextSimulationObject);
        return interpreterContext;
    }

    /// <summary>
    /// Interally used to ngui panel to create fake actions when we are in free organization and we already won and want to close the panel
    /// 
    /// The winner will have it's objective set complete corresponding to the 1st outcome
    /// Only the winner will be kept in the objective set, others will fail
    /// </summary>
    public void ForceCompletion(int winnerEmpireIndex = -1)
    {
        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;
        currentStepExecutable.StepState = QuestStepExecutableState.Finished;

        for (int objectiveSetExecutableIndex = 0; objectiveSetExecutableIndex < currentStepExecutable.ObjectiveSets.Count; ++objectiveSetExecutableIndex)
        {
            QuestObjectiveSetExecutable objectiveSetExecutable = currentStepExecutable.ObjectiveSets[objectiveSetExecutableIndex];
            if (objectiveSetExecutable.HasAValidTeam)
            {
                if (objectiveSetExecutable.Team.ContainsEmpire(winnerEmpireIndex))
                {
                    objectiveSetExecutable.FakeComplete();

                    QuestStepDefinition questStepDefinition = this.QuestDefinition.GetStepDefinitionByName(currentStepExecutable.Name);
                    Game.AssertNotNull(questStepDefinition);
                    QuestObjectiveDefinition[] objectiveDefinitions = questStepDefinition.ObjectiveSets[objectiveSetExecutable.Index].Objectives;
                    if (objectiveDefinitions != null)
                    {
                        // Only the first objective definition with a non-null Outcomes array is
                        // given a chosen outcome, namely its first outcome. The break ends the
                        // search even if that objective has no executable with the same name.
                        for (int objectiveDefinitionIndex = 0; objectiveDefinitionIndex < objectiveDefinitions.Length; ++objectiveDefinitionIndex)
                        {
                            var objectiveDefinition = objectiveDefinitions[objectiveDefinitionIndex];
                            if (objectiveDefinition.Outcomes != null)
                            {
                                QuestObjectiveExecutable objectiveExecutable = objectiveSetExecutable.GetObjectiveByName(objectiveDefinition.Name);
                                if (objectiveExecutable != null)
                                {
                                    objectiveExecutable.ChosenOutcome = objectiveDefinition.Outcomes[0].Name;
                                }
                                break; // take only one
                            }
                        }
                    }
                }
                else
                {
                    objectiveSetExecutable.Fail();
                }

                int[] empireIndexes = objectiveSetExecutable.Team.Members.Select(empire => empire.Index).ToArray();
                for (int indexObjective = 0; indexObjective < objectiveSetExecutable.Objectives.Count; indexObjective++)
                {
                    QuestObjectiveExecutable objectiveExecutable = objectiveSetExecutable.Objectives[indexObjective];
                    this.PushInstruction(new QuestInstruction_UpdateObjectiveSet(empireIndexes, objectiveExecutable.State, objectiveSetExecutable.TeamName, currentStepExecutable.Name, objectiveSetExecutable.Index, objectiveExecutable.Name));
                }

                this.PushInstruction(new QuestInstruction_UpdateObjectiveSet(empireIndexes, objectiveSetExecutable.State, objectiveSetExecutable.TeamName, currentStepExecutable.Name, objectiveSetExecutable.Index));
                this.PushInstruction(new QuestInstruction_UpdateStep(empireIndexes, objectiveSetExecutable.State, QuestStepState.Finished, currentStepExecutable.Name));

            }
        }

        this.OnStepFinished();
        this.OnQuestFinished();
    }

    #region private implementation
    /// <summary>
    /// Assume the team is already properly initialized
    /// </summary>
    private bool IsTeamActive(QuestTeam team)
    {
        if (team == null || team.Members == null || team.Members.Length == 0)
        {
            return false;
        }

        if (this.InactiveParticipants.Count < team.Members.Length) { return true; }

        //even when (this.InactiveParticipants.Count == team.Members.Length) it is still possible to have an active member
        for (int memberOfTeamIndex = 0; memberOfTeamIndex < team.Members.Length; memberOfTeamIndex++)
        {
            if (!this.InactiveParticipants.Contains(team.Members[memberOfTeamIndex])) { return true; }
        }

        return false;
    }

    public override string ToString()
    {
        System.Text.StringBuilder text = new System.Text.StringBuilder();

        text.Append("QuestExecutable#");
        text.Append(this.QuestInstanceID);
        text.Append(": ");
        text.Append(this.QuestDefinition.XmlSerializableName);
        text.Append(", Participants: ");
        for (int participantIndex = 0; participantIndex < this.Participants.Length; participantIndex++)
        {
            text.Append("Empire#");
            text.Append(this.Participants[participantIndex].EmpireIndex);
            if (participantIndex != this.Participants.Length - 1)
            {
                text.Append(", ");
            }
        }

        return text.ToString();
    }

    /// <summary>
    /// Executes the step the first time (initialization), executes the objectives and check if the step is finished
    /// </summary>
    private bool ExecuteStep(QuestStepExecutable stepExecutable, GameEvent e)
    {
        bool isStepFinished = false;
        switch (stepExecutable.StepState)
        {
            case QuestStepExecutableState.WaitingForChoice:
                {
                    // check if one one at least of the time participant made its choice
                    QuestStepDefinition CurrentStepDefinition = this.QuestDefinition.GetStepDefinitionByName(stepExecutable.Name);
                    QuestStepChoiceDefinition choiceDefinition = CurrentStepDefinition.Choice;

                    EventQuestChoiceMade eventMadeChoice = e as EventQuestChoiceMade;

                    bool voteChoice = choiceDefinition.IsVote;

                    bool atLeastOneChoiceReceived = false;

                    if (eventMadeChoice != null)
                    {
                        // Only events for this quest instance count. The pick is stored by empire
                        // index, so a second event from the same empire replaces its earlier pick.
                        if (eventMadeChoice.Quest.QuestInstanceID == this.QuestInstanceID)
                        {
                            int? choice = eventMadeChoice.ObjectiveSetIndex;
                            Game.AssertNotNull(choice);
                            stepExecutable.ChoiceData.ChosenObjectiveSetIndexes[eventMadeChoice.Quest.EmpireIndex] = choice.Value;
                            if (this.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo)
                            {
                                atLeastOneChoiceReceived = true;
                            }
                        }
                    }
                    else
                    {
                        EventBeginTurn eventBeginTurn = e as EventBeginTurn;
                        if (eventBeginTurn != null)
                        {
                            if (this.turnWhenLastStepStarted < eventBeginTurn.Turn)
                            {
                                atLeastOneChoiceReceived = true;
                            }
                        }
                    }

                    if (atLeastOneChoiceReceived)
                    {
                        // Counts picks per choice item and keeps every item with the highest
                        // count. One of those items is chosen at random, with Random.Range using
                        // an exclusive upper bound. For example, votes [2, 2, 1] give
                        // bestVoteItems [0, 1], each with equal chance. All participants join the
                        // team of the objective set with that index.
                        if (voteChoice)
                        {
                            int[] votes = new int[choiceDefinition.ChoiceItems.Length];
                            for (int voteIndex = 0; voteIndex < votes.Length; voteIndex++)
                            {
                                votes[voteIndex] = 0;
                            }
                            foreach (KeyValuePair<int, int> pair in stepExecutable.ChoiceData.ChosenObjectiveSetIndexes)
                            {
                                Game.Assert(pair.Value >= 0 && pair.Value < votes.Length);
                                votes[pair.Value]++;
                            }


                            int maximumVoteValue = -1;
                            for (int voteIndex = 0; voteIndex < votes.Length; voteIndex++)
                            {
                                if (votes[voteIndex] > maximumVoteValue)
                                {
                                    maximumVoteValue = votes[voteIndex];
                                }
                            }

                            var bestVoteItems = new List<int>();
                            for (int voteIndex = 0; voteIndex < votes.Length; voteIndex++)
                            {
                                if (votes[voteIndex] == maximumVoteValue)
                                {
                                    bestVoteItems.Add(voteIndex);
                                }
                            }

                            int choiceVoteIndex = bestVoteItems[UnityEngine.Random.Range(0, bestVoteItems.Count)];

                            QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[choiceVoteIndex];
                            QuestTeam team = this.GetTeamByName(objectiveSetExecutable.TeamName);
                            Game.AssertNotNull(team);
                            team.Members = this.Participants;
                        }
                        else
                        {
                            // Without a vote, each empire joins the team of the objective set it
                            // picked. Empires that made no pick are placed later by
                            // InitializeStepExecution into the first objective set.
                            foreach (KeyValuePair<int, int> pair in stepExecutable.ChoiceData.ChosenObjectiveSetIndexes)
                            {
                                int objectiveSet = -1;
                                Game.Assert(pair.Value >= 0 && pair.Value < stepExecutable.ObjectiveSets.Count);
                                objectiveSet = pair.Value;
                                Empire empire = this.GetParticipant(pair.Key);
                                Game.AssertNotNull(empire);
                                QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[objectiveSet];
                                Game.AssertNotNull(objectiveSetExecutable);
                                QuestTeam team = this.GetTeamByName(objectiveSetExecutable.TeamName);
                                Game.AssertNotNull(team);
                                team.AddMemberToTeam(empire);
                            }
                        }

                        stepExecutable.StepState = QuestStepExecutableState.ExecutingObjectives;

                        this.InitializeStepExecution(stepExecutable);
                        int[] allEmpireIndex = Participants.Select(empire => empire.Index).ToArray();
                        this.PushInstruction(new QuestInstruction_UpdateStep(allEmpireIndex, QuestState.InProgress, QuestStepState.ExecutingObjectives, CurrentStepName));
                        isStepFinished = ExecuteObjectives(stepExecutable, e);
                    }
                    break;
                }
            case QuestStepExecutableState.ExecutingObjectives:
                {
                    isStepFinished = ExecuteObjectives(stepExecutable, e);
                    break;
                }
            default:
                throw new NotImplementedException();
        }

        return isStepFinished;
    }

    /// <summary>
    /// Set the team for the step
    /// </summary>
    private void InitializeStepExecution(QuestStepExecutable stepExecutable)
    {
        for (int empireIndex = 0; empireIndex < Participants.Length; empireIndex++)
        {
            Empire empire = Participants[empireIndex];
            QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.GetObjectiveSetByEmpire(empire.Index);

            // A participant not found in any objective set joins the first set's team, so every
            // participant ends up in some team before objectives begin.
            if (objectiveSetExecutable == null)
            {
                stepExecutable.ObjectiveSets[0].Team.AddMemberToTeam(empire);
            }
            else
            {
                for (int otherObjectiveSetIndex = 0; otherObjectiveSetIndex < stepExecutable.ObjectiveSets.Count; otherObjectiveSetIndex++)
                {
                    QuestObjectiveSetExecutable otherObjectiveSetExecutable = stepExecutable.ObjectiveSets[otherObjectiveSetIndex];
                    if ((otherObjectiveSetExecutable != objectiveSetExecutable) && otherObjectiveSetExecutable.HasAValidTeam && otherObjectiveSetExecutable.Team.ContainsEmpire(empire.Index))
                    {
                        Quest.LogError("[Quests] In quest {0}, empire#{1} is in more two teams : {2} and {3} !", this.QuestDefinition.Name, empire.Index, objectiveSetExecutable.TeamName, otherObjectiveSetExecutable.TeamName);
                    }
                }
            }
        }

        for (int teamIndex = 0; teamIndex < Teams.Count; teamIndex++)
        {
            QuestTeam team = Teams[teamIndex];
            if (!string.IsNullOrEmpty(team.MembersVarName))
            {
                QuestVariable variable = this.questVariableRepository.GetVariableByName(team.MembersVarName);
                if (variable != null)
                {
                    variable.Object = team.Members;
                }
                else
                {
                    Quest.LogError("[Quests] in quest {0} team {1} refers to variable {2} which does not exist !", this.QuestDefinition.Name, team.Name, team.MembersVarName);
                }
            }
        }

        stepExecutable.QuestVariableRepository.Initialize(Participants);

        QuestStepDefinition questStepDefinition = this.QuestDefinition.GetStepDefinitionByName(stepExecutable.Name);
        List<QuestVariable> targets = new List<QuestVariable>();
        List<QuestVariable> globalTargets = new List<QuestVariable>();
        List<QuestInstruction> instructions = new List<QuestInstruction>();
        List<IQuestTarget> temporarilyLockedTargets = new List<IQuestTarget>();
        targets.AddRange(this.QuestVariables);
        for (int globalVariableNameIndex = 0; globalVariableNameIndex < this.questVariableRepository.GlobalVariableNames.Count; globalVariableNameIndex++)
        {
            // Global variables are read through the first participant's index, so this needs at
            // least one participant.
            QuestVariable questVariable = this.questManagementService.State.RetrieveGlobalVariable(Participants[0].Index, this.questVariableRepository.GlobalVariableNames[globalVariableNameIndex]);
            Game.AssertNotNull(questVariable);
            globalTargets.Add(questVariable);
        }

        if (questStepDefinition.Variables != null)
        {
            // EvaluateVariables appends to the given lists. Counting their length first separates
            // the new entries from the existing ones. For example, with 4 quest variables and 2
            // new step variables, entries 4 and 5 go to the step.
            int previousTargetCount = targets.Count;
            int previousGlobalTargetCount = globalTargets.Count;
            if (!this.questManagementService.EvaluateVariables(this.QuestDefinition, this.Participants, this.Initiator, this.Context, null, questStepDefinition.Variables.Variables, targets, globalTargets, instructions, temporarilyLockedTargets))
            {
                Quest.LogError("[Quests] in quest {0}, Failed to retrieve step {1} variables", this.QuestDefinition.Name, questStepDefinition.Name);
            }
            else
            {
                // The step keeps only the variables produced by its own definition. Each new
                // global is registered for every participant and recorded by name in the step
                // repository.
                stepExecutable.QuestVariables.AddRange(targets.Where((QuestVariable variable, int indexVariable) => indexVariable >= previousTargetCount));

                for (int newGlobalTargetIndex = previousGlobalTargetCount; newGlobalTargetIndex < globalTargets.Count; newGlobalTargetIndex++)
                {
                    QuestVariable questVariable = globalTargets[newGlobalTargetIndex];
                    for (int participantIndex = 0; participantIndex < Participants.Length; participantIndex++)
                    {
                        this.questManagementService.State.AddGlobalVariable(Participants[participantIndex].Index, questVariable);
                    }
                    stepExecutable.QuestVariableRepository.AddGlobalVariable(globalTargets[newGlobalTargetIndex].Name);
                }
            }
        }
        for (int startActionIndex = 0; startActionIndex < stepExecutable.StartActions.Length; startActionIndex++)
        {
            if (!stepExecutable.StartActions[startActionIndex].Initialize(this))
            {
                Quest.LogError("[Quests] in quest {0}, failed to initialize start action at index {1} of step {2}", this.QuestDefinition.Name, startActionIndex, stepExecutable.Name);
            }
            else
            {
                stepExecutable.StartActions[startActionIndex].Execute(this, null);
            }
        }

        for (int objectiveSetExecutableIndex = 0; objectiveSetExecutableIndex < stepExecutable.ObjectiveSets.Count; objectiveSetExecutableIndex++)
        {
            QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[objectiveSetExecutableIndex];
            // The repository is initialized from the team's members even when the team is not
            // valid. Only valid-team sets go on to evaluate variables and begin.
            objectiveSetExecutable.QuestVariableRepository.Initialize(objectiveSetExecutable.Team.Members);

            if (objectiveSetExecutable.HasAValidTeam)
            {
                QuestObjectiveSetDefinition objectiveSetDefinition = questStepDefinition.ObjectiveSets[objectiveSetExecutable.Index];
                objectiveSetExecutable.State = QuestState.InProgress;
                if (objectiveSetDefinition.Variables != null)
                {
                    List<QuestVariable> objectiveSetTargets = new List<QuestVariable>();
                    List<QuestVariable> objectiveSetGlobalTargets = new List<QuestVariable>();

                    // Each set starts from a copy of the step-level lists, so the variables of one
                    // set do not leak into another set's evaluation.
                    objectiveSetTargets.AddRange(targets);
                    objectiveSetGlobalTargets.AddRange(globalTargets);
                    int previousObjectiveSetTargetCount = objectiveSetTargets.Count;
                    int previousObjectiveSetGlobalTargetCount = objectiveSetGlobalTargets.Count;
                    Empire[] empires = objectiveSetExecutable.Team.Members;
                    if (!questManagementService.EvaluateVariables(this.QuestDefinition, this.Participants, this.Initiator, this.Context, empires, objectiveSetDefinition.Variables.Variables, objectiveSetTargets, objectiveSetGlobalTargets, instructions, temporarilyLockedTargets))
                    {
                        Quest.LogError("[Quests] in quest {0}, Failed to retrieve step {1} objective set {2} variables", this.QuestDefinition.Name, questStepDefinition.Name, objectiveSetExecutable.Index);
                    }
                    else
                    {
                        objectiveSetExecutable.QuestVariables.AddRange(objectiveSetTargets.Where((QuestVariable variable, int indexVariable) => indexVariable >= previousObjectiveSetTargetCount));
                        for (int newGlobalTargetIndex = previousObjectiveSetGlobalTargetCount; newGlobalTargetIndex < objectiveSetGlobalTargets.Count; newGlobalTargetIndex++)
                        {
                            QuestVariable questVariable = objectiveSetGlobalTargets[newGlobalTargetIndex];
                            for (int participantIndex = 0; participantIndex < empires.Length; participantIndex++)
                            {
                                this.questManagementService.State.AddGlobalVariable(empires[participantIndex].Index, questVariable);
                            }
                            objectiveSetExecutable.QuestVariableRepository.AddGlobalVariable(questVariable.Name);
                        }
                    }
                }

                // These stay set while start actions and Begin run, so lookups and interpreter
                // contexts made through this instance see this set's variables. They are reset
                // afterwards.
                this.CurrentObjectiveSetIndex = objectiveSetExecutable.Index;
                this.CurrentTeam = objectiveSetExecutable.Team;
                Game.AssertNotNull(this.CurrentTeam);

                objectiveSetExecutable.HasBegun = true;
                for (int startActionIndex = 0; startActionIndex < objectiveSetExecutable.StartActions.Length; startActionIndex++)
                {
                    if (!objectiveSetExecutable.StartActions[startActionIndex].Initialize(this))
                    {
                        Quest.LogError("[Quests] in quest {0}, failed to initialize start action at index {1} of step {2}, objective set {3}", this.QuestDefinition.Name, startActionIndex, stepExecutable.Name, objectiveSetExecutable.Index);
                    }
                    else
                    {
                        objectiveSetExecutable.StartActions[startActionIndex].Execute(this, null);
                    }
                }
                for (int objectiveIndex = 0; objectiveIndex < objectiveSetExecutable.Objectives.Count; objectiveIndex++)
                {
                    objectiveSetExecutable.Objectives[objectiveIndex].Begin(this);
                }
                this.CurrentObjectiveSetIndex = -1;
                this.CurrentTeam = null;

                int[] empireIndexes = objectiveSetExecutable.Team.Members.Select(empire => empire.Index).ToArray();
                this.PushInstruction(new QuestInstruction_UpdateObjectiveSet(empireIndexes, objectiveSetExecutable.State, objectiveSetExecutable.TeamName, stepExecutable.Name, objectiveSetExecutable.Index));
            }
        }

        // Instructions produced by variable evaluation are queued after the ones pushed during
        // initialization, and they go to the pending queue whatever their NotDelayed flag.
        for (int instructionIndex = 0; instructionIndex < instructions.Count; instructionIndex++)
        {
            this.pendingInstructions.Enqueue(instructions[instructionIndex]);
        }

        for (int lockedTargetIndex = 0; lockedTargetIndex < temporarilyLockedTargets.Count; lockedTargetIndex++)
        {
            this.questManagementService.LockQuestTarget(temporarilyLockedTargets[lockedTargetIndex]);
        }
    }

    /// <summary>
    /// Executes every valid-team set that has an active member, passing the event to each. The step
    /// ends when at least one such set completes, or when there is at least one such set and all of
    /// them fail. When the step ends, every valid-team set sends its objective, set and step states
    /// to its members.
    /// </summary>
    private bool ExecuteObjectives(QuestStepExecutable stepExecutable, GameEvent e)
    {
        // we execute objectives for all objectiveSets
        bool isStepFinished = false;
        bool allActiveTeamsFailedTheirObjectives = true;
        bool atLeastOneActiveTeam = false;
        List<QuestObjectiveSetExecutable> completedObjectiveSets = new List<QuestObjectiveSetExecutable>();
        for (int index = 0; index < stepExecutable.ObjectiveSets.Count; index++)
        {
            QuestObjectiveSetExecutable objectiveSet = stepExecutable.ObjectiveSets[index];
            if (objectiveSet.HasAValidTeam && this.IsTeamActive(objectiveSet.Team))
            {
                QuestState state = objectiveSet.Execute(this, e);
                allActiveTeamsFailedTheirObjectives = allActiveTeamsFailedTheirObjectives && state == QuestState.Failed;
                atLeastOneActiveTeam = true;

                if (state == QuestState.Completed)
                {
                    completedObjectiveSets.Add(objectiveSet);
                }
            }
        }

        // The step is finished either :
        //   1. all active teams have failed the set of objectives ;
        //   2. at least one active team has completed its set of objectives.
        isStepFinished = atLeastOneActiveTeam && (allActiveTeamsFailedTheirObjectives || completedObjectiveSets.Count > 0);

        if (isStepFinished)
        {
            stepExecutable.StepState = QuestStepExecutableState.Finished;

            // At this point, at least one team may has completed its set of objective successfully.
            // Teams that have not completed their set of objective are then failed.
            if (completedObjectiveSets.Count > 0)
            {
                QuestObjectiveSetExecutable bestObjectiveSet = null;
                float bestObjectiveSetProgressIndicator = float.MinValue;
                // The winner is the completed set with the highest progress indicator. On a tie
                // the earlier set is kept, because the comparison is strict. Every other
                // valid-team set, completed or not, is then failed.
                for (int index = 0; index < completedObjectiveSets.Count; index++)
                {
                    float progressIndicator = completedObjectiveSets[index].CalculateProgressIndicator();
                    if (progressIndicator > bestObjectiveSetProgressIndicator)
                    {
                        bestObjectiveSetProgressIndicator = progressIndicator;
                        bestObjectiveSet = completedObjectiveSets[index];
                    }
                }

                for (int index = 0; index < stepExecutable.ObjectiveSets.Count; index++)
                {
                    QuestObjectiveSetExecutable objectiveSet = stepExecutable.ObjectiveSets[index];
                    if (objectiveSet.HasAValidTeam && objectiveSet != bestObjectiveSet)
                    {
                        objectiveSet.Fail();
                    }
                }
            }

            // At this point, the step has finished and all objective sets have their state
            // properly updated ; either failed, either completed.
            // We process rewards and send instructions to the environment.
            for (int index = 0; index < stepExecutable.ObjectiveSets.Count; index++)
            {
                QuestObjectiveSetExecutable objectiveSetExecutable = stepExecutable.ObjectiveSets[index];
                if (objectiveSetExecutable.HasAValidTeam)
                {
                    // A set whose team has no active members is failed here, so it is reported as
                    // failed even though it was never executed this time.
                    if (!this.IsTeamActive(objectiveSetExecutable.Team))
                    {
                        objectiveSetExecutable.Fail();
                    }

                    int[] empireIndexes = objectiveSetExecutable.Team.Members.Select(empire => empire.Index).ToArray();
                    for (int indexObjective = 0; indexObjective < objectiveSetExecutable.Objectives.Count; indexObjective++)
                    {
                        QuestObjectiveExecutable objective = objectiveSetExecutable.Objectives[indexObjective];
                        this.PushInstruction(new QuestInstruction_UpdateObjectiveSet(empireIndexes, objective.State, objectiveSetExecutable.TeamName, stepExecutable.Name, objectiveSetExecutable.Index, objective.Name));
                    }

                    this.PushInstruction(new QuestInstruction_UpdateObjectiveSet(empireIndexes, objectiveSetExecutable.State, objectiveSetExecutable.TeamName, stepExecutable.Name, objectiveSetExecutable.Index));
                    this.PushInstruction(new QuestInstruction_UpdateStep(empireIndexes, objectiveSetExecutable.State, QuestStepState.Finished, stepExecutable.Name));
                }
            }
        }
        return isStepFinished;
    }

    /// <summary>
    /// Runs the chosen outcomes of every objective set in the current step, failed sets included.
    /// It then gives rewards only to the completed set, whose team members receive step, set and
    /// outcome rewards in that order. If several sets are Completed, the last one in order is used.
    /// The current step is released at the end.
    /// </summary>
    private void OnStepFinished()
    {
        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;
        Game.AssertNotNull(currentStepExecutable);
        Game.AssertNotNull(this.CurrentStepName);
        QuestStepDefinition currentStepDefinition = this.QuestDefinition.GetStepDefinitionByName(this.CurrentStepName);
        Game.AssertNotNull(currentStepDefinition);
        QuestObjectiveSetExecutable completedObjectiveSetExecutable = null;

        for (int objectiveSetIndex = 0; objectiveSetIndex < currentStepExecutable.ObjectiveSets.Count; objectiveSetIndex++)
        {
            QuestObjectiveSetExecutable objectiveSetExecutable = currentStepExecutable.ObjectiveSets[objectiveSetIndex];
            if (objectiveSetExecutable.State == QuestState.Completed)
            {
                completedObjectiveSetExecutable = objectiveSetExecutable;
            }

            for (int objectiveIndex = 0; objectiveIndex < objectiveSetExecutable.Objectives.Count; objectiveIndex++)
            {
                QuestObjectiveExecutable objectiveExecutable = objectiveSetExecutable.Objectives[objectiveIndex];

                if (!StaticString.IsNullOrEmpty(objectiveExecutable.ChosenOutcome))
                {
                    QuestObjectiveDefinition objectiveDefinition = currentStepDefinition.GetObjectiveDefinitionByName(objectiveExecutable.Name);
                    QuestOutcomeDefinition outcomeDefinition = objectiveDefinition.GetOutcomeByName(objectiveExecutable.ChosenOutcome);

                    // CurrentTeam is set so that the trigger's variable lookups in
                    // RetrieveQuestVariableByName can reach this set's variables. It is cleared
                    // afterwards.
                    this.CurrentTeam = objectiveSetExecutable.Team;
                    this.PushInstruction(new QuestInstruction_UpdateOutcome(objectiveSetExecutable.Team.MemberIndexes, this.CurrentStepName, objectiveSetExecutable.Index, objectiveExecutable.Name, outcomeDefinition.Name));

                    this.ProcessOutcomeTriggers(outcomeDefinition);
                    this.CurrentTeam = null;
                }
            }
        }

        // Process rewards now.
        if (completedObjectiveSetExecutable != null)
        {
            // The empire to evaluate the various rewards.
            Empire rewardEvaluationEmpire = this.questManagementService.GetBestEmpireForRewardEvaluation(Participants);
            // The set of empires that have completed their objectives of the step.
            Empire[] empires = completedObjectiveSetExecutable.Team.Members;

            // Step rewards have a chance to be given to every participants.
            if (currentStepDefinition.Rewards != null)
            {
                var variableRepositories = new List<QuestVariableRepository>();
                variableRepositories.Add(this.questVariableRepository);
                variableRepositories.Add(currentStepExecutable.QuestVariableRepository);
                for (int index = 0; index < currentStepDefinition.Rewards.Length; index++)
                {
                    if (currentStepDefinition.Rewards[index] is QuestRewardItemDefinition)
                    {
                        this.ProcessReward(currentStepDefinition.Rewards[index] as QuestRewardItemDefinition, currentStepExecutable, variableRepositories, rewardEvaluationEmpire, empires, completedObjectiveSetExecutable);
                    }
                    else if (currentStepDefinition.Rewards[index] is QuestPodiumRewardDefinition)
                    {
                        QuestPodiumRewardDefinition definition = currentStepDefinition.Rewards[index] as QuestPodiumRewardDefinition;
                        for (int subindex = 0; subindex < definition.Rewards.Length; subindex++)
                        {
                            QuestRewardItemDefinition rewardDefinition = definition.Rewards[subindex];
                            this.ProcessReward(rewardDefinition, currentStepExecutable, variableRepositories, rewardEvaluationEmpire, empires, completedObjectiveSetExecutable);
                        }
                    }
                }
            }

            // Objective set rewards have a chance to be given to every participants.
            QuestObjectiveSetDefinition completedObjectiveSetDefinition = currentStepDefinition.ObjectiveSets[completedObjectiveSetExecutable.Index];
            if (completedObjectiveSetDefinition.Rewards != null)
            {
                var variableRepositories = new List<QuestVariableRepository>();
                variableRepositories.Add(this.questVariableRepository);
                variableRepositories.Add(currentStepExecutable.QuestVariableRepository);
                variableRepositories.Add(completedObjectiveSetExecutable.QuestVariableRepository);
                for (int rewardDefinitionIndex = 0; rewardDefinitionIndex < completedObjectiveSetDefinition.Rewards.Length; rewardDefinitionIndex++)
                {
                    QuestRewardDefinition rewardDefinition = completedObjectiveSetDefinition.Rewards[rewardDefinitionIndex];

                    if (completedObjectiveSetDefinition.Rewards[rewardDefinitionIndex] is QuestRewardItemDefinition)
                    {
                        this.ProcessReward(completedObjectiveSetDefinition.Rewards[rewardDefinitionIndex] as QuestRewardItemDefinition, currentStepExecutable, variableRepositories, rewardEvaluationEmpire, empires, completedObjectiveSetExecutable, true);
                    }
                    else if (completedObjectiveSetDefinition.Rewards[rewardDefinitionIndex] is QuestPodiumRewardDefinition)
                    {
                        QuestPodiumRewardDefinition definition = completedObjectiveSetDefinition.Rewards[rewardDefinitionIndex] as QuestPodiumRewardDefinition;
                        for (int subindex = 0; subindex < definition.Rewards.Length; subindex++)
                        {
                            QuestRewardItemDefinition rewardItemDefinition = definition.Rewards[subindex];
                            this.ProcessReward(rewardItemDefinition, currentStepExecutable, variableRepositories, rewardEvaluationEmpire, empires, completedObjectiveSetExecutable, true);
                        }
                    }
                }
            }

            // Objective rewards have a chance to be given to every participants.
            // There is no variable repository shared between objectives.
            for (int objectiveIndex = 0; objectiveIndex < completedObjectiveSetExecutable.Objectives.Count; objectiveIndex++)
            {
                QuestObjectiveExecutable objectiveExecutable = completedObjectiveSetExecutable.Objectives[objectiveIndex];

                if (!StaticString.IsNullOrEmpty(objectiveExecutable.ChosenOutcome))
                {
                    QuestObjectiveDefinition objectiveDefinition = currentStepDefinition.GetObjectiveDefinitionByName(objectiveExecutable.Name);
                    QuestOutcomeDefinition outcomeDefinition = objectiveDefinition.GetOutcomeByName(objectiveExecutable.ChosenOutcome);

                    if (outcomeDefinition.Rewards != null)
                    {
                        var variableRepositories = new List<QuestVariableRepository>();
                        variableRepositories.Add(this.questVariableRepository);
                        variableRepositories.Add(currentStepExecutable.QuestVariableRepository);
                        variableRepositories.Add(completedObjectiveSetExecutable.QuestVariableRepository);
                        for (int rewardDefinitionIndex = 0; rewardDefinitionIndex < outcomeDefinition.Rewards.Length; rewardDefinitionIndex++)
                        {
                            QuestRewardDefinition rewardDefinition = outcomeDefinition.Rewards[rewardDefinitionIndex];

                            if (outcomeDefinition.Rewards[rewardDefinitionIndex] is QuestRewardItemDefinition)
                            {
                                this.ProcessReward(outcomeDefinition.Rewards[rewardDefinitionIndex] as QuestRewardItemDefinition, currentStepExecutable, variableRepositories, rewardEvaluationEmpire, empires, completedObjectiveSetExecutable, true);
                            }
                            else if (outcomeDefinition.Rewards[rewardDefinitionIndex] is QuestPodiumRewardDefinition)
                            {
                                QuestPodiumRewardDefinition definition = outcomeDefinition.Rewards[rewardDefinitionIndex] as QuestPodiumRewardDefinition;
                                for (int subindex = 0; subindex < definition.Rewards.Length; subindex++)
                                {
                                    QuestRewardItemDefinition rewardItemDefinition = definition.Rewards[subindex];
                                    this.ProcessReward(rewardItemDefinition, currentStepExecutable, variableRepositories, rewardEvaluationEmpire, empires, completedObjectiveSetExecutable, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        currentStepExecutable.Release();
    }

    /// <summary>
    /// Copies into States the state of each participant's objective set in the current step. Failed
    /// sets are included, so each participant ends up with Completed or Failed. A participant that
    /// is in no valid team fails the assertion.
    /// </summary>
    private void OnQuestFinished()
    {
        QuestStepExecutable currentStepExecutable = this.CurrentStepExecutable;

        for (int participantIndex = 0; participantIndex < Participants.Length; participantIndex++)
        {
            Empire participant = Participants[participantIndex];
            QuestObjectiveSetExecutable completeOrSetForThisUser = null;
            // Here we can't use 'GetObjectiveSetByEmpire' because this method excludes objective sets in failed state.
            // We have to iterate on every objective set instead.
            for (int objectiveSetIndex = 0; objectiveSetIndex < currentStepExecutable.ObjectiveSets.Count; objectiveSetIndex++)
            {
                QuestObjectiveSetExecutable objectiveSet = currentStepExecutable.ObjectiveSets[objectiveSetIndex];

                if (objectiveSet.HasAValidTeam && objectiveSet.Team.ContainsEmpire(participant.Index))
                {
                    completeOrSetForThisUser = objectiveSet;
                    break;
                }
            }
            Game.AssertNotNull(completeOrSetForThisUser);
            States[participantIndex] = completeOrSetForThisUser.State;
        }
    }

    /// <summary>
    /// Evaluates the quest reward and pushes the matching reward instructions
    /// through <see cref="PushInstruction"/>.
    /// </summary>
    private void ProcessReward(QuestRewardItemDefinition rewardItemDefinition, QuestStepExecutable stepExecutable, List<QuestVariableRepository> variableRepositories, Empire defaultEvaluator, Empire[] empires, QuestObjectiveSetExecutable objectiveSetExecutable, bool isObjectiveSetReward = false)
    {
        Game.AssertNotNull(rewardItemDefinition);
        Game.AssertNotNull(stepExecutable);
        Game.AssertNotNull(objectiveSetExecutable);

        Empire[] theempires = null;

        // Set only for set and outcome rewards. Step rewards pass -1 as the objective set index to
        // reward evaluation.
        int objectiveSetIndex = -1;
        if (isObjectiveSetReward)
        {
            objectiveSetIndex = objectiveSetExecutable.Index;
        }

        if (rewardItemDefinition.MinimumParticipation >= 0 || rewardItemDefinition.MinimumRank >= 0)
        {
            List<Empire> theseEmpires = new List<Empire>();

            int[] ranks = new int[empires.Length];
            float[] participations = new float[empires.Length];

            for (int i = 0; i < empires.Length; i++)
            {
                participations[i] = objectiveSetExecutable.CalculateProgressIndicator(empires[i].Index);
                ranks[i] = 0;
            }

            for (int i = 0; i < empires.Length; i++)
            {
                // Each pair is compared once, and the empire with lower participation gains one
                // rank. Equal participation changes neither rank, so tied empires share a rank.
                for (int j = i + 1; j < empires.Length; j++)
                {
                    if (participations[i] > participations[j])
                    {
                        ranks[j]++;
                    }
                    else if (participations[i] < participations[j])
                    {
                        ranks[i]++;
                    }
                }
            }

            for (int i = 0; i < empires.Length; i++)
            {
                int rank = ranks[i];
                float participation = participations[i];
                Empire empire = empires[i];

                // A negative rank or participation, or a negative minimum, turns that filter off.
                // An empire must pass both active filters to be kept.
                if (rank >= 0 && rewardItemDefinition.MinimumRank >= 0 && rank > rewardItemDefinition.MinimumRank) { continue; } // did not rank high enough
                if (participation >= 0 && rewardItemDefinition.MinimumParticipation >= 0 && participation < rewardItemDefinition.MinimumParticipation) { continue; } // did not participate enough

                theseEmpires.Add(empire);
            }

            theempires = theseEmpires.ToArray();
        }
        else
        {
            theempires = empires;
        }

        int[] permittedEmpireIndexes = new int[theempires.Length];
        for (int index = 0; index < theempires.Length; index++)
        {
            permittedEmpireIndexes[index] = theempires[index].Index;
        }

        switch (rewardItemDefinition.EvaluationMethod)
        {
            case QuestRewardItemDefinition.RewardEvaluationMethod.Static:
                {
                    this.PushInstruction(new QuestInstruction_UpdateReward(permittedEmpireIndexes, rewardItemDefinition.Name, QuestReward.State.Owned));
                }
                break;
            case QuestRewardItemDefinition.RewardEvaluationMethod.Dynamic:
                {
                    QuestReward questReward = this.questManagementService.EvaluateReward(this.QuestDefinition, stepExecutable.Name, objectiveSetIndex, rewardItemDefinition, variableRepositories, defaultEvaluator, QuestReward.State.Owned, false);
                    if (questReward != null)
                    {
                        this.PushInstruction(new QuestInstruction_AddRewards(permittedEmpireIndexes, new[] { questReward }));
                    }
                }
                break;
            case QuestRewardItemDefinition.RewardEvaluationMethod.DynamicWithWinner:
                {
                    for (int empireIndex = 0; empireIndex < theempires.Length; empireIndex++)
                    {
                        Empire rewardEvaluationEmpire = theempires[empireIndex];
                        QuestReward questReward = this.questManagementService.EvaluateReward(this.QuestDefinition, stepExecutable.Name, objectiveSetIndex, rewardItemDefinition, variableRepositories, rewardEvaluationEmpire, QuestReward.State.Owned, false);
                        if (questReward != null)
                        {
                            this.PushInstruction(new QuestInstruction_AddRewards(new[] { rewardEvaluationEmpire.Index }, new[] { questReward }));
                        }
                    }
                }
                break;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Picks one weighted trigger set by walking the sets and subtracting each weight from a random
    /// value in [0, TriggerSetsWeight). For example, with weights [3, 1] and a total of 4, values 0
    /// to 2 select the first set and 3 selects the second. Quest triggers are cloned and queued. A
    /// step trigger sets nextStepName unless another one already did, in which case the first one
    /// is kept and a warning is logged.
    /// </summary>
    private void ProcessOutcomeTriggers(QuestOutcomeDefinition outcome)
    {
        Game.AssertNotNull(outcome);
        if (outcome.TriggerSets != null && outcome.TriggerSets.Length > 0)
        {
            QuestOutcomeDefinition.QuestWeightedTriggers chosenTriggers = null;

            int randomValue = UnityEngine.Random.Range(0, outcome.TriggerSetsWeight);
            for (int indexTrigger = 0; indexTrigger < outcome.TriggerSets.Length; indexTrigger++)
            {
                QuestOutcomeDefinition.QuestWeightedTriggers weightedTrigger = outcome.TriggerSets[indexTrigger];
                if (randomValue < weightedTrigger.Weight)
                {
                    chosenTriggers = weightedTrigger;
                    break;
                }
                else
                {
                    randomValue -= weightedTrigger.Weight;
                }
            }
            Game.AssertNotNull(chosenTriggers);

            if (chosenTriggers.Triggers != null)
            {
                for (int indexTrigger = 0; indexTrigger < chosenTriggers.Triggers.Length; ++indexTrigger)
                {
                    QuestTrigger trigger = chosenTriggers.Triggers[indexTrigger];
                    QuestQuestTrigger questTrigger = trigger as QuestQuestTrigger;
                    QuestStepTrigger stepTrigger = trigger as QuestStepTrigger;
                    if (questTrigger != null)
                    {
                        // evaluate the trigger dynamic context (trigger participants, teams)
                        QuestQuestTrigger executableQuestTrigger = questTrigger.Clone() as QuestQuestTrigger;
                        if (!string.IsNullOrEmpty(executableQuestTrigger.Context.ParticipantsVarName))
                        {
                            QuestVariable participantsvar = this.RetrieveQuestVariableByName(executableQuestTrigger.Context.ParticipantsVarName);
                            IEnumerable<Empire> empires;
                            if (participantsvar != null && participantsvar.TryGetEnumerableValue<Empire>(out empires))
                            {
                                executableQuestTrigger.Context.Participants = empires.ToArray();
                            }
                        }
                        // Team members come from the variables named by MembersVarName. These team
                        // objects belong to the cloned trigger's distribution, not to this quest's
                        // own teams.
                        QuestTriggeringContextMulti multi = executableQuestTrigger.Context as QuestTriggeringContextMulti;
                        if (multi != null && multi.Distribution.Teams != null)
                        {
                            for (int index = 0; index < multi.Distribution.Teams.Length; index++)
                            {
                                QuestTeam questTeam = multi.Distribution.Teams[index];
                                if (!string.IsNullOrEmpty(questTeam.MembersVarName))
                                {
                                    QuestVariable participantsvar = this.RetrieveQuestVariableByName(questTeam.MembersVarName);
                                    IEnumerable<Empire> empires;
                                    if (participantsvar != null && participantsvar.TryGetEnumerableValue<Empire>(out empires))
                                    {
                                        questTeam.Members = empires.ToArray();
                                    }
                                }
                            }
                        }
                        this.PendingQuestTriggers.Enqueue(executableQuestTrigger);
                    }

                    if (stepTrigger != null)
                    {
                        if (!StaticString.IsNullOrEmpty(this.nextStepName))
                        {
                            Quest.LogWarning("[Quests] in quest {0}, step {1}, two outcomes with unconsistent steps {2} and {3} were triggered. step {2} was kept.", this.QuestDefinition.Name, this.CurrentStepName, this.nextStepName, stepTrigger.StepToTrigger);
                        }
                        else
                        {
                            this.nextStepName = stepTrigger.StepToTrigger;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the context entity when the repository removes it. contextGUID is kept, so ContextGUID
    /// still reports the removed entity's GUID.
    /// </summary>
    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        if (this.Context != null && e.Action == GameEntityRepositoryChangeAction.Remove && e.GameEntityGuid == this.ContextGUID)
        {
            this.Context = null;
        }
    }
    #endregion
}
