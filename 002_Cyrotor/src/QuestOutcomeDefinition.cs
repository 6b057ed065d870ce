/*
 * One named outcome of an objective, holding weighted groups of quest triggers and a list of
 * rewards. Assigning TriggerSets as a whole, as XML loading does, recomputes TriggerSetsWeight as
 * the sum of the group weights.
 */
using Cyrotor;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestOutcomeDefinition
{
	/// <summary>
	/// Starts as an empty array, so TriggerSets is non-null until null is assigned.
	/// </summary>
	private QuestOutcomeDefinition.QuestWeightedTriggers[] weightedTriggers = new QuestOutcomeDefinition.QuestWeightedTriggers[0];

	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	[XmlIgnore]
	public int TriggerSetsWeight
	{
		get;
		private set;
	}

	[XmlElement(Type = typeof(QuestOutcomeDefinition.QuestWeightedTriggers), ElementName = "Triggers")]
	public QuestOutcomeDefinition.QuestWeightedTriggers[] TriggerSets
	{
		get
		{
			return this.weightedTriggers;
		}
		set
		{
			this.weightedTriggers = value;
			// The total is reset before summing. Weights 1, 1 and 3 give 5, and a null array gives
			// 0. Changing a group's Weight later does not update the total.
			this.TriggerSetsWeight = 0;
			if (this.weightedTriggers != null)
			{
				for (int i = 0; i < this.weightedTriggers.Length; i++)
				{
					this.TriggerSetsWeight += this.weightedTriggers[i].Weight;
				}
			}
		}
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return (string)this.Name;
		}
		set
		{
			this.Name = (StaticString)value;
		}
	}

	[XmlElement(Type = typeof(QuestRewardItemDefinition), ElementName = "Reward")]
	[XmlElement(Type = typeof(QuestPodiumRewardDefinition), ElementName = "PodiumReward")]
	[DefaultValue(null)]
	public QuestRewardDefinition[] Rewards
	{
		get;
		set;
	}

	/// <summary>
	/// The constructor sets Weight to 1, matching DefaultValue, so a group without a Weight
	/// attribute counts as 1.
	/// </summary>
	public class QuestWeightedTriggers
	{
		public QuestWeightedTriggers()
		{
			this.Weight = 1;
		}

		[XmlAttribute("Weight")]
		[DefaultValue(1)]
		public int Weight
		{
			get;
			set;
		}

		[XmlElement(Type = typeof(QuestQuestTrigger), ElementName = "QuestTrigger")]
		public QuestTrigger[] Triggers
		{
			get;
			set;
		}
	}
}
