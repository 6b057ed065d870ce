/*
 * Acts as a quest tree node that succeeds when a diplomatic contract reaches the configured state
 * and, optionally, involves given empires. The state is a serialized attribute and always takes
 * part in the check. The two empire inputs are optional elements that Initialize binds to quest
 * variables. Execute checks the state first, then tests each empire input against both sides of
 * the contract.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.ComponentModel;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_DiplomaticContractStateChanged : QuestExecutionTreeDecorator<EventDiplomaticContractStateChange>
{
    public QuestExecutionTreeDecorator_DiplomaticContractStateChanged()
    {
    }
    /// <summary>
    /// ContractState has no DefaultValue attribute, and it is matched on every event.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.ContractState = serializer.SerializeAttribute<DiplomaticContractState>("ContractState", this.ContractState);
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.OtherEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", this.OtherEmpire);
    }
    [XmlAttribute(AttributeName="ContractState")]
    public DiplomaticContractState ContractState
    {
        get;
        set;
    }
    /// <summary>
    /// Optional empire. It must be either the proposing or the receiving side of the contract.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    [DefaultValue(null)]
    public QuestInputArgument Empire
    {
        get;
        set;
    }
    /// <summary>
    /// Optional second empire, tested the same way as Empire.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OtherEmpire")]
    [DefaultValue(null)]
    public QuestInputArgument OtherEmpire
    {
        get;
        set;
    }
    /// <summary>
    /// Rebinds each present input to the quest variable named by its VarName. An invalid binding
    /// fails initialization.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.Empire != null)
        {
            this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
            if (!this.Empire.IsValid)
            {
                return false;
            }
        }
        if (this.OtherEmpire != null)
        {
            this.OtherEmpire = new QuestInputArgument(this.OtherEmpire.VarName, context.RetrieveQuestVariableByName(this.OtherEmpire.VarName));
            if (!this.OtherEmpire.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventDiplomaticContractStateChange e)
    {
        // Cheapest test first. A contract in any other state keeps the node Running, whatever the
        // empires are.
        if (e.DiplomaticContract.State != this.ContractState)
        {
            return QuestExecutionState.Running;
        }
        if (this.Empire != null)
        {
            Empire empire = null;
            if (!this.Empire.TryGetValue<Empire>(out empire))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                return QuestExecutionState.Running;
            }
            // Example: when A proposes to B, an Empire of A or B passes, and an Empire of C keeps
            // the node Running. The comparison is by reference.
            if (e.DiplomaticContract.EmpireWhichProposes != empire && e.DiplomaticContract.EmpireWhichReceives != empire)
            {
                return QuestExecutionState.Running;
            }
        }
        if (this.OtherEmpire != null)
        {
            Empire otherEmpire = null;
            if (!this.OtherEmpire.TryGetValue<Empire>(out otherEmpire))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid OtherEmpire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                return QuestExecutionState.Running;
            }
            // Each input is checked on its own, so the two inputs are not required to name
            // different sides of the contract.
            if (e.DiplomaticContract.EmpireWhichProposes != otherEmpire && e.DiplomaticContract.EmpireWhichReceives != otherEmpire)
            {
                return QuestExecutionState.Running;
            }
        }
        // Reached only when the state matches and every configured empire takes part in the
        // contract.
        return QuestExecutionState.Success;
    }
}
