/*
 * Quest node that succeeds when an EventLocalizedNameChanged is raised, either for any entity or
 * only for entities listed in an Entities input. SerializeElements reads the input, and Initialize
 * rebinds it to its quest variable when present. Execute then searches that input for the event's
 * name provider.
 */
using Cyrotor.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_NameChanged : QuestExecutionTreeDecorator<EventLocalizedNameChanged>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Entities")]
    [DefaultValue(null)]
    public QuestInputArgument Entities
    {
        get;
        set;
    }
    public QuestExecutionTreeDecorator_NameChanged()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        Entities = serializer.SerializeElement<QuestInputArgument>("Entities", Entities);
    }
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (Entities != null)
        {
            Entities = new QuestInputArgument(Entities.VarName, context.RetrieveQuestVariableByName(Entities.VarName));
            if (!Entities.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventLocalizedNameChanged e)
    {
        // Without an Entities input, any name change gives Success.
        if (Entities != null)
        {
            IEnumerable<ILocalizedNameProvider> entities;
            // The input must resolve to an enumerable of ILocalizedNameProvider; otherwise the
            // error is logged and the node keeps Running.
            if (!Entities.TryGetEnumerableValue<ILocalizedNameProvider>(out entities))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Entities !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
                return QuestExecutionState.Running;
            }
            bool found = false;
            // A linear scan stops at the first entity equal to the event's provider; an empty
            // enumeration never matches, so the node stays Running.
            foreach (ILocalizedNameProvider entity in entities)
            {
                if (e.LocalizedNameProvider == entity)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return QuestExecutionState.Running;
            }
        }
        return QuestExecutionState.Success;
    }
}
