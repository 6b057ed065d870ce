/*
 * Quest node that succeeds when an EventMinorEmpireIntegrated matches optional filters on which
 * major empire integrated which minor empire. SerializeElements reads the inputs, and Initialize
 * rebinds each one to its quest variable only when it is present. Execute compares the event's
 * empire and integrated minor empire against each input that was given. Any mismatch keeps the
 * node Running, and with neither input set every such event yields Success.
 */
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_MinorEmpireIntegrated : QuestExecutionTreeDecorator_EmpireEvent<EventMinorEmpireIntegrated>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName= "Input_MajorEmpire")]
    [DefaultValue(null)]
    public QuestInputArgument MajorEmpire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinorEmpire")]
    [DefaultValue(null)]
    public QuestInputArgument MinorEmpire { get; set; }

    public QuestExecutionTreeDecorator_MinorEmpireIntegrated()
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        MajorEmpire = serializer.SerializeElement<QuestInputArgument>("MajorEmpire", MajorEmpire);
        MinorEmpire = serializer.SerializeElement<QuestInputArgument>("MinorEmpire", MinorEmpire);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Each input is optional: a null argument means that filter is skipped, while one that is
        // present but does not resolve to a valid quest variable fails initialization.
        if (MajorEmpire != null)
        {
            MajorEmpire = new QuestInputArgument(MajorEmpire.VarName, context.RetrieveQuestVariableByName(MajorEmpire.VarName));
            if (!MajorEmpire.IsValid)
            {
                return false;
            }
        }
        if (MinorEmpire != null)
        {
            MinorEmpire = new QuestInputArgument(MinorEmpire.VarName, context.RetrieveQuestVariableByName(MinorEmpire.VarName));
            if (!MinorEmpire.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMinorEmpireIntegrated e)
    {
        // The event empire is cast to Empire so it can be compared with the value from
        // MajorEmpire; if the cast does not apply, the local is null.
        Empire empire = e.Empire as Empire;
        MinorEmpire integratedMinorEmpire = e.IntegratedMinorEmpire;
        if (MajorEmpire != null)
        {
            Empire majorEmpire = null;
            if (!MajorEmpire.TryGetValue<Empire>(out majorEmpire))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MajorEmpire !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
            }
            // Any empire other than the one held in the MajorEmpire variable keeps the node
            // Running, so the quest waits for a later integration event.
            if (empire != majorEmpire)
            {
                return QuestExecutionState.Running;
            }
        }
        if (MinorEmpire != null)
        {
            Empire minorEmpire = null;
            if (!MinorEmpire.TryGetValue<Empire>(out minorEmpire))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinorEmpire !", new object[]
                {
                    context.QuestDefinition.Name,
                    GetType().ToString()
                });
            }
            if (integratedMinorEmpire != minorEmpire)
            {
                return QuestExecutionState.Running;
            }
        }
        return QuestExecutionState.Success;
    }
}
