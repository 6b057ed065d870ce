/*
 * Copies one quest variable's value into another quest variable when run. Initialize binds both
 * arguments to their named quest variables and fails if either one is invalid. ApplyAction then
 * assigns the input's current value as the output variable's object and always succeeds.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class QuestExecutionTreeAction_CopyVariable : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_CopyVariable()
    {

    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable")]
    public QuestInputArgument Input { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Variable")]
    public QuestOutputArgument Output { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Input = serializer.SerializeElement("Input", this.Input);
        this.Output = serializer.SerializeElement("Output", this.Output);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (base.Initialize(context) == false)
        {
            return false;
        }

        // Both arguments are bound before validity is checked, so the returned result covers a
        // failure in either one.
        this.Input = new QuestInputArgument(this.Input.VarName, context.RetrieveQuestVariableByName(this.Input.VarName));
        this.Output = new QuestOutputArgument(this.Output.VarName, context.RetrieveQuestVariableByName(this.Output.VarName));

        return this.Input.IsValid && this.Output.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        // The value is read when the node runs, so the output gets whatever the input variable
        // holds at that moment, not at initialization.
        this.Output.OutputVariable.Object = this.Input.GetValue();
        return QuestExecutionState.Success;
    }
}
