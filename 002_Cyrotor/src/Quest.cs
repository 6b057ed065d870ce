/*
 * Holds one empire's runtime state for a quest built from a QuestDefinition: its steps keyed by
 * name, the ordered step history whose last entry is the current step, string and integer
 * variables, visibility flags and start and completion turns. Queries about rank, participation,
 * team mates and winners go through GetCurrentStep and the objective set that step marks as this
 * participant's own. Cross-empire lookups ask IQuestManagementService for every quest sharing the
 * same QuestInstanceID. Rewards and action descriptions are attached to steps or objective sets
 * after construction, and LogAction raises LogChanged for non-preview actions. Save data goes
 * through SerializeAttributes and SerializeElements, with version 1 adding the GUI element name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using JetBrains.Annotations;
using UnityEngine;

[SerializationVersion(1)]
public class Quest : ISerializable, IGameEntity, ICategoryProvider
{
    private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.RuntimeAI;

    /// <summary>
    /// Empire tag read by FindMetaplotState; when both lost tags are present, this one decides the
    /// state.
    /// </summary>
    public static readonly StaticString MetaplotLostBackTag = "MetaplotLostBack";

    public static readonly StaticString MetaplotLostNotBackTag = "MetaplotLostNotBack";

    /// <summary>
    /// Checked only when one of the two lost tags is present, and then sets the success flag.
    /// </summary>
    public static readonly StaticString MetaplotWon = "MetaplotWon";

    /// <summary>
    /// Format pattern with a single {0} placeholder.
    /// </summary>
    public static readonly StaticString ProgressionNameFormat = "$Progression_{0}";

    public static readonly StaticString ProgressionEndNameFormat = "$ProgressionEnd_{0}";

    public static readonly StaticString PersonalProgressionNameFormat = "$PersonalProgression_{0}";

    /// <summary>
    /// Lazily built view over the values of steps, created on the first read of ReadOnlySteps and
    /// kept from then on; it is not rebuilt when steps is replaced or changed.
    /// </summary>
    private ReadOnlyCollection<QuestStep> readOnlySteps;

    /// <summary>
    /// Steps keyed by their Name, filled from the definition by the full constructor and replaced
    /// as a whole when SerializeElements loads saved data.
    /// </summary>
    private Dictionary<StaticString, QuestStep> steps = new Dictionary<StaticString, QuestStep>();

    /// <summary>
    /// Prepares an empty quest for loading: collections exist so the serializer has targets, and -1
    /// marks EmpireIndex and both turns as not set. AutomaticVisible stays false, so Visible is
    /// false until it is set.
    /// </summary>
    public Quest()
    {
        this.EmpireIndex = -1;
        this.GUID = (GameEntityGUID)0UL;
        this.QuestInstanceID = 0UL;
        this.IntVariables = new Dictionary<StaticString, int>();
        this.StringVariables = new Dictionary<string, string>();
        this.State = QuestState.NotStarted;
        this.StepHistory = new List<StaticString>();
        this.TurnWhenStarted = -1;
        this.TurnWhenCompleted = -1;
        this.ManualVisible = true;
        this.IsParticipantActive = true;
    }

    /// <summary>
    /// Builds a fresh quest for empire 0 with one QuestStep per step definition. Two step
    /// definitions with the same name make Dictionary.Add throw ArgumentException. The definition
    /// and its Steps array are expected to be non-null, as asserted first.
    /// </summary>
    public Quest(GameEntityGUID questGUID, QuestDefinition questDefinition, StaticString guiElementName, ulong questInstanceID, GameEntityGUID contextGUID) : this()
    {
        Game.AssertNotNull(questDefinition);
        Game.AssertNotNull(questDefinition.Steps);
        this.EmpireIndex = 0;
        this.GUID = questGUID;
        this.QuestDefinition = questDefinition;
        this.GuiElementName = guiElementName;
        this.QuestInstanceID = questInstanceID;
        this.ContextGUID = contextGUID;
        for (int i = 0; i < this.QuestDefinition.Steps.Length; i++)
        {
            QuestStepDefinition questStepDefinition = this.QuestDefinition.Steps[i];
            QuestStep value = new QuestStep(questStepDefinition);
            this.steps.Add(value.Name, value);
        }

        this.ManualVisible = true;
        this.AutomaticVisible = true;
        this.IsParticipantActive = true;
    }

    /// <summary>
    /// Raised by LogAction only, and only for descriptions that are not previews.
    /// </summary>
    public event OnQuestLogChangedDelegate LogChanged;

    /// <summary>
    /// Raised only when NotifyQuestUpdated is called.
    /// </summary>
    public event QuestUpdated OnQuestUpdated;

    public int EmpireIndex { get; set; }

    public GameEntityGUID GUID { get; private set; }

    public ulong QuestInstanceID { get; private set; }

    public GameEntityGUID ContextGUID { get; private set; }

    public QuestDefinition QuestDefinition { get; set; }

    public StaticString GuiElementName { get; private set; }

    /// <summary>
    /// Names of entered steps in order; the last entry is the current step, and an empty list means
    /// there is no current step.
    /// </summary>
    public List<StaticString> StepHistory { get; private set; }

    public QuestState State { get; set; }

    public Dictionary<StaticString, int> IntVariables { get; private set; }

    public Dictionary<string, string> StringVariables { get; private set; }

    public int TurnWhenCompleted { get; set; }

    public int TurnWhenStarted { get; set; }

    /// <summary>
    /// Falls back to an empty name while no definition is attached, as after the default
    /// constructor before loading.
    /// </summary>
    public StaticString Name
    {
        get
        {
            if (this.QuestDefinition != null)
            {
                return this.QuestDefinition.Name;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Same empty fallback as Name.
    /// </summary>
    public StaticString Category
    {
        get
        {
            if (this.QuestDefinition != null)
            {
                return this.QuestDefinition.Category;
            }

            return string.Empty;
        }
    }

    public StaticString SubCategory
    {
        get
        {
            if (this.QuestDefinition != null)
            {
                return this.QuestDefinition.SubCategory;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Lists the steps in the dictionary's enumeration order. UpdateReward, HasAnyOngoingActions
    /// and GetFirstStepChoiceIndex walk steps through this index-based view.
    /// </summary>
    public ReadOnlyCollection<QuestStep> ReadOnlySteps
    {
        get
        {
            if (this.readOnlySteps == null)
            {
                List<QuestStep> orderedSteps = new List<QuestStep>();
                foreach (KeyValuePair<StaticString, QuestStep> stepEntry in this.steps)
                {
                    orderedSteps.Add(stepEntry.Value);
                }

                this.readOnlySteps = orderedSteps.AsReadOnly();
            }

            return this.readOnlySteps;
        }
    }

    /// <summary>
    /// A quest shows only when both flags are true; only ManualVisible is saved, under the element
    /// name Visible.
    /// </summary>
    public bool Visible
    {
        get
        {
            return this.AutomaticVisible && this.ManualVisible;
        }
    }

    public bool AutomaticVisible { get; set; }

    public bool ManualVisible { get; set; }

    public bool IsParticipantActive { get; set; }

    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition)
    {
        if (!condition)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    [ContractAnnotation("halt <=")]
    public static void Assert(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
    }

    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition, string format, params object[] args)
    {
        if (!condition)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    [ContractAnnotation("halt <= objectReference: null")]
    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            StackTrace stackTrace = new StackTrace(1, true);
        }
    }

    /// <summary>
    /// StackTrace(1, true) skips this method's own frame and keeps file and line data, so the
    /// logged frames start at the caller; the message goes out under the RuntimeAI flag.
    /// </summary>
    public static void Log(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Log, Diagnostics.Flags.RuntimeAI, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Same capture and routing as Log, at error level.
    /// </summary>
    public static void LogError(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Error, Diagnostics.Flags.RuntimeAI, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Passes the exception straight to Diagnostics without capturing a stack trace here.
    /// </summary>
    public static void LogException(Exception exception)
    {
        Diagnostics.LogException(Diagnostics.Flags.RuntimeAI, exception);
    }

    /// <summary>
    /// Same capture and routing as Log, at warning level.
    /// </summary>
    public static void LogWarning(string format, params object[] args)
    {
        StackTrace stackTrace = new StackTrace(1, true);
        Diagnostics.LogInternal(LogType.Warning, Diagnostics.Flags.RuntimeAI, string.Format(format, args), stackTrace.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Reads the empire's simulation tags. If either lost tag is present, LostBack wins when both
    /// are there, and success tells whether MetaplotWon is also set; for example, tags
    /// {MetaplotLostNotBack, MetaplotWon} give LostNotBack and true. With neither lost tag the
    /// state is Unfinished and success is false, even when MetaplotWon is present.
    /// </summary>
    public static void FindMetaplotState(Empire empire, out MetaplotState state, out bool success)
    {
        Tags tags = empire.SimulationObject.Tags;
        bool hasLostBackTag = tags.Contains(Quest.MetaplotLostBackTag);
        bool hasLostNotBackTag = tags.Contains(Quest.MetaplotLostNotBackTag);
        if (hasLostBackTag || hasLostNotBackTag)
        {
            state = (hasLostBackTag ? MetaplotState.LostBack : MetaplotState.LostNotBack);
            success = tags.Contains(Quest.MetaplotWon);
        }
        else
        {
            state = MetaplotState.Unfinished;
            success = false;
        }
    }

    public QuestType GetQuestType()
    {
        return this.QuestDefinition.GetQuestType();
    }

    /// <summary>
    /// For a quest whose triggering context is Multi, returns every quest that the management
    /// service reports for this QuestInstanceID. Otherwise, or when the service is unavailable, it
    /// returns an array holding only this quest.
    /// </summary>
    public Quest[] GetAllParticipantQuests()
    {
        if (this.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi)
        {
            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
            if (questManagementService != null)
            {
                List<Quest> participantQuests = questManagementService.GetQuestsByInstanceId(this.QuestInstanceID);
                return participantQuests.ToArray();
            }
        }

        return new Quest[]
        {
            this
        };
    }

    /// <summary>
    /// Cooperative quests treat all participants as team mates. Coopetitive quests keep only
    /// participants whose current step's own objective set has the same Index as this quest's. Any
    /// other type, or a missing own set or service, yields only this quest.
    /// </summary>
    public Quest[] GetTeamMatesQuests()
    {
        QuestType questType = this.GetQuestType();
        switch (questType)
        {
            case QuestType.Cooperative:
                return this.GetAllParticipantQuests();
            case QuestType.Coopetitive:
                {
                    QuestObjectiveSet ownObjectiveSet = this.GetCurrentStep().GetOwnObjectiveSet();
                    if (ownObjectiveSet != null)
                    {
                        IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
                        if (questManagementService != null)
                        {
                            List<Quest> teamMateQuests = questManagementService.GetQuestsByInstanceId(this.QuestInstanceID);
                            // Walks backwards so RemoveAt does not shift entries still to be
                            // visited. For example, own index 1 against participant indices [1, 0,
                            // 1] keeps the first and third.
                            for (int i = teamMateQuests.Count - 1; i >= 0; i--)
                            {
                                Quest quest = teamMateQuests[i];
                                QuestObjectiveSet participantObjectiveSet = quest.GetCurrentStep().GetOwnObjectiveSet();
                                if (participantObjectiveSet == null || ownObjectiveSet.Index != participantObjectiveSet.Index)
                                {
                                    teamMateQuests.RemoveAt(i);
                                }
                            }

                            return teamMateQuests.ToArray();
                        }
                    }

                    break;
                }
        }

        return new Quest[]
        {
            this
    };
    }

    /// <summary>
    /// Filters the quests sharing this QuestInstanceID down to those in state Completed, which may
    /// give an empty array. If the service returns null, it logs a warning and falls back to this
    /// quest alone; with no service it returns this quest without a warning.
    /// </summary>
    public Quest[] GetWinners()
    {
        IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
        if (questManagementService != null)
        {
            List<Quest> quests = questManagementService.GetQuestsByInstanceId(this.QuestInstanceID);
            if (quests != null)
            {
                for (int i = quests.Count - 1; i >= 0; i--)
                {
                    Quest quest = quests[i];
                    if (quest.State != QuestState.Completed)
                    {
                        quests.RemoveAt(i);
                    }
                }

                return quests.ToArray();
            }
            Game.LogWarning("No Quest found for QuestInstanceID {0} ({1} - Empire #{2})?", new object[]
            {
                this.QuestInstanceID,
                this.QuestDefinition.Name,
                this.EmpireIndex
            });
        }

        return new Quest[]
        {
            this
        };
    }

    /// <summary>
    /// Uses the given step, or else the current one, and returns the Rank of the objective set that
    /// step marks as this participant's own. Returns -1 when there is no step or no own set, which
    /// includes an empty StepHistory.
    /// </summary>
    public int GetRank(QuestStep step = null)
    {
        QuestStep questStep = step;
        if (questStep == null && this.StepHistory != null)
        {
            questStep = this.GetCurrentStep();
        }

        if (questStep != null)
        {
            QuestObjectiveSet ownObjectiveSet = questStep.GetOwnObjectiveSet();
            if (ownObjectiveSet != null)
            {
                return ownObjectiveSet.Rank;
            }
        }

        return -1;
    }

    /// <summary>
    /// Same lookup as GetRank but reads Participation, with -1 as the not-found value; the current
    /// step is resolved inline from the last StepHistory entry.
    /// </summary>
    public float GetParticipation(QuestStep step = null)
    {
        QuestStep questStep = step;
        if (questStep == null && this.StepHistory != null && this.StepHistory.Count > 0)
        {
            questStep = this.GetStepByName(this.StepHistory[this.StepHistory.Count - 1]);
        }

        if (questStep != null)
        {
            QuestObjectiveSet ownObjectiveSet = questStep.GetOwnObjectiveSet();
            if (ownObjectiveSet != null)
            {
                return ownObjectiveSet.Participation;
            }
        }

        return -1f;
    }

    /// <summary>
    /// Takes the team name from the first winner's current own objective set, or StaticString.Empty
    /// when there are no winners. Because GetWinners falls back to this quest when no list is
    /// found, the result can then be this quest's own team.
    /// </summary>
    public StaticString GetWinnerTeam()
    {
        Quest[] winners = this.GetWinners();
        if (winners != null && winners.Length > 0)
        {
            return winners[0].GetCurrentStep().GetOwnObjectiveSet().TeamName;
        }

        return StaticString.Empty;
    }

    /// <summary>
    /// The instance id is stored under the key QuestInstanceGUID. Changing any key string here
    /// means values saved under the old key no longer match.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.QuestInstanceID = serializer.SerializeAttribute<ulong>("QuestInstanceGUID", this.QuestInstanceID);
        this.ContextGUID = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", this.ContextGUID);
        this.State = serializer.SerializeAttribute<QuestState>("State", this.State);
        this.TurnWhenCompleted = serializer.SerializeAttribute<int>("TurnWhenCompleted", this.TurnWhenCompleted);
        this.TurnWhenStarted = serializer.SerializeAttribute<int>("TurnWhenStarted", this.TurnWhenStarted);
    }

    /// <summary>
    /// Each assignment takes back the serializer's result, so the same code serves both loading and
    /// saving. The definition is stored as a reference resolved against the QuestDefinition
    /// database, and the steps dictionary is replaced as a whole.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.QuestDefinition = (QuestDefinition)serializer.SerializeElement<DatabaseElementSerializer<QuestDefinition>>("QuestDefinition", new DatabaseElementSerializer<QuestDefinition>(this.QuestDefinition, Databases.GetDatabase<QuestDefinition>(false)));
        this.StepHistory = serializer.SerializeElement<StaticString>("StepHistory", this.StepHistory);
        this.IntVariables = serializer.SerializeElement<StaticString, int>("QuestVariables", this.IntVariables);
        this.StringVariables = serializer.SerializeElement<string, string>("LocalizationVariables", this.StringVariables);
        this.steps = serializer.SerializeElement<StaticString, QuestStep>("Steps", this.steps);
        this.ManualVisible = serializer.SerializeElement<bool>("Visible", this.ManualVisible);
        this.IsParticipantActive = serializer.SerializeElement<bool>("IsParticipantActive", this.IsParticipantActive);
        // Version 0 data has no GuiElementName element, so the definition's Name is used instead;
        // with no resolved definition the field keeps its current value.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1U)
        {
            this.GuiElementName = serializer.SerializeElement<StaticString>("GuiElementName", this.GuiElementName);
        }
        else
        {
            if (this.QuestDefinition != null)
            {
                this.GuiElementName = this.QuestDefinition.Name;
            }
        }

        // A saved quest is expected to have started; NotStarted is only reported as an error, and
        // loading goes on.
        if (this.State == QuestState.NotStarted)
        {
            Quest.LogError("[Quests] Quest #{0} ({1}) was serialized as not started, which should never happen. Has a quest order failed ?", new object[]
            {
                this.QuestInstanceID,
                this.QuestDefinition.Name
            });
        }
    }

    public void Load()
    {
    }

    public void Release()
    {
    }

    /// <summary>
    /// Attaches each reward to the step named by its StepName: a non-negative ObjectiveSetIndex
    /// targets that objective set of the step, and a negative one targets the step itself. A reward
    /// naming an unknown step is logged and skipped, and the remaining rewards are still processed.
    /// </summary>
    public void AddRewards(QuestReward[] questRewards)
    {
		for (int i = 0; i < questRewards.Length; i++)
		{
			QuestReward questReward = questRewards[i];
			QuestStep stepByName = this.GetStepByName(questReward.StepName);
			if (stepByName == null)
			{
				Quest.LogError("[Quests] quest {0} : step {1} referenced by reward {2} does not exist!", new object[]
				{
					this.QuestDefinition.Name,
					questReward.StepName,
					questReward.ToString()
				});
			}
			else if (questReward.ObjectiveSetIndex >= 0)
			{
				// An index at or past the length of the step's ObjectiveSets array throws
				// IndexOutOfRangeException.
				QuestObjectiveSet questObjectiveSet = stepByName.ObjectiveSets[questReward.ObjectiveSetIndex];
				questObjectiveSet.Rewards.Add(questReward);
			}
			else
			{
				stepByName.Rewards.Add(questReward);
			}
		}
	}

    /// <summary>
    /// Sets the state of the first reward with this name. It searches steps in ReadOnlySteps order
    /// and, within a step, checks the step's own rewards before those of its objective sets. Later
    /// rewards with the same name are left unchanged, and an error is logged when none matches.
    /// </summary>
    public void UpdateReward(StaticString rewardName, QuestReward.State state)
    {
		for (int i = 0; i < this.ReadOnlySteps.Count; i++)
		{
			QuestStep questStep = this.ReadOnlySteps[i];
			if (questStep.Rewards != null)
			{
				for (int j = 0; j < questStep.Rewards.Count; j++)
				{
					QuestReward questReward = questStep.Rewards[j];
					if (questReward.Name == rewardName)
					{
						questReward.RewardState = state;
						return;
					}
				}
			}

			for (int k = 0; k < questStep.ObjectiveSets.Length; k++)
			{
				QuestObjectiveSet questObjectiveSet = questStep.ObjectiveSets[k];
				if (questObjectiveSet.Rewards != null)
				{
					for (int l = 0; l < questObjectiveSet.Rewards.Count; l++)
					{
						QuestReward objectiveSetReward = questObjectiveSet.Rewards[l];
						if (objectiveSetReward.Name == rewardName)
						{
							objectiveSetReward.RewardState = state;
							return;
						}
					}
				}
			}
		}

		// The format puts the reward name at {1} and the quest name at {0}, matching the argument
		// order.
		Quest.LogError("[Quests] Could not find reward named {1} in quest {0}", new object[]
		{
			this.Name,
			rewardName
		});
	}

    /// <summary>
    /// Builds the full filtered marker list just to test whether it is empty.
    /// </summary>
    public bool HasMarkers(QuestStep step)
    {
        return this.GetMarkers(step).Count > 0;
    }

    /// <summary>
    /// Asks the service for all markers of this quest instance and empire, then keeps those whose
    /// StepName equals the step's Name. The service must be available and step must not be null.
    /// </summary>
    public List<QuestMarker> GetMarkers(QuestStep step)
    {
        List<QuestMarker> stepMarkers = new List<QuestMarker>();
        IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
        foreach (QuestMarker questMarker in questManagementService.GetMarkers(this.QuestInstanceID, this.EmpireIndex))
        {
            if (questMarker.StepName.Equals(step.Name))
            {
                stepMarkers.Add(questMarker);
            }
        }

        return stepMarkers;
    }

    /// <summary>
    /// The last StepHistory entry names the current step. Returns null when the history is empty or
    /// when that name is not among the steps.
    /// </summary>
    public QuestStep GetCurrentStep()
    {
        if (this.StepHistory.Count > 0)
        {
            return this.GetStepByName(this.StepHistory[this.StepHistory.Count - 1]);
        }

        return null;
    }

    /// <summary>
    /// Looks only at the first entry of ReadOnlySteps, which follows the dictionary's enumeration
    /// order. Returns its ChosenObjectiveSetIndex if that step has a choice, and -1 otherwise. A
    /// quest with no steps makes the indexer throw ArgumentOutOfRangeException.
    /// </summary>
    public int GetFirstStepChoiceIndex()
    {
        QuestStep questStep = this.ReadOnlySteps[0];
        bool hasChoice = questStep.HasChoice();
        int result;
        if (hasChoice)
        {
            result = questStep.ChosenObjectiveSetIndex;
        }
        else
        {
            result = -1;
        }
        return result;
    }

    /// <summary>
    /// Returns the first match over all steps, in dictionary enumeration order, or null when no
    /// step has it.
    /// </summary>
    public QuestObjective GetObjectiveByName(StaticString objectiveName)
    {
        foreach (QuestStep questStep in this.steps.Values)
        {
            QuestObjective objectiveByName = questStep.GetObjectiveByName(objectiveName);
            if (objectiveByName != null)
            {
                return objectiveByName;
            }
        }

        return null;
    }

    /// <summary>
    /// An unknown name yields null rather than an exception.
    /// </summary>
    public QuestStep GetStepByName(StaticString stepName)
    {
        QuestStep result;
        if (!this.steps.TryGetValue(stepName, out result))
        {
            result = null;
        }

        return result;
    }

    public bool IsInChoice()
    {
        QuestStep currentStep = this.GetCurrentStep();
        return currentStep != null && currentStep.IsInChoice();
    }

    /// <summary>
    /// True only when the current step is in a choice and that choice is forced.
    /// </summary>
    public bool IsInForcedChoice()
    {
        QuestStep currentStep = this.GetCurrentStep();
        return currentStep != null && currentStep.IsInChoice() && currentStep.ForcedChoice;
    }

    public bool IsWaitingForUserChoice()
    {
        QuestStep currentStep = this.GetCurrentStep();
        return currentStep != null && currentStep.IsWaitingForUserChoice();
    }

    /// <summary>
    /// Subscribers run synchronously on the calling thread before this returns.
    /// </summary>
    public void NotifyQuestUpdated()
    {
        if (this.OnQuestUpdated != null)
        {
            this.OnQuestUpdated(this);
        }
    }

    /// <summary>
    /// If the text is a localization key, it is localized first. Then each quest string variable's
    /// value is localized and substituted for its key through Cyrotor.String.Replace. Null or empty
    /// input gives an empty string. The substitution map is built fresh on each call, so
    /// StringVariables itself is not modified.
    /// </summary>
    public string Localize(string stringToLocalize)
    {
        bool isEmpty = string.IsNullOrEmpty(stringToLocalize);
        string result;
        if (isEmpty)
        {
            result = string.Empty;
        }
        else
        {
            if (Gui.IsLocalizationKey(stringToLocalize))
            {
                stringToLocalize = Gui.Localize(stringToLocalize);
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> stringVariable in this.StringVariables)
            {
                dictionary.Add(stringVariable.Key, Gui.Localize(stringVariable.Value));
            }

            string str;
            Cyrotor.String.Replace(stringToLocalize, dictionary, out str);
            result = str;
        }

        return result;
    }

    /// <summary>
    /// Works like Localize(string), but each substituted variable value is also wrapped by
    /// Gui.ColorizeText in the given color; the surrounding text is not colored.
    /// </summary>
    public string Localize(string stringToLocalize, Color color)
    {
        bool isEmpty = string.IsNullOrEmpty(stringToLocalize);
        string result;
        if (isEmpty)
        {
            result = string.Empty;
        }
        else
        {
            if (Gui.IsLocalizationKey(stringToLocalize))
            {
                stringToLocalize = Gui.Localize(stringToLocalize);
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> stringVariable in this.StringVariables)
            {
                dictionary.Add(stringVariable.Key, Gui.ColorizeText(Gui.Localize(stringVariable.Value), color));
            }

            string str;
            Cyrotor.String.Replace(stringToLocalize, dictionary, out str);
            result = str;
        }

        return result;
    }

    /// <summary>
    /// For example, empire 2 with a quest named X gives "Empire 2's X".
    /// </summary>
    public override string ToString()
    {
        return "Empire " + this.EmpireIndex + "'s " + this.Name;
    }

    /// <summary>
    /// Preview descriptions go to StartActionsPreview, on the objective set when objectiveSetIndex
    /// is non-negative and on the step otherwise, and raise no event. Other descriptions are
    /// appended to the step's ActionLog and raise LogChanged. The step name must exist among the
    /// steps, as asserted.
    /// </summary>
    public void LogAction(QuestActionDescription description, StaticString stepName, int objectiveSetIndex)
    {
        QuestStep stepByName = this.GetStepByName(stepName);
        Game.AssertNotNull(stepByName);
        if (description.IsPreview)
        {
            if (objectiveSetIndex >= 0)
            {
                stepByName.ObjectiveSets[objectiveSetIndex].StartActionsPreview.Add(description);
            }
            else
            {
                stepByName.StartActionsPreview.Add(description);
            }
        }
        else
        {
            stepByName.ActionLog.Add(description);
            if (this.LogChanged != null)
            {
                this.LogChanged(this);
            }
        }
    }

    /// <summary>
    /// Scans every step's ActionLog, skipping null entries, and stops at the first description
    /// whose IsOnGoing is true; preview lists are not examined.
    /// </summary>
    public bool HasAnyOngoingActions()
    {
        for (int i = 0; i < this.ReadOnlySteps.Count; i++)
        {
            QuestStep questStep = this.ReadOnlySteps[i];
            if (questStep.ActionLog != null)
            {
                for (int j = 0; j < questStep.ActionLog.Count; j++)
                {
                    QuestActionDescription questActionDescription = questStep.ActionLog[j];
                    if (questActionDescription != null && questActionDescription.IsOnGoing())
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Result of FindMetaplotState; it has no won value, because success is reported through a
    /// separate out parameter.
    /// </summary>
    public enum MetaplotState
    {
        Unfinished,
        LostBack,
        LostNotBack
    }

    public delegate void OnQuestLogChangedDelegate(Quest quest);

    public delegate void QuestUpdated(Quest quest);
}
