/*
 * Runtime counterpart of a quest step. The constructor gives every participant the default choice,
 * builds objective sets, clones the definition's start actions and creates an empty variable
 * repository. A free-for-all quest gets one set per participant, all from the definition's first
 * set and each bound to that participant's team; otherwise there is one set per defined set.
 * Initialize runs the step's start, Load rebuilds it after deserialization, and Release tears it
 * down once. Both Initialize and Load set context.CurrentStepName to this step while they run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestStepExecutable : ISerializable
{
	public class StepExecutableChoiceData : ISerializable
	{
		/// <summary>
		/// Keyed by empire index; the constructor fills each value with the definition's default
		/// choice index.
		/// </summary>
		public Dictionary<int, int> ChosenObjectiveSetIndexes { get; set; }

		public bool IsVote { get; set; }

		public StepExecutableChoiceData()
		{
		}

		public StepExecutableChoiceData(bool isVote)
		{
			ChosenObjectiveSetIndexes = new Dictionary<int, int>();
			IsVote = isVote;
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			IsVote = serializer.SerializeAttribute("IsVote", IsVote);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			ChosenObjectiveSetIndexes = serializer.SerializeElement("ChoiceIndexes", ChosenObjectiveSetIndexes);
		}
	}

	private List<QuestObjectiveSetExecutable> objectiveSets;

	/// <summary>
	/// Created on first read of ObjectiveSets as a view over the list instance held at that moment.
	/// </summary>
	private ReadOnlyCollection<QuestObjectiveSetExecutable> objectiveSetsReadOnly;

	/// <summary>
	/// Makes Release run once and makes Load return at once; it is serialized, so a released step
	/// stays inert after reload.
	/// </summary>
	private bool released;

	public StepExecutableChoiceData ChoiceData { get; private set; }

	public List<QuestVariable> QuestVariables
	{
		get
		{
			if (QuestVariableRepository != null)
			{
				return QuestVariableRepository.QuestVariables;
			}
			return null;
		}
	}

	public QuestVariableRepositoryExtended QuestVariableRepository { get; private set; }

	public StaticString Name { get; private set; }

	public QuestExecutionTreeAction[] StartActions { get; private set; }

	public ReadOnlyCollection<QuestObjectiveSetExecutable> ObjectiveSets
	{
		get
		{
			if (objectiveSetsReadOnly == null)
			{
				objectiveSetsReadOnly = objectiveSets.AsReadOnly();
			}
			return objectiveSetsReadOnly;
		}
	}

	public QuestStepExecutableState StepState { get; set; }

	private bool IsValid { get; set; }

	/// <summary>
	/// Used by deserialization; the list starts non-null so ObjectiveSets works before data is read
	/// in.
	/// </summary>
	public QuestStepExecutable()
	{
		objectiveSets = new List<QuestObjectiveSetExecutable>();
		StepState = QuestStepExecutableState.NotStarted;
		ChoiceData = null;
		released = false;
	}

	public QuestStepExecutable(QuestStepDefinition definition, IQuestInitializationContext context)
		: this()
	{
		Name = definition.Name;
		if (definition.Choice != null)
		{
			ChoiceData = new StepExecutableChoiceData(definition.Choice.IsVote);
			for (int i = 0; i < context.Participants.Length; i++)
			{
				ChoiceData.ChosenObjectiveSetIndexes[context.Participants[i].Index] = definition.Choice.DefaultChoiceIndex;
			}
		}
		if (context.QuestDefinition.FreeForAll)
		{
			for (int j = 0; j < context.Participants.Length; j++)
			{
				string teamNameForFreeForAllObjectiveSet = QuestDefinition.GetTeamNameForFreeForAllObjectiveSet(context.Participants[j].Index);
				QuestTeam teamByName = context.GetTeamByName((StaticString)teamNameForFreeForAllObjectiveSet);
				Game.AssertNotNull(teamByName);
				// Every free-for-all set reuses definition set 0 and passes index 0, differing
				// only in its team.
				QuestObjectiveSetExecutable item = new QuestObjectiveSetExecutable(definition.ObjectiveSets[0], 0, teamByName);
				objectiveSets.Add(item);
			}
		}
		else
		{
			for (int k = 0; k < definition.ObjectiveSets.Length; k++)
			{
				QuestObjectiveSetDefinition arg = definition.ObjectiveSets[k];
				QuestTeam setTeam = context.GetTeamByName(arg.TeamName);
				// k records the set's position in the definition; the team is looked up by the
				// set's TeamName.
				QuestObjectiveSetExecutable teamObjectiveSet = new QuestObjectiveSetExecutable(definition.ObjectiveSets[k], k, setTeam);
				objectiveSets.Add(teamObjectiveSet);
			}
		}
		if (definition.StartActions != null)
		{
			QuestExecutionTreeAction[] startActions = new QuestExecutionTreeAction[definition.StartActions.Actions.Length];
			for (int l = 0; l < definition.StartActions.Actions.Length; l++)
			{
				// Cloned so that Initialize and Release below act on copies held by this step; a
				// clone of another type becomes null and trips the assert.
				QuestExecutionTreeAction questExecutionTreeAction = definition.StartActions.Actions[l].Clone() as QuestExecutionTreeAction;
				Game.AssertNotNull(questExecutionTreeAction);
				startActions[l] = questExecutionTreeAction;
			}
			StartActions = startActions;
		}
		else
		{
			// An empty array lets Initialize, Load and Release loop without null checks.
			StartActions = new QuestExecutionTreeAction[0];
		}
		QuestVariableRepository = new QuestVariableRepositoryExtended();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Name = serializer.SerializeAttribute("Name", Name);
		StepState = serializer.SerializeAttribute("StepState", StepState);
		released = serializer.SerializeAttribute("Released", released);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Start actions are written only on session saves, with their type names so the concrete
		// action types can be recreated.
		StartActions = serializer.SerializeElement("StartActions", StartActions, SerializationOption.SerializeTypeName | SerializationOption.StoreOnlyOnSessionSaving);
		objectiveSets = serializer.SerializeElement("ObjectiveSets", objectiveSets);
		ChoiceData = serializer.SerializeElement("ChoiceData", ChoiceData);
		QuestVariableRepository = serializer.SerializeElement("QuestVariableRepository", QuestVariableRepository);
	}

	public void Initialize(IQuestInitializationContext context)
	{
		context.CurrentStepName = Name;
		for (int i = 0; i < StartActions.Length; i++)
		{
			QuestExecutionTreeAction questExecutionTreeAction = StartActions[i];
			Game.AssertNotNull(questExecutionTreeAction);
			// The result of Initialize is ignored here, whereas Load logs a failure.
			questExecutionTreeAction.Initialize(context);
			if (!questExecutionTreeAction.LogAction)
			{
				continue;
			}
			// Described as a preview, as the objective sets do. A null description only logs a
			// warning and pushes no instruction.
			QuestActionDescription questActionDescription = questExecutionTreeAction.GenerateActionDescription(context, true);
			if (questActionDescription != null)
			{
				// Every participant's empire index goes into the log instruction.
				int[] participants = context.Participants.Select((Empire empire) => empire.Index).ToArray();
				context.PushInstruction(new QuestInstruction_LogAction(participants, questActionDescription, Name));
				continue;
			}
			global::Quest.LogWarning("[Quests] failed to generate action description for StartAction {0} of objective {1} of quest {2}", questExecutionTreeAction.GetType().ToString(), Name, context.QuestDefinition.Name);
		}
		// Objective sets are initialized only after all start actions.
		for (int j = 0; j < ObjectiveSets.Count; j++)
		{
			QuestObjectiveSetExecutable questObjectiveSetExecutable = ObjectiveSets[j];
			questObjectiveSetExecutable.Initialize(context);
		}
		// Clears the name rather than restoring an earlier one, unlike Load.
		context.CurrentStepName = StaticString.Empty;
	}

	public void Load(IQuestInitializationContext context)
	{
		if (released)
		{
			return;
		}
		// The previous name is kept and restored at the end, so the caller's context is unchanged.
		StaticString currentStepName = context.CurrentStepName;
		context.CurrentStepName = Name;
		// Rebuilds the entity variables before the start actions and objective sets are loaded.
		QuestVariableRepository.Load();
		// Start actions are re-initialized only while objectives are executing; in other states
		// they are left as loaded.
		if (StepState == QuestStepExecutableState.ExecutingObjectives)
		{
			for (int i = 0; i < StartActions.Length; i++)
			{
				if (!StartActions[i].Initialize(context))
				{
					Quest.LogError("[Quests] failed to initialize start action {2} at index {3} on quest {0}, step {1}!", context.QuestDefinition.Name, Name, StartActions[i].GetType().ToString(), i);
				}
			}
		}
		for (int j = 0; j < ObjectiveSets.Count; j++)
		{
			ObjectiveSets[j].Load(context);
		}
		context.CurrentStepName = currentStepName;
	}

	public void Release()
	{
		if (!released)
		{
			QuestVariableRepository.Release();
			for (int i = 0; i < ObjectiveSets.Count; i++)
			{
				ObjectiveSets[i].Release();
			}
			for (int j = 0; j < StartActions.Length; j++)
			{
				StartActions[j].Release();
			}
			released = true;
		}
	}

	public QuestObjectiveSetExecutable GetObjectiveSetByEmpire(int empireIndex)
	{
		for (int i = 0; i < ObjectiveSets.Count; i++)
		{
			QuestObjectiveSetExecutable questObjectiveSetExecutable = ObjectiveSets[i];
			// Sets without a valid team are skipped; the first set whose team contains the empire
			// wins.
			if (questObjectiveSetExecutable.HasAValidTeam && questObjectiveSetExecutable.Team.ContainsEmpire(empireIndex))
			{
				return questObjectiveSetExecutable;
			}
		}
		return null;
	}

	public QuestObjectiveSetExecutable GetObjectiveSetByTeamName(StaticString teamName)
	{
		for (int i = 0; i < ObjectiveSets.Count; i++)
		{
			QuestObjectiveSetExecutable questObjectiveSetExecutable = ObjectiveSets[i];
			// Returns the first set with this team name, or null.
			if (questObjectiveSetExecutable.TeamName == teamName)
			{
				return questObjectiveSetExecutable;
			}
		}
		return null;
	}
}
