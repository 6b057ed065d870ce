/*
 * One selectable item, naming the objective set it leads to and its prerequisites.
 */
using System;
using System.Xml.Serialization;

public class QuestStepChoiceItemDefinition
{
  [XmlAttribute("ObjectiveSetIndex")]
  public int ObjectiveSetIndex { get; set; }

  [XmlElement(ElementName="Prerequisites", Type=typeof(QuestPrerequisitesDefinition))]
  public QuestPrerequisitesDefinition[] QuestPrerequisites { get; set; }
}
