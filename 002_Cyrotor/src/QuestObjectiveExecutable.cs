/*
 * Runs one quest objective. It holds its own clone of the definition's execution tree, its team,
 * its state and its progression range. Begin initializes and resets the tree, pushes an AI-hint
 * instruction, sets up progression and marks the objective in progress. Each Execute then runs the
 * tree against a game event, maps the result to a quest state and updates progression. Progression
 * changes reach the game only as QuestInstruction_UpdateObjectiveProgression instructions pushed
 * for the current team's members. After deserialization, Load re-resolves the team by name and,
 * for a begun objective, the progress-end variable and the tree.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestObjectiveExecutable : ISerializable
{
	/// <summary>
	/// Serialized so Load can find the end variable again, since the variable itself is not saved.
	/// </summary>
	private string progressEndVarName;

	private QuestExecutionTreeController root;

	private bool refreshEndVar;

	public StaticString ChosenOutcome { get; set; }

	public StaticString Name { get; private set; }

	public QuestState State { get; set; }

	public bool IsValid { get; private set; }

	public QuestTeam Team { get; private set; }

	public StaticString TeamName { get; private set; }

	public QuestProgressionRange Progression { get; set; }

	public bool ProgressionDirty { get; set; }

	public QuestVariable ProgressEndVar { get; set; }

	private string ProgressStart { get; set; }

	private string ProgressEnd { get; set; }

	public QuestObjectiveExecutable()
	{
		ChosenOutcome = StaticString.Empty;
		State = QuestState.NotStarted;
		Progression = new QuestProgressionRange();
		ProgressEndVar = null;
		progressEndVarName = string.Empty;
		ProgressStart = string.Empty;
		ProgressEnd = string.Empty;
		refreshEndVar = false;
		ProgressionDirty = false;
	}

	public QuestObjectiveExecutable(QuestObjectiveDefinition definition, QuestTeam team)
		: this()
	{
		Name = definition.Name;
		// Cloned so each objective's tree state is separate from the shared definition.
		root = definition.Root.Clone() as QuestExecutionTreeController;
		Team = team;
		TeamName = team.Name;
		ProgressStart = definition.ProgressStart;
		ProgressEnd = definition.ProgressEnd;
		refreshEndVar = definition.RefreshEndValue;
		Progression.ProgressionType = definition.ProgressionType;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Name = serializer.SerializeAttribute("Name", Name);
		State = serializer.SerializeAttribute("State", State);
		ChosenOutcome = serializer.SerializeAttribute("ChosenOutcome", ChosenOutcome);
		progressEndVarName = serializer.SerializeAttribute("progressEndVarName", progressEndVarName);
		// Only the team name is saved. Load turns it back into a QuestTeam.
		TeamName = serializer.SerializeAttribute("TeamName", TeamName);
		ProgressStart = serializer.SerializeAttribute("ProgressStart", ProgressStart);
		ProgressEnd = serializer.SerializeAttribute("ProgressEnd", ProgressEnd);
		refreshEndVar = serializer.SerializeAttribute("refreshEndVar", refreshEndVar);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		root = serializer.SerializeElement("Root", root, (SerializationOption)1);
		Progression = serializer.SerializeElement("Progression", Progression);
	}

	public void Fail()
	{
		State = QuestState.Failed;
	}

	public void FakeComplete()
	{
		State = QuestState.Completed;
	}

	public void Load(IQuestInitializationContext context, bool begun)
	{
		if (begun)
		{
			if (!string.IsNullOrEmpty(progressEndVarName))
			{
				// The variable name is only set when InitializeProgression resolved the end from a
				// variable.
				ProgressEndVar = context.RetrieveQuestVariableByName(progressEndVarName);
			}
			bool initialized = root.Initialize(context);
			IsValid = initialized;
			if (!initialized)
			{
				Quest.LogError("[Quests] failed to initialize objective execution tree on quest {0}, objective {1}!", new object[2] { context.QuestDefinition.Name, Name });
			}
		}
		// Runs whether or not the objective had begun.
		Team = context.GetTeamByName(TeamName);
	}

	public void Release()
	{
		root.Release();
	}

	public void InitializeProgression(IQuestInitializationContext context, bool preview = false)
	{
		// A value that parses as an integer is a literal. Anything else is treated as a variable
		// name. For example, "3" sets start and current progress to 3, while "Count" looks up the
		// variable Count. If that variable holds 7.9, both become 7, since the float is truncated.
		if (!string.IsNullOrEmpty(ProgressStart))
		{
			if (int.TryParse(ProgressStart, out var startValue))
			{
				Progression.ProgressStartValue = startValue;
				Progression.CurrentProgress = startValue;
			}
			else
			{
				QuestVariable startVariable = context.RetrieveQuestVariableByName(ProgressStart);
				bool startResolved = false;
				if (startVariable != null)
				{
					int intStart;
					float floatStart;
					if (startVariable.TryGetValue<int>(out intStart))
					{
						Progression.CurrentProgress = intStart;
						Progression.ProgressStartValue = intStart;
						startResolved = true;
					}
					else if (startVariable.TryGetValue<float>(out floatStart))
					{
						Progression.CurrentProgress = (int)floatStart;
						Progression.ProgressStartValue = (int)floatStart;
						startResolved = true;
					}
				}
				// In preview, unresolved values are left at their defaults with no error logged.
				if (!startResolved && !preview)
				{
					Quest.LogError("[Quests] in quest {0}, could not initialize objective {1} progress start value! Value is not a number.", new object[2] { context.QuestDefinition.Name, Name });
				}
			}
		}
		if (!string.IsNullOrEmpty(ProgressEnd))
		{
			if (int.TryParse(ProgressEnd, out var endValue))
			{
				Progression.ProgressEndValue = endValue;
			}
			else
			{
				QuestVariable endVariable = context.RetrieveQuestVariableByName(ProgressEnd);
				bool endResolved = false;
				if (endVariable != null)
				{
					int intEnd;
					float floatEnd;
					if (endVariable.TryGetValue<int>(out intEnd))
					{
						Progression.ProgressEndValue = intEnd;
						endResolved = true;
					}
					else if (endVariable.TryGetValue<float>(out floatEnd))
					{
						Progression.ProgressEndValue = (int)floatEnd;
						endResolved = true;
					}
				}
				// Unlike the start value, a variable end value is kept, so UpdateProgression can
				// follow later changes to it.
				if (endResolved)
				{
					ProgressEndVar = endVariable;
					progressEndVarName = endVariable.Name;
				}
				else if (!preview)
				{
					Quest.LogError("[Quests] in quest {0}, could not initialize objective {1} progress end value! Value is not a number.", new object[2] { context.QuestDefinition.Name, Name });
				}
			}
		}
		if (Team != null)
		{
			for (int i = 0; i < Team.Members.Length; i++)
			{
				Empire empire = Team.Members[i];
				// Each team member starts with the same current and start progress, keyed by
				// empire index. Existing entries for that index are overwritten.
				Progression.CurrentProgressByEmpire[empire.Index] = new QuestProgressionRange.EmpireProgression
				{
					Progress = Progression.CurrentProgress,
					ProgressStart = Progression.ProgressStartValue
				};
			}
		}
		else if (!preview)
		{
			Quest.LogError("[Quests] in quest {0}, could not initialize objective {1} progress by empire. The team is not defined.", new object[2] { context.QuestDefinition.Name, Name });
		}
	}

	public void Begin(IQuestInitializationContext context)
	{
		// If the tree fails to initialize, the objective is marked invalid, and state and
		// progression are left untouched.
		if (!root.Initialize(context))
		{
			IsValid = false;
			Quest.LogError("[Quests] In quest {0}, could not initialize objective {1} execution tree.", new object[2] { context.QuestDefinition.Name, Name });
			return;
		}
		QuestStepDefinition stepDefinitionByName = context.QuestDefinition.GetStepDefinitionByName(context.CurrentStepName);
		if (stepDefinitionByName != null)
		{
			QuestObjectiveDefinition objectiveDefinitionByName = stepDefinitionByName.GetObjectiveDefinitionByName(Name);
			if (objectiveDefinitionByName != null && objectiveDefinitionByName.AIHint != null && objectiveDefinitionByName.AIHint.InputVariables != null)
			{
				// Collects GUIDs from each hint variable that holds entities or raw GUIDs.
				// Variables that cannot be found are skipped silently. The instruction is pushed
				// even if no GUID was found.
				List<GameEntityGUID> aiHintTargets = new List<GameEntityGUID>();
				for (int i = 0; i < objectiveDefinitionByName.AIHint.InputVariables.Length; i++)
				{
					QuestVariable questVariable = context.RetrieveQuestVariableByName(objectiveDefinitionByName.AIHint.InputVariables[i].VarName);
					if (questVariable == null)
					{
						continue;
					}
					IEnumerable<IGameEntity> hintEntities = null;
					IEnumerable<ulong> hintGuids = null;
					if (questVariable.TryGetEnumerableValue<IGameEntity>(out hintEntities))
					{
						foreach (IGameEntity gameEntity in hintEntities)
						{
							aiHintTargets.Add(gameEntity.GUID);
						}
					}
					else if (questVariable.TryGetEnumerableValue<ulong>(out hintGuids))
					{
						foreach (ulong guid in hintGuids)
						{
							aiHintTargets.Add((GameEntityGUID)guid);
						}
					}
					else
					{
						Quest.LogError("[Quests] in quest {0}, objective {1}, the AIHint provides the variable {2} which does not contain entities or GUIDs !", new object[3] { context.QuestDefinition.Name, Name, questVariable.Name });
					}
				}
				int[] memberIndexes = context.CurrentTeam.MemberIndexes;
				context.PushInstruction(new QuestInstruction_UpdateObjectiveAIHint(memberIndexes, (string)Name, aiHintTargets.ToArray()));
			}
		}
		// The tree is reset after initialization, before progression is set up.
		root.Reset();
		InitializeProgression(context);
		// Forcing the dirty flag makes UpdateProgression push the initial progression even if the
		// end value did not change.
		ProgressionDirty = true;
		UpdateProgression(context);
		State = QuestState.InProgress;
		IsValid = true;
	}

	public QuestState Execute(IQuestExecutionContext context, GameEvent e)
	{
		// Set before the tree runs, so its nodes see this objective as current.
		context.CurrentObjective = this;
		// Any result other than Success or Failure maps to InProgress.
		switch (root.Execute(context, e))
		{
		case QuestExecutionState.Success:
			State = QuestState.Completed;
			break;
		case QuestExecutionState.Failure:
			State = QuestState.Failed;
			break;
		default:
			State = QuestState.InProgress;
			break;
		}
		UpdateProgression(context);
		return State;
	}

	public void UpdateProgression(IQuestContext context)
	{
		if (ProgressEndVar != null)
		{
			// With refreshEndVar, the end variable is re-evaluated before every comparison, so a
			// changing target such as a growing count moves the end value.
			if (refreshEndVar)
			{
				context.RefreshInterpretedVariable(ProgressEndVar);
			}
			if (!ProgressEndVar.TryGetValue<int>(out var endValue))
			{
				if (!ProgressEndVar.TryGetValue<float>(out var floatEndValue))
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid ProgressEndVar!", new object[2] { context.QuestDefinition.Name, GetType().ToString() });
				}
				endValue = (int)floatEndValue;
			}
			// Only a changed end value marks progression dirty here. Other progression changes
			// must set ProgressionDirty themselves.
			if (endValue != Progression.ProgressEndValue)
			{
				Progression.ProgressEndValue = endValue;
				ProgressionDirty = true;
			}
		}
		if (ProgressionDirty)
		{
			// Uses the context's current team, not this.Team, and asserts that it has at least one
			// member.
			QuestTeam currentTeam = context.CurrentTeam;
			Game.AssertNotNull(currentTeam);
			Game.Assert(currentTeam.Members.Length > 0);
			int[] indexes = currentTeam.Members.Select((Empire empire) => empire.Index).ToArray();
			QuestInstruction_UpdateObjectiveProgression questInstruction_UpdateObjectiveProgression = new QuestInstruction_UpdateObjectiveProgression(indexes, (string)Name, Progression);
			context.PushInstruction(questInstruction_UpdateObjectiveProgression);
			// Cleared after the push, so the same progression is not sent again until something
			// marks it dirty.
			ProgressionDirty = false;
		}
	}
}
