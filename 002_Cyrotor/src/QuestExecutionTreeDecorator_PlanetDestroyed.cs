/*
 * Quest node that succeeds when an EventPlanetDestroyed matches optional filters on the destroyed
 * planet and on the event's SourceType and SourceGameplayType, then exposes the planet through an
 * optional output. SerializeElements reads the inputs and output, and Initialize rebinds each
 * present one to its quest variable by name. Execute applies the filters in the order planet,
 * type, gameplay type. Any mismatch keeps the node Running, while passing every given filter
 * writes the planet to OutputPlanet and returns Success.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
/// <summary>
/// At version 1 and later the Type and GameplayType elements are serialized; lower versions carry
/// only PlanetName and ColonizedPlanet.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_PlanetDestroyed : QuestExecutionTreeDecorator_EmpireEvent<EventPlanetDestroyed>

{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planet")]
    [DefaultValue(null)]
    public QuestInputArgument TargetPlanet
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Type")]
    [DefaultValue(null)]
    public QuestInputArgument Type
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_GameplayType")]
    [DefaultValue(null)]
    public QuestInputArgument GameplayType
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
    public QuestExecutionTreeDecorator_PlanetDestroyed()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        TargetPlanet = serializer.SerializeElement<QuestInputArgument>("PlanetName", TargetPlanet);
        OutputPlanet = serializer.SerializeElement<QuestOutputArgument>("ColonizedPlanet", OutputPlanet);
        // For data below version 1 these two elements are not touched, leaving the properties as
        // they were, null unless set elsewhere, which Execute treats as no filter.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            Type = serializer.SerializeElement<QuestInputArgument>("Type", Type);
            GameplayType = serializer.SerializeElement<QuestInputArgument>("GameplayType", GameplayType);
        }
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
        if (Type != null)
        {
            Type = new QuestInputArgument(Type.VarName, context.RetrieveQuestVariableByName(Type.VarName));
            if (!Type.IsValid)
            {
                return false;
            }
        }
        if (GameplayType != null)
        {
            GameplayType = new QuestInputArgument(GameplayType.VarName, context.RetrieveQuestVariableByName(GameplayType.VarName));
            if (!GameplayType.IsValid)
            {
                return false;
            }
        }
        if (TargetPlanet != null)
        {
            TargetPlanet = new QuestInputArgument(TargetPlanet.VarName, context.RetrieveQuestVariableByName(TargetPlanet.VarName));
            if (!TargetPlanet.IsValid)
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
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventPlanetDestroyed e)
    {
        Planet planet = e.Planet;
        // The destroyed planet is asserted non-null because it is compared with TargetPlanet and
        // written to the output.
        Game.AssertNotNull(planet);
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
            // Only the planet held by the TargetPlanet variable counts; destruction of any other
            // planet leaves the node Running.
            if (planet != targetPlanet)
            {
                return QuestExecutionState.Running;
            }
        }
        if (Type != null)
        {
            string type = null;
            if (!Type.TryGetValue<string>(out type))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Type !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
            }
            // The input string is cast to StaticString before comparing with SourceType; an
            // unequal value leaves the node Running.
            if (e.SourceType != (StaticString)type)
            {
                return QuestExecutionState.Running;
            }
        }
        if (GameplayType != null)
        {
            string gameplayType = null;
            if (!GameplayType.TryGetValue<string>(out gameplayType))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_GameplayType !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
            }
            // Same check for the gameplay type, reached only when the planet and type filters
            // passed or were absent.
            if (e.SourceGameplayType != (StaticString)gameplayType)
            {
                return QuestExecutionState.Running;
            }
        }
        // The output is written only on the success path after all filters, so it always refers to
        // a planet that satisfied them.
        if (OutputPlanet != null && OutputPlanet.IsValid)
        {
            OutputPlanet.OutputVariable.Object = planet;
        }
        return QuestExecutionState.Success;
    }
}
