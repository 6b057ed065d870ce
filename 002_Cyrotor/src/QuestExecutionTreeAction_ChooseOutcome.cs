/*
 * Tells the quest execution context which named outcome to pick when this node runs. Name is kept
 * as a StaticString, and XmlSerializableName converts it to and from a plain string so
 * XmlSerializer can store it as the Name attribute.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class QuestExecutionTreeAction_ChooseOutcome : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_ChooseOutcome()
    {

    }

    [XmlIgnore]
    public StaticString Name { get; set; }
    
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return (string) Name; }
        set { Name = (StaticString) value; }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The custom attribute serializer uses the same Name attribute and wraps the value it
        // reads in a new StaticString.
        this.Name = new StaticString(serializer.SerializeAttribute("Name", this.Name));
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        Game.AssertNotNull(context);
        context.ChooseOutcome(Name);
        return QuestExecutionState.Success;
    }
}
