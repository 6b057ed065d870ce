/*
 * Condition node that succeeds when two quest variables hold the same value. Its two arguments are
 * serialized under the element names Variable1 and Variable2, rebound to live quest variables by
 * name in Initialize, and compared in Execute, so Initialize must run and succeed before Execute.
 */
using System;
using System.ComponentModel;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeCondition_AreVariablesEqual : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable1")]
    public QuestInputArgument Variable1 { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable2"), DefaultValue(null)]
    public QuestInputArgument Variable2 { get; set; }
    
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Variable1 = serializer.SerializeElement<QuestInputArgument>("Variable1", this.Variable1);
        this.Variable2 = serializer.SerializeElement<QuestInputArgument>("Variable2", this.Variable2);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Replaces each serialized argument with one that keeps its VarName but carries the
        // variable the context finds under that name; both arguments are dereferenced here, so
        // neither may be null.
        this.Variable1 = new QuestInputArgument(this.Variable1.VarName, context.RetrieveQuestVariableByName(this.Variable1.VarName));
        this.Variable2 = new QuestInputArgument(this.Variable2.VarName, context.RetrieveQuestVariableByName(this.Variable2.VarName));
        // Initialization fails unless both lookups produced valid arguments.
        return this.Variable1.IsValid && this.Variable2.IsValid;
    }

    /// <summary>
    /// Determines if both members have the same value.
    /// </summary>
    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        // The comparison is delegated to HasSameValue; a mismatch maps to Failure, never to
        // Running.
        if (!this.Variable1.HasSameValue(this.Variable2))
        {
            return QuestExecutionState.Failure;
        }
        return QuestExecutionState.Success;
    }
}
