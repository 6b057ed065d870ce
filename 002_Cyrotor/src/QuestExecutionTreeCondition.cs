/*
 * Base type for quest execution tree conditions. It adds two boolean flags, Inverted and
 * IsFailureCondition, both false by default, and serializes them as attributes.
 */
using System.ComponentModel;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public abstract class QuestExecutionTreeCondition : QuestExecutionTreeNode
{
    [XmlAttribute("Inverted"), DefaultValue(false)]
    public bool Inverted { get; set; }

    [XmlAttribute("IsFailureCondition"), DefaultValue(false)]
    public bool IsFailureCondition { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Each flag is passed through the serializer and replaced by the value it returns.
        this.Inverted = serializer.SerializeAttribute<bool>("Inverted", this.Inverted);
        this.IsFailureCondition = serializer.SerializeAttribute<bool>("IsFailureCondition", this.IsFailureCondition);
    }
}
