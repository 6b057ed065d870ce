/*
 * Waits for diplomatic relation change events and turns one into success. Initialize must run
 * first: it resolves the optional empire arguments from the quest's variables by name and fails
 * the node when a name resolves to nothing valid. Each event is then checked by Execute against
 * the wanted state and against those empires through IsInRelation. RelationState is saved as an
 * attribute and the two arguments as elements.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Quest step that succeeds when a diplomatic relation between two empires enters the state named
/// RelationState (any state when it is empty). Input_Empire and Input_OtherEmpire, when given, must
/// be the two empires of the relation, in either order.
/// </summary>
public class QuestExecutionTreeDecorator_DiplomaticRelationChanged : QuestExecutionTreeDecorator<EventDiplomaticRelationChange>
{
    public QuestExecutionTreeDecorator_DiplomaticRelationChanged()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The serializer's result is assigned back, so the property takes whatever the serializer
        // returns.
        this.RelationState = serializer.SerializeAttribute<string>("RelationState", this.RelationState);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.OtherEmpire = serializer.SerializeElement<QuestInputArgument>("OtherEmpire", this.OtherEmpire);
    }

    [XmlAttribute(AttributeName = "RelationState")]
    [DefaultValue(null)]
    public string RelationState
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    [DefaultValue(null)]
    public QuestInputArgument Empire
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_OtherEmpire")]
    [DefaultValue(null)]
    public QuestInputArgument OtherEmpire
    {
        get;
        set;
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.Empire != null)
        {
            // Only VarName survives from the parsed argument; the new argument carries the
            // variable's value in this quest's context.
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

    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventDiplomaticRelationChange e)
    {
        // A mismatched state does not fail the node; it stays Running and waits for a later event.
        if (!string.IsNullOrEmpty(this.RelationState) && e.NewStateName != (StaticString)this.RelationState)
        {
            return QuestExecutionState.Running;
        }
        // Both checks must pass, and a null argument passes its own, so with neither input set
        // every relation change in the right state succeeds.
        if (!this.IsInRelation(context, this.Empire, "Empire", e) || !this.IsInRelation(context, this.OtherEmpire, "OtherEmpire", e))
        {
            return QuestExecutionState.Running;
        }
        return QuestExecutionState.Success;
    }

    private bool IsInRelation(IQuestExecutionContext context, QuestInputArgument argument, string argumentName, EventDiplomaticRelationChange e)
    {
        if (argument == null)
        {
            return true;
        }
        Empire empire = null;
        if (!argument.TryGetValue<Empire>(out empire))
        {
            // A value that is not an Empire is logged and treated as not in the relation, so the
            // node keeps Running on every event.
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid {2} !", new object[]
            {
                context.QuestDefinition.Name,
                base.GetType().ToString(),
                argumentName
            });
            return false;
        }
        // Either side may match: with Empire A, an event between B and A passes just as one
        // between A and B.
        return e.Empire == empire || e.OtherEmpire == empire;
    }
}
