/*
 * Holds a stored snapshot of one objective set of a quest: its index, state, how its objectives
 * combine, its team's name, rank and participation, its rewards and a preview of its start
 * actions. The definition constructor builds one QuestObjective for each objective definition, in
 * the same order. The two serializer methods read or write every property by name, so a loaded
 * object takes its values from the saved data and needs no definition. The two lookups scan the
 * objectives array in order and return the first name match, or the first objective with a
 * non-empty chosen outcome.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class QuestObjectiveSet : ISerializable
{
	public int Index
	{
		get;
		set;
	}

	public int Rank
	{
		get;
		set;
	}

	public float Participation
	{
		get;
		set;
	}

	public StaticString TeamName
	{
		get;
		set;
	}

	public QuestState State
	{
		get;
		set;
	}

	public QuestObjectiveComposition ObjectiveComposition
	{
		get;
		set;
	}

	public QuestObjective[] Objectives
	{
		get;
		private set;
	}

	public List<QuestReward> Rewards
	{
		get;
		set;
	}

	public List<QuestActionDescription> StartActionsPreview
	{
		get;
		private set;
	}

	/// <summary>
	/// Rank and Participation start at -1, which keeps an unranked set apart from rank 0 or zero
	/// participation.
	/// </summary>
	public QuestObjectiveSet()
	{
		this.TeamName = StaticString.Empty;
		this.Rank = -1;
		this.Participation = -1f;
	}

	/// <summary>
	/// Chains to the parameterless constructor for the -1 defaults and the empty team name.
	/// Objectives stays null when the definition has none, and both lookup methods accept that.
	/// </summary>
	public QuestObjectiveSet(QuestObjectiveSetDefinition objectiveSetDefinition) : this()
	{
		Game.AssertNotNull(objectiveSetDefinition);
		this.Index = objectiveSetDefinition.Index;
		this.ObjectiveComposition = objectiveSetDefinition.ObjectiveComposition;
		this.State = QuestState.NotStarted;
		this.StartActionsPreview = new List<QuestActionDescription>();
		this.Rewards = new List<QuestReward>();
		if (objectiveSetDefinition.Objectives != null)
		{
			this.Objectives = new QuestObjective[objectiveSetDefinition.Objectives.Length];
			for (int i = 0; i < objectiveSetDefinition.Objectives.Length; i++)
			{
				QuestObjectiveDefinition definition = objectiveSetDefinition.Objectives[i];
				QuestObjective questObjective = new QuestObjective(definition);
				this.Objectives[i] = questObjective;
			}
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
		this.State = serializer.SerializeAttribute<QuestState>("State", this.State);
		this.ObjectiveComposition = serializer.SerializeAttribute<QuestObjectiveComposition>("ObjectiveComposition", this.ObjectiveComposition);
		this.TeamName = serializer.SerializeAttribute<StaticString>("TeamName", this.TeamName);
		this.Rank = serializer.SerializeAttribute<int>("Rank", this.Rank);
		this.Participation = serializer.SerializeAttribute<float>("Participation", this.Participation);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Objectives has a private setter, so only this call and the definition constructor ever
		// replace the array.
		this.Objectives = serializer.SerializeElement<QuestObjective>("Objectives", this.Objectives);
		this.Rewards = serializer.SerializeElement<QuestReward>("Rewards", this.Rewards);
		// Each preview entry is stored with its type name, so derived description types can be
		// rebuilt, and the element is flagged Optional.
		this.StartActionsPreview = serializer.SerializeElement<QuestActionDescription>("StartActionsPreview", this.StartActionsPreview, SerializationOption.SerializeTypeName | SerializationOption.Optional);
	}

	/// <summary>
	/// Returns the first objective whose Name equals objectiveName. Returns null when nothing
	/// matches or when Objectives is null.
	/// </summary>
	public QuestObjective GetObjectiveByName(StaticString objectiveName)
	{
		if (this.Objectives != null)
		{
			for (int i = 0; i < this.Objectives.Length; i++)
			{
				QuestObjective questObjective = this.Objectives[i];
				if (questObjective.Name == objectiveName)
				{
					return questObjective;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first non-empty ChosenOutcome in objective order, so if several objectives hold
	/// an outcome only the earliest one counts. Returns Empty when none does.
	/// </summary>
	public StaticString GetChosenOutcome()
	{
		if (this.Objectives != null)
		{
			for (int i = 0; i < this.Objectives.Length; i++)
			{
				QuestObjective questObjective = this.Objectives[i];
				if (!StaticString.IsNullOrEmpty(questObjective.ChosenOutcome))
				{
					return questObjective.ChosenOutcome;
				}
			}
		}
		return StaticString.Empty;
	}
}
