/*
 * A reward holding an ordered list of item rewards, one per rank. After the base naming, each item
 * takes its rank from its position, inherits the podium's minimum participation and gets a name
 * built from the podium's own name.
 */
using Cyrotor;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestPodiumRewardDefinition : QuestRewardDefinition
{
	/// <summary>
	/// Exposes the base MinimumParticipation as an XML attribute. The -1 default matches the base
	/// constructor, so an unchanged value is not written.
	/// </summary>
	[XmlAttribute("MinimumParticipation")]
	[DefaultValue(-1f)]
	public float XmlSerializableMinimumParticipation
	{
		get
		{
			return base.MinimumParticipation;
		}
		set
		{
			base.MinimumParticipation = value;
		}
	}

	[XmlElement(ElementName = "Reward", Type = typeof(QuestRewardItemDefinition))]
	public QuestRewardItemDefinition[] Rewards
	{
		get;
		set;
	}

	public override void PostDeserialization(int rewardIndex, QuestDefinition definition, QuestStepDefinition stepDefinition = null, QuestObjectiveSetDefinition objectiveSetDefinition = null, QuestObjectiveDefinition objectiveDefinition = null, QuestOutcomeDefinition outcomeDefinition = null)
	{
		base.PostDeserialization(rewardIndex, definition, stepDefinition, objectiveSetDefinition, objectiveDefinition, outcomeDefinition);
		// A missing or empty list is logged, and no items are set up.
		if (this.Rewards == null || this.Rewards.Length == 0)
		{
			Quest.LogError("[Quests] in quest {0}, a podium reward does not contain any reward !", new object[]
			{
				definition.Name
			});
			return;
		}
		// Runs after the base call because it reads base.Name. Position is the rank, starting at
		// 0. For example, podium "Q_Reward#1" gives its third item MinimumRank 2 and the name
		// "Q_Reward#1_Rank#2".
		for (int i = 0; i < this.Rewards.Length; i++)
		{
			QuestRewardItemDefinition questRewardItemDefinition = this.Rewards[i];
			questRewardItemDefinition.MinimumRank = i;
			questRewardItemDefinition.MinimumParticipation = base.MinimumParticipation;
			questRewardItemDefinition.Name = (StaticString)((string)base.Name + "_Rank#" + i);
		}
	}
}
