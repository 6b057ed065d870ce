/*
 * Acts as a quest tree node that succeeds when the empire event base class passes it an
 * election-action-applied event. If an action name is configured, the applied action's definition
 * must carry that name. Initialize binds the optional name to its quest variable before Execute
 * compares against it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
public class QuestExecutionTreeDecorator_ElectionActionApplied : QuestExecutionTreeDecorator_EmpireEvent<EventElectionActionApplied>
{
    public QuestExecutionTreeDecorator_ElectionActionApplied()
    {
    }
    /// <summary>
    /// The name is written after the base class's OutputEmpire element.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.ActionName = serializer.SerializeElement<QuestInputArgument>("ActionName", this.ActionName);
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ActionName")]
    [DefaultValue(null)]
    public QuestInputArgument ActionName
    {
        get;
        set;
    }
    /// <summary>
    /// Rebinds ActionName to the quest variable named by its VarName. If the variable is invalid,
    /// initialization fails.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.ActionName != null)
        {
            this.ActionName = new QuestInputArgument(this.ActionName.VarName, context.RetrieveQuestVariableByName(this.ActionName.VarName));
            if (!this.ActionName.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventElectionActionApplied e)
    {
        ElectionActionDefinition electionActionDefinition = e.ElectionActionDefinition;
        // The name comparison below reads the definition's Name, so the definition must be
        // present.
        Game.AssertNotNull(electionActionDefinition);
        if (this.ActionName != null)
        {
            string actionName = null;
            if (!this.ActionName.TryGetValue<string>(out actionName))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid election action name!", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
            }
            // Ordinal, case-sensitive match against the definition name. A mismatch keeps the node
            // Running.
            if (!electionActionDefinition.Name.Equals(actionName))
            {
                return QuestExecutionState.Running;
            }
        }
        // Any applied election action succeeds when no name is configured.
        return QuestExecutionState.Success;
    }
}
