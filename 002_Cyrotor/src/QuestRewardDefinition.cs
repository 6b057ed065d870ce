/*
 * Base reward with a name and a minimum participation, which is -1 until set.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class QuestRewardDefinition
{
	[XmlIgnore]
	public StaticString Name
	{
		get;
		set;
	}

	[XmlIgnore]
	public float MinimumParticipation
	{
		get;
		set;
	}

	public QuestRewardDefinition()
	{
		this.MinimumParticipation = -1f;
	}

	/// <summary>
	/// Builds the name from the quest name down through each non-null level, then adds the index.
	/// For example, quest "Q" with only a step "S" and rewardIndex 0 gives "Q_S_Reward#0".
	/// Overrides call this first.
	/// </summary>
	public virtual void PostDeserialization(int rewardIndex, QuestDefinition definition, QuestStepDefinition stepDefinition = null, QuestObjectiveSetDefinition objectiveSetDefinition = null, QuestObjectiveDefinition objectiveDefinition = null, QuestOutcomeDefinition outcomeDefinition = null)
	{
		string text = (string)definition.Name;
		if (stepDefinition != null)
		{
			text = text + "_" + (string)stepDefinition.Name;
		}
		if (objectiveSetDefinition != null)
		{
			text = text + "_ObjectiveSet#" + objectiveSetDefinition.Index;
		}
		if (objectiveDefinition != null)
		{
			text = text + "_" + (string)objectiveDefinition.Name;
		}
		if (outcomeDefinition != null)
		{
			text = text + "_" + (string)outcomeDefinition.Name;
		}
		text = text + "_Reward#" + rewardIndex;
		this.Name = (StaticString)text;
	}
}
