/*
 * Describes one objective set of a quest step. XmlSerializer fills it from attributes and child
 * elements, and PostDeserialization must then be called with the owning quest, the step and the
 * set's position to finish it. That pass stores the index and checks or derives the team name. It
 * then walks the start actions, each objective's execution tree, outcome rewards and AI hint
 * variables, and finally the set's own rewards. Each child receives the quest, the step and this
 * set, so it can resolve names and variables. Problems go to Quest.LogError, and the pass carries
 * on after logging them.
 */
using Cyrotor;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestObjectiveSetDefinition
{
	/// <summary>
	/// Not read from XML. PostDeserialization sets it from objectiveSetIndex, and reward names and
	/// the generated team name read it.
	/// </summary>
	[XmlIgnore]
	public int Index
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString TeamName
	{
		get;
		set;
	}

	/// <summary>
	/// String form of TeamName for XML, converting to and from StaticString in both directions so
	/// that loading writes TeamName directly.
	/// </summary>
	[XmlAttribute(AttributeName = "TeamName")]
	[DefaultValue(null)]
	public string XmlSerializableTeamName
	{
		get
		{
			return (string)this.TeamName;
		}
		set
		{
			this.TeamName = (StaticString)value;
		}
	}

	[XmlAttribute(AttributeName = "DynamicRewardPreviewLocalizationKey")]
	[DefaultValue(null)]
	public string DynamicRewardPreviewLocalizationKey
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Vars", Type = typeof(QuestVariablesDefinition))]
	[DefaultValue(null)]
	public QuestVariablesDefinition Variables
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestStartActionsDefinition), ElementName = "StartActions")]
	[DefaultValue(null)]
	public QuestStartActionsDefinition StartActions
	{
		get;
		set;
	}

	[XmlAttribute("ObjectiveComposition")]
	[DefaultValue(QuestObjectiveComposition.Any)]
	public QuestObjectiveComposition ObjectiveComposition
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Objective", Type = typeof(QuestObjectiveDefinition))]
	[DefaultValue(null)]
	public QuestObjectiveDefinition[] Objectives
	{
		get;
		set;
	}

	/// <summary>
	/// Both element names fill one array: "Reward" becomes a QuestRewardItemDefinition and
	/// "PodiumReward" becomes a QuestPodiumRewardDefinition.
	/// </summary>
	[XmlElement(Type = typeof(QuestRewardItemDefinition), ElementName = "Reward")]
	[XmlElement(Type = typeof(QuestPodiumRewardDefinition), ElementName = "PodiumReward")]
	[DefaultValue(null)]
	public QuestRewardDefinition[] Rewards
	{
		get;
		set;
	}

	/// <summary>
	/// Linear scan that returns the first objective whose Name equals name, so with duplicate names
	/// the earliest wins. Returns null when Objectives is null or nothing matches.
	/// </summary>
	public QuestObjectiveDefinition GetObjectiveDefinitionByName(StaticString name)
	{
		if (this.Objectives != null)
		{
			for (int i = 0; i < this.Objectives.Length; i++)
			{
				QuestObjectiveDefinition questObjectiveDefinition = this.Objectives[i];
				if (questObjectiveDefinition.Name.Equals(name))
				{
					return questObjectiveDefinition;
				}
			}
		}
		return null;
	}

	public void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, int objectiveSetIndex)
	{
		// Stored first because the generated team name below and the reward names built by
		// children both read Index.
		this.Index = objectiveSetIndex;
		// An explicit team name is only validated, never replaced. It needs a Multi triggering
		// context whose team list is non-empty and contains that name. Each failed check logs and
		// leaves TeamName as written.
		if (!StaticString.IsNullOrEmpty(this.TeamName))
		{
			if (questDefinition.QuestTriggeringContext.Type != QuestTriggeringContextType.Multi)
			{
				Quest.LogError("[Quests] in quest {0}, step {1}, objective set {2} defines a team name, but the quest is a solo quest !", new object[]
				{
					questDefinition.Name,
					stepDefinition.Name,
					objectiveSetIndex
				});
			}
			else
			{
				QuestTriggeringContextMulti questTriggeringContextMulti = questDefinition.QuestTriggeringContext as QuestTriggeringContextMulti;
				if (questTriggeringContextMulti.Distribution == null || questTriggeringContextMulti.Distribution.Teams == null || questTriggeringContextMulti.Distribution.Teams.Length == 0)
				{
					Quest.LogError("[Quests] in quest {0}, step {1}, objective set {2} defines a team name, but the QuestContextMulti does not define teams !", new object[]
					{
						questDefinition.Name,
						stepDefinition.Name,
						objectiveSetIndex
					});
				}
				else
				{
					bool teamFound = false;
					for (int i = 0; i < questTriggeringContextMulti.Distribution.Teams.Length; i++)
					{
						// The first team whose name matches ends the search.
						if (questTriggeringContextMulti.Distribution.Teams[i].Name == this.TeamName)
						{
							teamFound = true;
							break;
						}
					}
					if (!teamFound)
					{
						Quest.LogError("[Quests] in quest {0}, step {1}, objective set {2} defines a team name {3}, but the QuestContextMulti does not define a team with the same name !", new object[]
						{
							questDefinition.Name,
							stepDefinition.Name,
							objectiveSetIndex,
							this.TeamName
						});
					}
				}
			}
		}
		else
		{
			// A set without a team name gets one derived from its step name and Index, so a name
			// is filled in even for solo quests.
			this.TeamName = (StaticString)QuestDefinition.GetTeamNameForTeamedObjectiveSet(stepDefinition.Name, this.Index);
		}
		if (this.StartActions != null && this.StartActions.Actions != null)
		{
			for (int j = 0; j < this.StartActions.Actions.Length; j++)
			{
				// Variables referenced by each action are checked before that action's own
				// PostDeserialization runs.
				questDefinition.CheckVariables(this.StartActions.Actions[j], stepDefinition, this);
				this.StartActions.Actions[j].PostDeserialization(questDefinition, stepDefinition, this);
			}
		}
		if (this.Objectives != null)
		{
			for (int k = 0; k < this.Objectives.Length; k++)
			{
				QuestObjectiveDefinition questObjectiveDefinition = this.Objectives[k];
				Game.AssertNotNull(questObjectiveDefinition);
				// An objective without a Root is logged and gets no tree setup, but its outcomes
				// and AI hint are still processed below.
				if (questObjectiveDefinition.Root == null)
				{
					Quest.LogError("[Quests] xml parsing : in quest {0}, step {1}, objective {2} has no execution tree!", new object[]
					{
						questDefinition.Name,
						stepDefinition.Name,
						questObjectiveDefinition.Name
					});
				}
				else
				{
					questObjectiveDefinition.Root.PostDeserialization(questDefinition, stepDefinition, this);
				}
				if (questObjectiveDefinition.Outcomes != null)
				{
					for (int l = 0; l < questObjectiveDefinition.Outcomes.Length; l++)
					{
						QuestOutcomeDefinition questOutcomeDefinition = questObjectiveDefinition.Outcomes[l];
						if (questOutcomeDefinition.Rewards != null)
						{
							for (int m = 0; m < questOutcomeDefinition.Rewards.Length; m++)
							{
								QuestRewardDefinition questRewardDefinition = questOutcomeDefinition.Rewards[m];
								// The index m counts within this outcome. Example: quest "Q", step
								// "S", set 0, objective "O", outcome "Win", m = 1 gives the name
								// "Q_S_ObjectiveSet#0_O_Win_Reward#1".
								questRewardDefinition.PostDeserialization(m, questDefinition, stepDefinition, this, questObjectiveDefinition, questOutcomeDefinition);
								QuestRewardItemDefinition questRewardItemDefinition = questRewardDefinition as QuestRewardItemDefinition;
								QuestPodiumRewardDefinition questPodiumRewardDefinition = questRewardDefinition as QuestPodiumRewardDefinition;
								// Outcome rewards left at None are switched to Dynamic, and so is
								// each item inside a podium reward. The podium's
								// PostDeserialization has already run, so its items are already
								// named and ranked.
								if (questRewardItemDefinition != null && questRewardItemDefinition.EvaluationMethod == QuestRewardItemDefinition.RewardEvaluationMethod.None)
								{
									questRewardItemDefinition.EvaluationMethod = QuestRewardItemDefinition.RewardEvaluationMethod.Dynamic;
								}
								else if (questPodiumRewardDefinition != null && questPodiumRewardDefinition.Rewards != null)
								{
									for (int n = 0; n < questPodiumRewardDefinition.Rewards.Length; n++)
									{
										QuestRewardItemDefinition podiumRewardItem = questPodiumRewardDefinition.Rewards[n];
										if (podiumRewardItem.EvaluationMethod == QuestRewardItemDefinition.RewardEvaluationMethod.None)
										{
											podiumRewardItem.EvaluationMethod = QuestRewardItemDefinition.RewardEvaluationMethod.Dynamic;
										}
									}
								}
							}
						}
					}
				}
				if (questObjectiveDefinition.AIHint != null && questObjectiveDefinition.AIHint.InputVariables != null)
				{
					for (int hintVariableIndex = 0; hintVariableIndex < questObjectiveDefinition.AIHint.InputVariables.Length; hintVariableIndex++)
					{
						string varName = questObjectiveDefinition.AIHint.InputVariables[hintVariableIndex].VarName;
						// The lookup only confirms that the variable exists. Its result is not
						// kept.
						QuestVariableDefinition variableDefinitionByName = questDefinition.GetVariableDefinitionByName(varName, stepDefinition, this);
						if (variableDefinitionByName == null)
						{
							Quest.LogError("[Quests] xml parsing : in quest {0}, step {1}, objective {2} AIHint references variable {3}, which does not exist!", new object[]
							{
								questDefinition.Name,
								stepDefinition.Name,
								questObjectiveDefinition.Name,
								varName
							});
						}
					}
				}
			}
		}
		// Set-level rewards get no objective or outcome in their name, for example
		// "Q_S_ObjectiveSet#0_Reward#2". Their evaluation method is left as loaded.
		if (this.Rewards != null)
		{
			for (int rewardIndex = 0; rewardIndex < this.Rewards.Length; rewardIndex++)
			{
				QuestRewardDefinition setReward = this.Rewards[rewardIndex];
				setReward.PostDeserialization(rewardIndex, questDefinition, stepDefinition, this, null, null);
			}
		}
	}
}
