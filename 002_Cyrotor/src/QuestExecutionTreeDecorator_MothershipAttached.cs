/*
 * Quest node that succeeds when an EventMothershipAttached reports a mothership attached to a star
 * system matching the optional target system and system type inputs, then publishes that system to
 * optional output variables. SerializeElements reads the inputs and outputs, and Initialize
 * rebinds each present one to its quest variable. Execute checks the filters on each event. A
 * mismatch on either filter keeps the node Running; on success, the star system node and, when
 * configured, the exploited star system itself are written to the outputs.
 */
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
/// <summary>
/// Data at version 1 or higher carries the ColonizedStarSystem element, which SerializeElements
/// handles only from that version on.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_MothershipAttached : QuestExecutionTreeDecorator_EmpireEvent<EventMothershipAttached>
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
    [DefaultValue(null)]
    public QuestInputArgument TargetSystem
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemType")]
    [DefaultValue(null)]
    public QuestInputArgument SystemType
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
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedStarSystem
    {
        get;
        set;
    }
    public QuestExecutionTreeDecorator_MothershipAttached()
    {
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        TargetSystem = serializer.SerializeElement<QuestInputArgument>("SystemName", TargetSystem);
        SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", SystemType);
        OutputSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedSystem", OutputSystem);
        // For data below version 1 the ColonizedStarSystem element is not touched, so
        // OutputColonizedStarSystem keeps its current value, which for this auto-property starts
        // as null.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedStarSystem", OutputColonizedStarSystem);
        }
    }
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (TargetSystem != null)
        {
            TargetSystem = new QuestInputArgument(TargetSystem.VarName, context.RetrieveQuestVariableByName(TargetSystem.VarName));
            if (!TargetSystem.IsValid)
            {
                return false;
            }
        }
        if (SystemType != null)
        {
            SystemType = new QuestInputArgument(SystemType.VarName, context.RetrieveQuestVariableByName(SystemType.VarName));
            if (!SystemType.IsValid)
            {
                return false;
            }
        }
        // Output arguments are rebound to their named quest variables the same way as inputs, and
        // an unresolved output also fails initialization.
        if (OutputSystem != null)
        {
            OutputSystem = new QuestOutputArgument(OutputSystem.VarName, context.RetrieveQuestVariableByName(OutputSystem.VarName));
            if (!OutputSystem.IsValid)
            {
                return false;
            }
        }
        if (OutputColonizedStarSystem != null)
        {
            OutputColonizedStarSystem = new QuestOutputArgument(OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(OutputColonizedStarSystem.VarName));
            if (!OutputColonizedStarSystem.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventMothershipAttached e)
    {
        // The event's exploited system is asserted non-null because every filter and output below
        // reads from it.
        ExploitedStarSystem exploitedStarSystem = e.ExploitedStarSystem;
        Game.AssertNotNull(exploitedStarSystem);
        if (TargetSystem != null)
        {
            StarSystemNode targetSystem = null;
            if (!TargetSystem.TryGetValue<StarSystemNode>(out targetSystem))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
            }
            // Only the system named by TargetSystem counts; attachment anywhere else leaves the
            // node Running.
            if (exploitedStarSystem.Node != targetSystem)
            {
                return QuestExecutionState.Running;
            }
        }
        if (SystemType != null)
        {
            string systemType = null;
            if (!SystemType.TryGetValue<string>(out systemType))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[]
                {
            context.QuestDefinition.Name,
            GetType().ToString()
                });
            }
            // The type filter compares the attached node's Type with the input string through
            // Equals.
            if (!exploitedStarSystem.Node.Type.Equals(systemType))
            {
                return QuestExecutionState.Running;
            }
        }
        // Outputs are written only after every filter has passed, so a Running result never
        // overwrites them.
        if (OutputSystem != null && OutputSystem.IsValid)
        {
            OutputSystem.OutputVariable.Object = exploitedStarSystem.Node;
        }
        if (OutputColonizedStarSystem != null && OutputColonizedStarSystem.IsValid)
        {
            // This output receives the ExploitedStarSystem itself, while OutputSystem above
            // receives its StarSystemNode.
            OutputColonizedStarSystem.OutputVariable.Object = exploitedStarSystem;
        }
        return QuestExecutionState.Success;
    }
}
