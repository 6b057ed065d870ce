/*
 * Runs one objective set of a quest for one team during play. Building it from a definition clones
 * the definition's start actions and creates one executable objective per objective definition.
 * After a save is loaded, Load must be called to find the team again by name and to reinitialize
 * the start actions and objectives. Initialize, Load and Execute each write this set's index and
 * team into the shared context before they work and reset them to -1 and null afterwards, so the
 * code they call can see which set is running. Execute passes a game event to every unfinished
 * objective and, when any of them leaves InProgress, works out the set's state again from the
 * composition rule.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using UnityEngine;

public class QuestObjectiveSetExecutable : ISerializable
{
	/// <summary>
	/// Backing list for Objectives. Deserialization replaces it as a whole.
	/// </summary>
	private List<QuestObjectiveExecutable> objectives;

	/// <summary>
	/// Read-only wrapper that Objectives builds over the list on first access.
	/// </summary>
	private ReadOnlyCollection<QuestObjectiveExecutable> objectivesReadOnly;

	public StaticString TeamName
	{
		get;
		set;
	}

	public QuestTeam Team
	{
		get;
		private set;
	}

	/// <summary>
	/// Passes the repository's list through, and returns null while there is no repository.
	/// </summary>
	public List<QuestVariable> QuestVariables
	{
		get
		{
			if (this.QuestVariableRepository != null)
			{
				return this.QuestVariableRepository.QuestVariables;
			}
			return null;
		}
	}

	public QuestVariableRepositoryExtended QuestVariableRepository
	{
		get;
		private set;
	}

	public QuestExecutionTreeAction[] StartActions
	{
		get;
		private set;
	}

	public QuestObjectiveComposition ObjectiveComposition
	{
		get;
		private set;
	}

	public ReadOnlyCollection<QuestObjectiveExecutable> Objectives
	{
		get
		{
			if (this.objectivesReadOnly == null)
			{
				this.objectivesReadOnly = this.objectives.AsReadOnly();
			}
			return this.objectivesReadOnly;
		}
	}

	public QuestState State
	{
		get;
		set;
	}

	public bool HasBegun
	{
		get;
		set;
	}

	/// <summary>
	/// True only when a team is attached and has at least one member. Team stays null after
	/// deserialization until Load looks it up.
	/// </summary>
	public bool HasAValidTeam
	{
		get
		{
			return this.Team != null && this.Team.Members != null && this.Team.Members.Length > 0;
		}
	}

	public int Index
	{
		get;
		set;
	}

	public QuestObjectiveSetExecutable()
	{
		this.State = QuestState.NotStarted;
		this.objectives = new List<QuestObjectiveExecutable>();
		this.HasBegun = false;
	}

	/// <summary>
	/// team must not be null, because its Name is read at once. Each start action is cloned, so
	/// Initialize and Release work on this set's own copies and not on the definition's instances.
	/// </summary>
	public QuestObjectiveSetExecutable(QuestObjectiveSetDefinition definition, int objectiveSetIndex, QuestTeam team) : this()
	{
		this.TeamName = team.Name;
		this.Team = team;
		this.ObjectiveComposition = definition.ObjectiveComposition;
		this.Index = objectiveSetIndex;
		if (definition.Objectives != null)
		{
			for (int i = 0; i < definition.Objectives.Length; i++)
			{
				QuestObjectiveExecutable questObjectiveExecutable = new QuestObjectiveExecutable(definition.Objectives[i], team);
				this.objectives.Add(questObjectiveExecutable);
			}
		}
		if (definition.StartActions != null && definition.StartActions.Actions != null)
		{
			QuestExecutionTreeAction[] startActions = new QuestExecutionTreeAction[definition.StartActions.Actions.Length];
			for (int j = 0; j < definition.StartActions.Actions.Length; j++)
			{
				QuestExecutionTreeAction questExecutionTreeAction = definition.StartActions.Actions[j].Clone() as QuestExecutionTreeAction;
				Game.AssertNotNull(questExecutionTreeAction);
				startActions[j] = questExecutionTreeAction;
			}
			this.StartActions = startActions;
		}
		else
		{
			// An empty array instead of null lets the loops in Initialize, Load and Release run
			// without null checks.
			this.StartActions = new QuestExecutionTreeAction[0];
		}
		this.QuestVariableRepository = new QuestVariableRepositoryExtended();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.State = serializer.SerializeAttribute<QuestState>("State", this.State);
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
		this.ObjectiveComposition = serializer.SerializeAttribute<QuestObjectiveComposition>("ObjectiveComposition", this.ObjectiveComposition);
		this.HasBegun = serializer.SerializeAttribute<bool>("HasBegun", this.HasBegun);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Only TeamName is saved, not Team; Load finds the team again from this name.
		this.TeamName = serializer.SerializeElement<StaticString>("TeamName", this.TeamName);
		this.StartActions = serializer.SerializeElement<QuestExecutionTreeAction>("StartActions", this.StartActions, SerializationOption.SerializeTypeName | SerializationOption.Optional);
		this.objectives = serializer.SerializeElement<QuestObjectiveExecutable>("Objectives", this.objectives);
		this.QuestVariableRepository = serializer.SerializeElement<QuestVariableRepositoryExtended>("QuestVariableRepository", this.QuestVariableRepository);
	}

	public void Fail()
	{
		this.State = QuestState.Failed;
	}

	public void FakeComplete()
	{
		this.State = QuestState.Completed;
	}

	/// <summary>
	/// Initializes each start action in order. For each action flagged LogAction it pushes a log
	/// instruction addressed to every participant. A null description only produces a warning, and
	/// the remaining actions still run.
	/// </summary>
	public void Initialize(IQuestInitializationContext context)
	{
		context.CurrentObjectiveSetIndex = this.Index;
		context.CurrentTeam = this.Team;
		for (int i = 0; i < this.StartActions.Length; i++)
		{
			QuestExecutionTreeAction questExecutionTreeAction = this.StartActions[i];
			Game.AssertNotNull(questExecutionTreeAction);
			questExecutionTreeAction.Initialize(context);
			if (questExecutionTreeAction.LogAction)
			{
				QuestActionDescription questActionDescription = questExecutionTreeAction.GenerateActionDescription(context, true);
				if (questActionDescription != null)
				{
					// Collects each participant's empire Index, in the order context.Participants
					// yields them.
					int[] participantIndices = (from empire in context.Participants
					select empire.Index).ToArray<int>();
					context.PushInstruction(new QuestInstruction_LogAction(participantIndices, questActionDescription, context.CurrentStepName, this.Index));
				}
				else
				{
					Quest.LogWarning("[Quests] failed to generate action description for StartAction {0} of objective set {1} of quest {2}", new object[]
					{
						questExecutionTreeAction.GetType().ToString(),
						this.Index,
						context.QuestDefinition.Name
					});
				}
			}
		}
		context.CurrentObjectiveSetIndex = -1;
		context.CurrentTeam = null;
	}

	/// <summary>
	/// Restores runtime links after deserialization. It loads the variable repository, finds Team
	/// by TeamName and, only when HasBegun is set, initializes the start actions again. A start
	/// action that fails to initialize is logged and the loop goes on. Every objective is told
	/// whether the set had begun.
	/// </summary>
	public void Load(IQuestInitializationContext context)
	{
		this.QuestVariableRepository.Load();
		this.Team = context.GetTeamByName(this.TeamName);
		context.CurrentObjectiveSetIndex = this.Index;
		context.CurrentTeam = this.Team;
		if (this.HasBegun)
		{
			for (int i = 0; i < this.StartActions.Length; i++)
			{
				QuestExecutionTreeAction questExecutionTreeAction = this.StartActions[i];
				if (!questExecutionTreeAction.Initialize(context))
				{
					Quest.LogError("[Quests] failed to initialize start action {2} at index {3} on quest {0}, objective set {1}!", new object[]
					{
						context.QuestDefinition.Name,
						this.Index,
						questExecutionTreeAction.GetType().ToString(),
						i
					});
				}
			}
		}
		for (int j = 0; j < this.Objectives.Count; j++)
		{
			this.Objectives[j].Load(context, this.HasBegun);
		}
		context.CurrentObjectiveSetIndex = -1;
		context.CurrentTeam = null;
	}

	/// <summary>
	/// Releases the objectives first, then the start actions, then the variable repository.
	/// StartActions and QuestVariableRepository must not be null here.
	/// </summary>
	public void Release()
	{
		for (int i = 0; i < this.Objectives.Count; i++)
		{
			this.Objectives[i].Release();
		}
		for (int j = 0; j < this.StartActions.Length; j++)
		{
			QuestExecutionTreeAction questExecutionTreeAction = this.StartActions[j];
			questExecutionTreeAction.Release();
		}
		this.QuestVariableRepository.Release();
	}

	/// <summary>
	/// Each objective with a valid progression adds (progress − start) / (end − start), using that
	/// empire's own entry when empireIndex ≥ 0. Otherwise a completed objective adds 1 and any
	/// other objective adds 0. Example with All and two objectives: start 0, end 10, current 5
	/// gives 0.5; a completed objective without a progression gives 1; (0.5 + 1) / 2 = 0.75.
	/// </summary>
	public float CalculateProgressIndicator(int empireIndex = -1)
	{
		float progressIndicator = 0f;
		for (int i = 0; i < this.Objectives.Count; i++)
		{
			QuestObjectiveExecutable questObjectiveExecutable = this.Objectives[i];
			float objectiveProgress = 0f;
			if (questObjectiveExecutable.Progression.IsValid)
			{
				int progressDone;
				if (empireIndex >= 0)
				{
					// The dictionary indexer throws KeyNotFoundException when this empire has no
					// entry.
					progressDone = questObjectiveExecutable.Progression.CurrentProgressByEmpire[empireIndex].Progress - questObjectiveExecutable.Progression.CurrentProgressByEmpire[empireIndex].ProgressStart;
				}
				else
				{
					progressDone = questObjectiveExecutable.Progression.CurrentProgress - questObjectiveExecutable.Progression.ProgressStartValue;
				}
				objectiveProgress = progressDone / (float)(questObjectiveExecutable.Progression.ProgressEndValue - questObjectiveExecutable.Progression.ProgressStartValue);
			}
			else if (questObjectiveExecutable.State == QuestState.Completed)
			{
				objectiveProgress = 1f;
			}
			if (this.ObjectiveComposition == QuestObjectiveComposition.Any)
			{
				progressIndicator = Mathf.Max(progressIndicator, objectiveProgress);
			}
			else
			{
				progressIndicator += objectiveProgress;
			}
		}
		if (this.Objectives.Count > 0)
		{
			progressIndicator /= this.Objectives.Count;
		}
		return progressIndicator;
	}

	public QuestObjectiveExecutable GetObjectiveByName(StaticString objectiveName)
	{
		for (int i = 0; i < this.Objectives.Count; i++)
		{
			QuestObjectiveExecutable questObjectiveExecutable = this.Objectives[i];
			if (questObjectiveExecutable.Name == objectiveName)
			{
				return questObjectiveExecutable;
			}
		}
		return null;
	}

	/// <summary>
	/// Fails only objectives that are still NotStarted or InProgress, leaving completed or already
	/// failed ones as they are, then marks the whole set Failed.
	/// </summary>
	public void ForceFail(IQuestExecutionContext context)
	{
		for (int i = 0; i < this.Objectives.Count; i++)
		{
			QuestObjectiveExecutable questObjectiveExecutable = this.Objectives[i];
			if (questObjectiveExecutable.State == QuestState.NotStarted || questObjectiveExecutable.State == QuestState.InProgress)
			{
				questObjectiveExecutable.Fail();
			}
		}
		this.State = QuestState.Failed;
	}

	/// <summary>
	/// Returns the set's state after passing event e to its objectives. With no valid team or no
	/// objectives, the set reports NotStarted and runs no objective.
	/// </summary>
	public QuestState Execute(IQuestExecutionContext context, GameEvent e)
	{
		context.CurrentObjectiveSetIndex = this.Index;
		context.CurrentTeam = this.Team;
		Game.AssertNotNull(context.CurrentTeam);
		if (!this.HasAValidTeam)
		{
			this.State = QuestState.NotStarted;
			return this.State;
		}
		if (this.Objectives.Count == 0)
		{
			this.State = QuestState.NotStarted;
			return this.State;
		}
		bool objectiveFinished = false;
		for (int i = 0; i < this.Objectives.Count; i++)
		{
			QuestObjectiveExecutable questObjectiveExecutable = this.Objectives[i];
			if (questObjectiveExecutable.State == QuestState.NotStarted || questObjectiveExecutable.State == QuestState.InProgress)
			{
				// Only objectives that are still NotStarted or InProgress are executed; finished
				// objectives keep their state.
				QuestState questState = this.Objectives[i].Execute(context, e);
				if (questState != QuestState.InProgress)
				{
					objectiveFinished = true;
				}
			}
		}
		// With Any, the first Completed objective completes the set; with All, the first Failed
		// objective fails it. The scan stops at that match, so inProgressCount may be partial, but
		// it is read only when no match occurred.
		if (objectiveFinished)
		{
			int inProgressCount = 0;
			QuestState state = QuestState.InProgress;
			for (int j = 0; j < this.Objectives.Count; j++)
			{
				QuestObjectiveExecutable scannedObjective = this.Objectives[j];
				if (scannedObjective.State == QuestState.Completed && this.ObjectiveComposition == QuestObjectiveComposition.Any)
				{
					state = QuestState.Completed;
					break;
				}
				if (scannedObjective.State == QuestState.Failed && this.ObjectiveComposition == QuestObjectiveComposition.All)
				{
					state = QuestState.Failed;
					break;
				}
				if (scannedObjective.State == QuestState.InProgress)
				{
					inProgressCount++;
				}
			}
			// No objective is still running and no rule matched, so the set takes the state of its
			// first objective. Example: All with Completed, Completed gives Completed; Any with
			// Failed, Failed gives Failed.
			if (state == QuestState.InProgress && inProgressCount == 0)
			{
				state = this.Objectives[0].State;
			}
			this.State = state;
		}
		context.CurrentTeam = null;
		context.CurrentObjectiveSetIndex = -1;
		return this.State;
	}
}
