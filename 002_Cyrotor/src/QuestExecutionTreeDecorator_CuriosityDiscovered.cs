/*
 * Acts as a quest tree node that succeeds when an empire's curiosity-discovered event passes
 * optional filters. The filters are discovery by fleet only, curiosity definition name, displayed
 * type, and a list of accepted curiosity GUIDs. On a match it publishes the planet, its star
 * system node, and, when a fleet did the discovery, the fleet GUID into quest output variables.
 * Initialize must run first, because it binds every input and output argument to its quest
 * variable. Execute reads and writes through those bound arguments. The filters run in order, and
 * the first failing one leaves the node Running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
public class QuestExecutionTreeDecorator_CuriosityDiscovered : QuestExecutionTreeDecorator_EmpireEvent<EventCuriosityDiscovered>
{
    public QuestExecutionTreeDecorator_CuriosityDiscovered()
    {
        this.OnlyAllowDiscoveryByFleet = false;  // default value when not specified -- false allows unit survey to complete the quest
    }
    /// <summary>
    /// The flag is an attribute rather than an element, so it is handled here, after the base
    /// class's attributes.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.OnlyAllowDiscoveryByFleet = serializer.SerializeAttribute<bool>("OnlyAllowDiscoveryByFleet", this.OnlyAllowDiscoveryByFleet);
    }
    /// <summary>
    /// Writes three inputs and then three outputs, after the base class's elements. Loading reads
    /// the same keys in the same order.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputCuriosityName = serializer.SerializeElement<QuestInputArgument>("InputCuriosityName", this.InputCuriosityName);
        this.InputCuriosityType = serializer.SerializeElement<QuestInputArgument>("InputCuriosityType", this.InputCuriosityType);
        this.InputCuriosityGUIDs = serializer.SerializeElement<QuestInputArgument>("InputCuriosityGUID", this.InputCuriosityGUIDs);
        this.OutputPlanet = serializer.SerializeElement<QuestOutputArgument>("OutputPlanet", this.OutputPlanet);
        this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
        this.OutputFleetGUID = serializer.SerializeElement<QuestOutputArgument>("OutputFleetGUID", this.OutputFleetGUID);
    }
    /// <summary>
    /// When true, only events of the EventCuriosityDiscoveredWithFleet subtype can complete the
    /// node.
    /// </summary>
    [XmlAttribute(AttributeName = "OnlyAllowDiscoveryByFleet")]
    [DefaultValue(false)]
    public bool OnlyAllowDiscoveryByFleet
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_CuriosityName")]
    [DefaultValue(null)]
    public QuestInputArgument InputCuriosityName
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DisplayedType")]
    [DefaultValue(null)]
    public QuestInputArgument InputCuriosityType
    {
        get;
        set;
    }
    /// <summary>
    /// Holds an enumerable of ulong. The discovered curiosity's GUID must equal one of its entries.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_CuriosityGUIDs")]
    [DefaultValue(null)]
    public QuestInputArgument InputCuriosityGUIDs
    {
        get;
        set;
    }
    /// <summary>
    /// Receives the planet on which the curiosity was found.
    /// </summary>
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planet")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputPlanet
    {
        get;
        set;
    }
    /// <summary>
    /// Receives that planet's StarSystemNode.
    /// </summary>
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputNode
    {
        get;
        set;
    }
    // Output of the Fleet used to discover the curiosity, if any
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_FleetGUID")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputFleetGUID
    {
        get;
        set;
    }
    /// <summary>
    /// Binds the six arguments in the order inputs, then outputs. The first one whose bound
    /// variable is invalid makes initialization return false, and the rest are left unbound.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.InputCuriosityName != null)
        {
            this.InputCuriosityName = new QuestInputArgument(this.InputCuriosityName.VarName, context.RetrieveQuestVariableByName(this.InputCuriosityName.VarName));
            if (!this.InputCuriosityName.IsValid)
            {
                return false;
            }
        }
        if (this.InputCuriosityType != null)
        {
            this.InputCuriosityType = new QuestInputArgument(this.InputCuriosityType.VarName, context.RetrieveQuestVariableByName(this.InputCuriosityType.VarName));
            if (!this.InputCuriosityType.IsValid)
            {
                return false;
            }
        }
        if (this.InputCuriosityGUIDs != null)
        {
            this.InputCuriosityGUIDs = new QuestInputArgument(this.InputCuriosityGUIDs.VarName, context.RetrieveQuestVariableByName(this.InputCuriosityGUIDs.VarName));
            if (!this.InputCuriosityGUIDs.IsValid)
            {
                return false;
            }
        }
        if (this.OutputPlanet != null)
        {
            this.OutputPlanet = new QuestOutputArgument(this.OutputPlanet.VarName, context.RetrieveQuestVariableByName(this.OutputPlanet.VarName));
            if (!this.OutputPlanet.IsValid)
            {
                return false;
            }
        }
        if (this.OutputNode != null)
        {
            this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
            if (!this.OutputNode.IsValid)
            {
                return false;
            }
        }
        if (this.OutputFleetGUID != null)
        {
            this.OutputFleetGUID = new QuestOutputArgument(this.OutputFleetGUID.VarName, context.RetrieveQuestVariableByName(this.OutputFleetGUID.VarName));
            if (!this.OutputFleetGUID.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventCuriosityDiscovered e)
    {
        // A discovery without a planet is ignored before any filter runs. This guarantees planet
        // is non-null when the outputs are written below.
        Planet planet = e.Planet;
		if (planet == null)
			return QuestExecutionState.Running;
        // A failed cast means the discovery was not reported as a fleet discovery. eventWithFleet
        // is kept so the fleet GUID output can use it later.
        EventCuriosityDiscoveredWithFleet eventWithFleet = e as EventCuriosityDiscoveredWithFleet;
        if (eventWithFleet == null)
        {
            if (this.OnlyAllowDiscoveryByFleet)
                return QuestExecutionState.Running; // quest requires the curiosity to be discovered by a fleet and not a unit survey
        }
        Curiosity curiosity = e.Curiosity;
        Game.AssertNotNull(curiosity);
        CuriosityDefinition curiosityDefinition = e.CuriosityDefinition;
        Game.AssertNotNull(curiosityDefinition);
        // string.Equals is ordinal and case-sensitive, so the configured name must match the
        // definition name exactly.
        if (this.InputCuriosityName != null)
        {
            string curiosityName = null;
            if (!this.InputCuriosityName.TryGetValue<string>(out curiosityName))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid curiosity name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
            }
            if (!curiosityDefinition.Name.Equals(curiosityName))
            {
                return QuestExecutionState.Running;
            }
        }
        if (this.InputCuriosityType != null)
        {
            string curiosityType = null;
            if (!this.InputCuriosityType.TryGetValue<string>(out curiosityType))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid curiosity type !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
            }
            // Compares the definition's DisplayedType with the configured value through Equals.
            if (!curiosityDefinition.DisplayedType.Equals(curiosityType))
            {
                return QuestExecutionState.Running;
            }
        }
        if (this.InputCuriosityGUIDs != null)
        {
            IEnumerable<ulong> values;
            if (!this.InputCuriosityGUIDs.TryGetEnumerableValue<ulong>(out values))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_CuriosityGUIDs !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
                // A value that is not an enumerable of ulong is logged, and the node stays
                // Running.
                return QuestExecutionState.Running;
            }
            // Linear scan. Example: values {10, 20} with a curiosity GUID of 20 sets found and
            // stops. An empty list never matches and keeps the node Running.
            bool found = false;
            foreach (ulong value in values)
            {
                if (curiosity.GUID.Equals(value))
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
        // Outputs are written only after every filter has passed, so a non-matching event never
        // overwrites them.
        if (this.OutputPlanet != null && this.OutputPlanet.IsValid)
        {
            this.OutputPlanet.OutputVariable.Object = planet;
        }
        if (this.OutputNode != null && this.OutputNode.IsValid)
        {
            this.OutputNode.OutputVariable.Object = planet.StarSystemNode;
        }
        if (this.OutputFleetGUID != null && this.OutputFleetGUID.IsValid)
        {
            if (eventWithFleet != null)
            {
                // A destroyed fleet is logged as an error, but its GUID is still written to the
                // output.
                if (eventWithFleet.Fleet.Destroyed)
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node tries to retrieve the GUID of a destroyed fleet! (GUID #{2})", new object[]
                    {
                        context.QuestDefinition.Name,
                        base.GetType().ToString(),
                        eventWithFleet.Fleet.GUID
                    });
                }
                this.OutputFleetGUID.OutputVariable.Object = eventWithFleet.Fleet.GUID;
            }
            else
            {
                // Lists every participant, each followed by a space, so the warning identifies
                // whose quest asked for a fleet that was not involved.
                StringBuilder participants = new StringBuilder();
                for (int p = 0; p < context.Participants.Length; p++)
                {
                    participants.Append(context.Participants[p].ToString());
                    participants.Append(" ");
                }
                Quest.LogWarning("[Quests] in quest {0}, a {1} node tries to retrieve the GUID of a fleet, but the curiosity was not discovered with a fleet! Participants: {2}", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString(),
                    participants.ToString()
                });
            }
        }
        // Success is returned even when the fleet GUID output could not be filled. That case only
        // produces a warning.
        return QuestExecutionState.Success;
    }
}
