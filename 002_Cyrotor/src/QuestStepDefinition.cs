/*
 * Describes one quest step as read from XML. It holds its choice, variables, start actions,
 * objective sets and rewards, and can look up an objective by name across all of its sets.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using StaticString = Cyrotor.StaticString;

public class QuestStepDefinition
{
    [XmlIgnore]
	public StaticString Name { get; private set; }

	/// <summary>
	/// XmlSerializer can only write a string attribute, so the name is read and written through
	/// this string and kept in Name as a StaticString.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return Name; }
		set { Name = value; }
	}

  // === Choice ===
  [XmlElement(ElementName="Choice", Type=typeof(QuestStepChoiceDefinition))]
  [DefaultValue(null)]
  public QuestStepChoiceDefinition Choice { get; set; }

  // === QuestVariable ===
  [XmlElement(ElementName="Vars", Type=typeof(QuestVariablesDefinition))]
  public QuestVariablesDefinition Variables { get; set; }


  // === StartActions (Conditions and Actions) ===
  [XmlElement(ElementName="StartActions", Type=typeof(QuestStartActionsDefinition))]
  [DefaultValue(null)]
  public QuestStartActionsDefinition StartActions { get; set; }

  // === QuestObjectiveSet ===
  [XmlElement(ElementName="ObjectiveSet", Type=typeof(QuestObjectiveSetDefinition))]
  [DefaultValue(null)]
  public QuestObjectiveSetDefinition[] ObjectiveSets { get; set; }

  // === QuestReward ===
  [XmlElement(ElementName="Reward",			Type=typeof(QuestRewardItemDefinition))]
  [XmlElement(ElementName="PodiumReward",		Type=typeof(QuestPodiumRewardDefinition))]
  [DefaultValue(null)]
  public QuestRewardDefinition[] Rewards { get; set; }

  /// <summary>
  /// Searches the sets in array order and each set's objectives in order, returning the first
  /// objective whose name matches, or null. Sets whose Objectives is null are skipped.
  /// ObjectiveSets must not be null.
  /// </summary>
  public QuestObjectiveDefinition GetObjectiveDefinitionByName(StaticString name)
  {
    for(int i=0; i<ObjectiveSets.Length; i++)
    {
      QuestObjectiveSetDefinition set = ObjectiveSets[i];
      if(set.Objectives != null)
      {
        for(int j=0; j<set.Objectives.Length; j++)
        {
          QuestObjectiveDefinition objective = set.Objectives[j];
          if(objective.Name.Equals(name))
          {
            return objective;
          }
        }
      }
    }

    return null;
  }
}
