/*
 * Describes a step's choice: the items offered, which index is chosen by default, and whether the
 * choice is decided by vote.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestStepChoiceDefinition
{
  [XmlElement(ElementName="ChoiceItem", Type=typeof(QuestStepChoiceItemDefinition))]
  public QuestStepChoiceItemDefinition[] ChoiceItems { get; set; }

  [XmlAttribute("DefaultChoiceIndex")]
  [DefaultValue(0)]
  public int DefaultChoiceIndex { get; set; }

  [XmlAttribute("IsVote")]
  [DefaultValue(false)]
  public bool IsVote { get; set; }
}
