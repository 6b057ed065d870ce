/*
 * Quest node that succeeds when an EventOutpostCreated reports an outpost, optionally only on a
 * given target planet, and then writes the outpost's star system node and planet to optional
 * output variables. SerializeElements reads the input and outputs, and Initialize rebinds
 * whichever are present to quest variables by name. Execute filters each event and fills the
 * outputs on success. A non-matching planet keeps the node Running and leaves the outputs
 * untouched.
 */
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
public class QuestExecutionTreeDecorator_OutpostCreated : QuestExecutionTreeDecorator_EmpireEvent<EventOutpostCreated>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planet")]
    [DefaultValue(null)]
    public QuestInputArgument TargetPlanet
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputSystem
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planet")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputPlanet
    {
        get;
        set;
    }
    public QuestExecutionTreeDecorator_OutpostCreated()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Element names here are TargetPlanet, OutputPlanet and OutputSystem, distinct from the
        // Input_ and Output_ XML names on the properties.
        TargetPlanet = serializer.SerializeElement<QuestInputArgument>("TargetPlanet", TargetPlanet);
        OutputPlanet = serializer.SerializeElement<QuestOutputArgument>("OutputPlanet", OutputPlanet);
        OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", OutputSystem);
    }
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (TargetPlanet != null)
        {
            TargetPlanet = new QuestInputArgument(TargetPlanet.VarName, context.RetrieveQuestVariableByName(TargetPlanet.VarName));
            if (!TargetPlanet.IsValid)
            {
                return false;
            }
        }
        if (OutputSystem != null)
        {
            OutputSystem = new QuestOutputArgument(OutputSystem.VarName, context.RetrieveQuestVariableByName(OutputSystem.VarName));
            if (!OutputSystem.IsValid)
            {
                return false;
            }
        }
        if (OutputPlanet != null)
        {
            OutputPlanet = new QuestOutputArgument(OutputPlanet.VarName, context.RetrieveQuestVariableByName(OutputPlanet.VarName));
            if (!OutputPlanet.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOutpostCreated e)
    {
        // System and planet are both taken from the event; the system is asserted non-null since
        // the system output reads its Node.
        ColonizedStarSystem colonizedStarSystem = e.ColonizedStarSystem;
        ColonizedPlanet colonizedPlanet = e.ColonizedPlanet;
        Game.AssertNotNull(colonizedStarSystem);
        // TargetPlanet is optional; without it, every outpost creation succeeds.
        if (TargetPlanet != null)
        {
            Planet targetPlanet = null;
            if (!TargetPlanet.TryGetValue<Planet>(out targetPlanet))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target planet !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
            }
            // Compares the Planet behind the colonized planet with the input planet; an outpost on
            // any other planet leaves the node Running.
            if (colonizedPlanet.Planet != targetPlanet)
            {
                return QuestExecutionState.Running;
            }
        }
        if (OutputSystem != null && OutputSystem.IsValid)
        {
            // The system output gets colonizedStarSystem.Node and the planet output below gets
            // colonizedPlanet.Planet, the same kind of object the TargetPlanet filter compares
            // against.
            OutputSystem.OutputVariable.Object = colonizedStarSystem.Node;
        }
        if (OutputPlanet != null && OutputPlanet.IsValid)
        {
            OutputPlanet.OutputVariable.Object = colonizedPlanet.Planet;
        }
        return QuestExecutionState.Success;
    }
}
