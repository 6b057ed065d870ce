/*
 * Decides whether a "fleet docked" event satisfies a quest step, then optionally publishes the
 * docking node, the fleet and its GUID to quest variables. Initialize first binds every configured
 * argument to the quest variable of the same name. Execute ignores events from non-major empires
 * and fleets tagged as automated. It then applies each configured filter: one target system, a
 * list of systems, a list of owning empires, one target fleet and a star-system type. Any mismatch
 * returns Running so the step keeps waiting, and Success is returned only after every configured
 * filter passes and the outputs are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
#pragma warning disable
/// <summary>
/// Version 1 is the point from which the Empires element is read; SerializeElements checks it
/// against this value.
/// </summary>
[SerializationVersion(1u)]
public class QuestExecutionTreeDecorator_FleetDocked : QuestExecutionTreeDecorator_EmpireEvent<EventFleetDocked>
{
    public QuestExecutionTreeDecorator_FleetDocked()
    {
    }
    /// <summary>
    /// The element order here is the order in which the serializer reads, so it must stay stable
    /// for saved data to load.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.System = serializer.SerializeElement<QuestInputArgument>("System", this.System);
        this.Systems = serializer.SerializeElement<QuestInputArgument>("Systems", this.Systems);
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.Empires = serializer.SerializeElement<QuestInputArgument>("Empires", this.Empires);
        }
        else
        {
            // Data saved below version 1 has an Empires entry that is skipped instead of read, so
            // Empires stays as it is and that filter is not applied.
            serializer.Skip("Empires");
        }
        this.Fleet = serializer.SerializeElement<QuestInputArgument>("Fleet", this.Fleet);
        this.SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", this.SystemType);
        this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
        this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
        this.OutputFleetGUID = serializer.SerializeElement<QuestOutputArgument>("OutputFleetGUID", this.OutputFleetGUID);
        
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System"), DefaultValue(null)]
    public QuestInputArgument System
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Systems"), DefaultValue(null)]
    public QuestInputArgument Systems
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires"), DefaultValue(null)]
    public QuestInputArgument Empires
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet"), DefaultValue(null)]
    public QuestInputArgument Fleet
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemType"), DefaultValue(null)]
    public QuestInputArgument SystemType
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node"), DefaultValue(null)]
    public QuestOutputArgument OutputNode
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Fleet"), DefaultValue(null)]
    public QuestOutputArgument OutputFleet
    {
        get;
        set;
    }
    
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_FleetGUID"), DefaultValue(null)]
    public QuestOutputArgument OutputFleetGUID
    {
        get;
        set;
    }
    /// <summary>
    /// Every non-null argument is rebound by VarName to its quest variable, and the first one that
    /// cannot be resolved makes initialization fail; null arguments are optional and ignored.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.System != null)
        {
            this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
            if (!this.System.IsValid)
            {
                return false;
            }
        }
        if (this.Systems != null)
        {
            this.Systems = new QuestInputArgument(this.Systems.VarName, context.RetrieveQuestVariableByName(this.Systems.VarName));
            if (!this.Systems.IsValid)
            {
                return false;
            }
        }
        if (this.Empires != null)
        {
            this.Empires = new QuestInputArgument(this.Empires.VarName, context.RetrieveQuestVariableByName(this.Empires.VarName));
            if (!this.Empires.IsValid)
            {
                return false;
            }
        }
        if (this.Fleet != null)
        {
            this.Fleet = new QuestInputArgument(this.Fleet.VarName, context.RetrieveQuestVariableByName(this.Fleet.VarName));
            if (!this.Fleet.IsValid)
            {
                return false;
            }
        }
        if (this.SystemType != null)
        {
            this.SystemType = new QuestInputArgument(this.SystemType.VarName, context.RetrieveQuestVariableByName(this.SystemType.VarName));
            if (!this.SystemType.IsValid)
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
        if (this.OutputFleet != null)
        {
            this.OutputFleet = new QuestOutputArgument(this.OutputFleet.VarName, context.RetrieveQuestVariableByName(this.OutputFleet.VarName));
            if (!this.OutputFleet.IsValid)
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
    /// <summary>
    /// Filters run in a fixed order and the first mismatch returns Running; outputs are set only on
    /// the Success path.
    /// </summary>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventFleetDocked e)
    {
        MajorEmpire majorEmpire = e.Empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return QuestExecutionState.Running;
        }
        Fleet fleet = e.Fleet;
        // Fleets carrying the automated-fleet tag never complete this step, whatever the other
        // filters say.
        if (fleet.SimulationObject.Tags.Contains(global::Fleet.AutomatedFleetDescriptorName)) {
            return QuestExecutionState.Running;
        }
        GameNode gameNode = e.GameNode;
        Game.AssertNotNull(gameNode);
        // A single target system must be the exact same GameNode instance as the docking node.
        if (this.System != null)
        {
            GameNode targetSystem = null;
            if (!this.System.TryGetValue<GameNode>(out targetSystem))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            // A null docking node never matches a configured System.
            if (gameNode == null || targetSystem != gameNode)
            {
                return QuestExecutionState.Running;
            }
        }
        // The node must appear in the Systems list by reference; a list that cannot be read as
        // GameNodes is logged and the event ignored.
        if (this.Systems != null)
        {
            IEnumerable<GameNode> nodes = null;
            if (!this.Systems.TryGetEnumerableValue<GameNode>(out nodes))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has invalid systems !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
                return QuestExecutionState.Running;
            }
            bool nodeListed = false;
            foreach (GameNode listedNode in nodes)
            {
                if (gameNode == listedNode)
                {
                    nodeListed = true;
                    break;
                }
            }
            if (!nodeListed)
            {
                return QuestExecutionState.Running;
            }
        }
        // The empires list is matched against the fleet's owning empire, not the event's empire,
        // and with an empty list no event can pass.
        if (this.Empires != null)
        {
            IEnumerable<Empire> empires = null;
            if (!this.Empires.TryGetEnumerableValue<Empire>(out empires))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has invalid empires !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
                return QuestExecutionState.Running;
            }
            bool ownerListed = false;
            foreach (Empire listedEmpire in empires)
            {
                if (fleet != null && fleet.Empire == listedEmpire)
                {
                    ownerListed = true;
                    break;
                }
            }
            if (!ownerListed)
            {
                return QuestExecutionState.Running;
            }
        }
        // The docked fleet must be the same Fleet instance as the one held in the Fleet variable.
        if (this.Fleet != null)
        {
            Fleet targetFleet = null;
            if (!this.Fleet.TryGetValue<Fleet>(out targetFleet))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            if (fleet == null || targetFleet != fleet)
            {
                return QuestExecutionState.Running;
            }
        }
        // The docking node must be a StarSystemNode whose Type equals the configured string;
        // docking at any other kind of node fails this filter.
        if (this.SystemType != null)
        {
            string systemType = null;
            if (!this.SystemType.TryGetValue<string>(out systemType))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            StarSystemNode starSystemNode = gameNode as StarSystemNode;
            if (starSystemNode == null || !starSystemNode.Type.Equals(systemType))
            {
                return QuestExecutionState.Running;
            }
        }
        // Each output is written only if it was configured and bound, so the quest sees the node,
        // the fleet and the GUID from the same successful event.
        if (this.OutputNode != null && this.OutputNode.IsValid)
        {
            this.OutputNode.OutputVariable.Object = gameNode;
        }
        if (this.OutputFleet != null && this.OutputFleet.IsValid)
        {
            this.OutputFleet.OutputVariable.Object = fleet;
        }
        if (this.OutputFleetGUID != null && this.OutputFleetGUID.IsValid)
        {
            this.OutputFleetGUID.OutputVariable.Object = fleet.GUID;
        }
        return QuestExecutionState.Success;
    }
}
