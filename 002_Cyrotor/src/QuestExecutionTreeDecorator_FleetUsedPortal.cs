/*
 * Decides whether a fleet's use of a portal satisfies a quest step, and can publish the fleet, the
 * node and their GUIDs to quest variables. Initialize binds each optional argument to its quest
 * variable by name. Execute ignores events from non-major empires, then optionally requires one
 * specific fleet. On a match it writes whichever outputs are configured and returns Success;
 * otherwise it returns Running so the step keeps waiting.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
#pragma warning disable

public class QuestExecutionTreeDecorator_FleetUsedPortal : QuestExecutionTreeDecorator_EmpireEvent<EventFleetUsedPortal>
{
    public QuestExecutionTreeDecorator_FleetUsedPortal() {
    }
    /// <summary>
    /// No version checks apply here, so all five elements are read on every load, always in this
    /// order.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Fleet = serializer.SerializeElement<QuestInputArgument>("Fleet", this.Fleet);
        this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
        this.OutputFleetGUID = serializer.SerializeElement<QuestOutputArgument>("OutputFleetGUID", this.OutputFleetGUID);
        this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
        this.OutputNodeGUID = serializer.SerializeElement<QuestOutputArgument>("OutputNodeGUID", this.OutputNodeGUID);
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet"), DefaultValue(null)]
    public QuestInputArgument Fleet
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
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node"), DefaultValue(null)]
    public QuestOutputArgument OutputNode
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_NodeGUID"), DefaultValue(null)]
    public QuestOutputArgument OutputNodeGUID
    {
        get;
        set;
    }
    /// <summary>
    /// Every configured argument is rebound by VarName to its quest variable, and the first one
    /// that does not resolve makes initialization fail. Null arguments are skipped as unused.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.Fleet != null)
        {
            this.Fleet = new QuestInputArgument(this.Fleet.VarName, context.RetrieveQuestVariableByName(this.Fleet.VarName));
            if (!this.Fleet.IsValid)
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
        if (this.OutputNode != null)
        {
            this.OutputNode = new QuestOutputArgument(this.OutputNode.VarName, context.RetrieveQuestVariableByName(this.OutputNode.VarName));
            if (!this.OutputNode.IsValid)
            {
                return false;
            }
        }
        if (this.OutputNodeGUID != null)
        {
            this.OutputNodeGUID = new QuestOutputArgument(this.OutputNodeGUID.VarName, context.RetrieveQuestVariableByName(this.OutputNodeGUID.VarName));
            if (!this.OutputNodeGUID.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// The node written to the outputs is the one carried by the event; without a Fleet filter, any
    /// portal use by a major empire's fleet completes the step.
    /// </summary>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventFleetUsedPortal e)
    {
        MajorEmpire majorEmpire = e.Empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return QuestExecutionState.Running;
        }
        Fleet fleet = e.Fleet;
        GameNode gameNode = e.GameNode;
        Game.AssertNotNull(gameNode);
        // Matching is by reference to the fleet held in the Fleet variable, and a null event fleet
        // never matches.
        if (this.Fleet != null)
        {
            Fleet a = null;
            if (!this.Fleet.TryGetValue<Fleet>(out a))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            if (fleet == null || a != fleet)
            {
                return QuestExecutionState.Running;
            }
        }
        if (this.OutputFleet != null && this.OutputFleet.IsValid)
        {
            this.OutputFleet.OutputVariable.Object = fleet;
        }
        if (this.OutputFleetGUID != null && this.OutputFleetGUID.IsValid)
        {
            // The GUID is stored as a ulong, so quest variables read through this output receive a
            // plain number and not the fleet object.
            this.OutputFleetGUID.OutputVariable.Object = (ulong)fleet.GUID;
        }
        if (this.OutputNode != null && this.OutputNode.IsValid)
        {
            this.OutputNode.OutputVariable.Object = gameNode;
        }
        if (this.OutputNodeGUID != null && this.OutputNodeGUID.IsValid)
        {
            // As with the fleet, the node's GUID is stored as a ulong.
            this.OutputNodeGUID.OutputVariable.Object = (ulong)gameNode.GUID;
        }
        return QuestExecutionState.Success;
    }
}
