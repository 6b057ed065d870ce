/*
 * XML-mapped template for a quest AI hint, read with XmlSerializer and copied into QuestAIHint by
 * that class's constructor, which does not copy InputVariables.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestAIHintDefinition
{
    public QuestAIHintDefinition()
    {
    }

    [XmlAttribute(AttributeName = "Category")]
    [DefaultValue(QuestAIHintCategory.Minimal)]
    public QuestAIHintCategory Category { get; set; }

    /// <summary>
    /// The XML names differ from the property names: MinAutoResolutionTurn maps to
    /// MinResolutionTurn, and the same holds for the maximum turn and the probability.
    /// </summary>
    [XmlAttribute(AttributeName = "MinAutoResolutionTurn")]
    [DefaultValue(0)]
    public int MinResolutionTurn { get; set; }

    [DefaultValue(0)]
    [XmlAttribute(AttributeName = "MaxAutoResolutionTurn")]
    public int MaxResolutionTurn { get; set; }

    [DefaultValue(0f)]
    [XmlAttribute(AttributeName = "AutoResolutionProbability")]
    public float ResolutionProbability { get; set; }

    [DefaultValue(0f)]
    [XmlAttribute(AttributeName = "Motivation")]
    public float Motivation { get; set; }

    /// <summary>
    /// Each repeated Resource element becomes one array entry.
    /// </summary>
    [XmlElement(Type = typeof(QuestAIHintResources), ElementName = "Resource")]
    [DefaultValue(null)]
    public QuestAIHintResources[] Resources { get; set; }

    [DefaultValue(null)]
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Var")]
    public QuestInputArgument[] InputVariables { get; set; }
}
