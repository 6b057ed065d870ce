/*
 * Decides whether a change in a garrison's composition leaves a fleet with a ship count inside a
 * configured range, and can publish that fleet and its node to quest variables. Initialize binds
 * each optional argument to its quest variable by name. Execute ignores garrisons that are not
 * fleets, then applies the optional fleet filter, maximum count and minimum count. Any mismatch
 * returns Running so the step keeps waiting, and passing every filter writes the outputs and
 * returns Success.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;

#pragma warning disable

public class QuestExecutionTreeDecorator_FleetHasShipCount : QuestExecutionTreeDecorator_EmpireEvent<EventGarrisonCompositionChanged>
{
    public QuestExecutionTreeDecorator_FleetHasShipCount()
    {
    }
    /// <summary>
    /// With no version checks, all five elements are always read in this order, and each missing
    /// one leaves the current value as the fallback.
    /// </summary>
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.InputFleet = serializer.SerializeElement<QuestInputArgument>("InputFleet", this.InputFleet);
        this.MinCount = serializer.SerializeElement<QuestInputArgument>("MinCount", this.MinCount);
        this.MaxCount = serializer.SerializeElement<QuestInputArgument>("MaxCount", this.MaxCount);
        this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
        this.OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", this.OutputNode);
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet"), DefaultValue(null)]
    public QuestInputArgument InputFleet
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinCount"), DefaultValue(null)]
    public QuestInputArgument MinCount
    {
        get;
        set;
    }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaxCount"), DefaultValue(null)]
    public QuestInputArgument MaxCount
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
    /// <summary>
    /// Each configured argument is rebound to the quest variable named by its VarName, and one
    /// unresolved variable fails initialization. Unset arguments stay null, which disables that
    /// filter or output.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.InputFleet != null)
        {
            this.InputFleet = new QuestInputArgument(this.InputFleet.VarName, context.RetrieveQuestVariableByName(this.InputFleet.VarName));
            if (!this.InputFleet.IsValid)
            {
                return false;
            }
        }
        if (this.MinCount != null)
        {
            this.MinCount = new QuestInputArgument(this.MinCount.VarName, context.RetrieveQuestVariableByName(this.MinCount.VarName));
            if (!this.MinCount.IsValid)
            {
                return false;
            }
        }
        if (this.MaxCount != null)
        {
            this.MaxCount = new QuestInputArgument(this.MaxCount.VarName, context.RetrieveQuestVariableByName(this.MaxCount.VarName));
            if (!this.MaxCount.IsValid)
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
        return true;
    }
    /// <summary>
    /// Unlike the other event handlers, the event's empire is not checked here; only the garrison's
    /// type and the filters below decide the result.
    /// </summary>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGarrisonCompositionChanged e)
    {
        // Composition changes on garrisons that are not fleets never complete this step.
        Fleet fleet = e.Garrison as Fleet;
        if (fleet == null)
        {
            return QuestExecutionState.Running;
        }
        GameNode gameNode = e.GameNode;
        Game.AssertNotNull(gameNode);
        // With a fleet filter set, only the exact Fleet instance held in the variable can match.
        if (this.InputFleet != null)
        {
            Fleet a = null;
            if (!this.InputFleet.TryGetValue<Fleet>(out a))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            if (a != fleet)
            {
                return QuestExecutionState.Running;
            }
        }
        // The range is inclusive on both ends. For example, with MinCount 2 and MaxCount 5, fleets
        // of 2 to 5 ships pass, while 6 ships fails here and 1 ship fails the minimum check below.
        if (this.MaxCount != null)
        {
            int maxCount = 0;
            if (!this.MaxCount.TryGetValue<int>(out maxCount))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum count !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            if (maxCount < fleet.ShipsCount)
            {
                return QuestExecutionState.Running;
            }
        }
        // Either bound may be set alone, so setting only MinCount 3 accepts any fleet with three
        // or more ships.
        if (this.MinCount != null)
        {
            int minCount = 0;
            if (!this.MinCount.TryGetValue<int>(out minCount))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum count !", new object[]
                {
                    context.QuestDefinition.Name, 
                    base.GetType().ToString()
                });
            }
            if (minCount > fleet.ShipsCount)
            {
                return QuestExecutionState.Running;
            }
        }
        // The node comes from the event and the fleet from its garrison; both are written only
        // after all count checks pass.
        if (this.OutputNode != null && this.OutputNode.IsValid)
        {
            this.OutputNode.OutputVariable.Object = gameNode;
        }
        if (this.OutputFleet != null && this.OutputFleet.IsValid)
        {
            this.OutputFleet.OutputVariable.Object = fleet;
        }
        return QuestExecutionState.Success;
    }
}
