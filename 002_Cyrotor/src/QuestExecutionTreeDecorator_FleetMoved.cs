/*
 * Decides whether the start of a fleet's move satisfies a quest step, and can publish the moving
 * fleet and its GUID to quest variables. Initialize binds each optional argument to its quest
 * variable by name. Execute ignores events from non-major empires, then optionally requires one
 * specific fleet. On a match it writes the outputs and returns Success; otherwise it returns
 * Running and the step keeps waiting.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
#pragma warning disable

public class QuestExecutionTreeDecorator_FleetMoved : QuestExecutionTreeDecorator_EmpireEvent<EventFleetMoveStarted>
{
    public QuestExecutionTreeDecorator_FleetMoved() {
    }
    /// <summary>
    /// No version checks apply, so these three elements are always read in this order.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Fleet = serializer.SerializeElement<QuestInputArgument>("Fleet", this.Fleet);
        this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
        this.OutputFleetGUID = serializer.SerializeElement<QuestOutputArgument>("OutputFleetGUID", this.OutputFleetGUID);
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
    
    /// <summary>
    /// Each configured argument is rebound by VarName to its quest variable, and any failure to
    /// resolve one fails initialization; null arguments are optional.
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
        return true;
    }
    /// <summary>
    /// Without a Fleet filter, any move started by a major empire's fleet completes the step.
    /// </summary>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventFleetMoveStarted e)
    {
        MajorEmpire majorEmpire = e.Empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return QuestExecutionState.Running;
        }
        Fleet fleet = e.Fleet;
        GameNode gameNode = e.GameNode;
        Game.AssertNotNull(gameNode);
        // The moving fleet must be the same instance as the one held in the Fleet variable, and a
        // null event fleet never matches.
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
        // Outputs are written only on the Success path and only for arguments that were configured
        // and bound.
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
