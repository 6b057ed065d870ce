/*
 * Decides whether a "game node discovered" event satisfies a quest step, and can publish the
 * matching node and the empire's exploration percentage to quest variables. Initialize binds each
 * optional argument to its quest variable by name before any event arrives. Execute then filters
 * the event in turn: it must come from a major empire, name a listed node, come from a listed
 * empire, reach a minimum exploration state, come from a low enough previous state and meet a
 * minimum percentage. Any rejection returns Running so the step keeps waiting, and passing every
 * filter returns Success.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;


#pragma warning disable
/// <summary>
/// Version 2 matters because SerializeElements reads Empires only from version 1 and
/// OutputPercentage only from version 2, so older saved data leaves those arguments null.
/// </summary>
[SerializationVersion(2u)]
public class QuestExecutionTreeDecorator_ExploredNode : QuestExecutionTreeDecorator_EmpireEvent<EventGameNodeDiscovered>
{
    /// <summary>
    /// These values match the DefaultValue attributes on the two state properties, so an instance
    /// built in code and one read without those attributes start with the same thresholds.
    /// </summary>
    public QuestExecutionTreeDecorator_ExploredNode(){
        this.MinimumState = EntityExploration.State.Revealed;
        this.MaximumPreviousState = EntityExploration.State.Owned;
    }
    /// <summary>
    /// The base attributes go first, and the current value is passed as the fallback, so an
    /// attribute that is absent keeps the constructor default.
    /// </summary>
    public override void SerializeAttributes (IAttributesSerializer serializer, IVersionProvider versionProvider){
        base.SerializeAttributes(serializer, versionProvider);
        MinimumState = serializer.SerializeAttribute<EntityExploration.State>("MinimumState", MinimumState);
        MaximumPreviousState = serializer.SerializeAttribute<EntityExploration.State>("MaximumPreviousState", MaximumPreviousState);
    }
    /// <summary>
    /// Elements are read in a fixed order with version gates; a new element must get its own
    /// version check and a higher SerializationVersion, or older data would be read as if it held
    /// it.
    /// </summary>
    public override void SerializeElements (IElementsSerializer serializer, IVersionProvider versionProvider){
        base.SerializeElements(serializer, versionProvider);
        MinimumPercentage = serializer.SerializeElement<QuestInputArgument>("MinimumPercentage", MinimumPercentage);
        OutputNode = serializer.SerializeElement<QuestOutputArgument>("OutputNode", OutputNode);
        NodeList = serializer.SerializeElement<QuestInputArgument>("InputNode", NodeList);
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            Empires = serializer.SerializeElement<QuestInputArgument>("Empires", Empires);
        }
        if (versionNumber >= 2u)
        {
            OutputPercentage = serializer.SerializeElement<QuestOutputArgument>("OutputPercentage", OutputPercentage);
        }
    }
    [XmlAttribute(AttributeName = "MinimumState"), DefaultValue(EntityExploration.State.Revealed)]
    public EntityExploration.State MinimumState { get; set; }
    [XmlAttribute(AttributeName = "MaximumPreviousState"), DefaultValue(EntityExploration.State.Owned)]
    public EntityExploration.State MaximumPreviousState { get; set; }


    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NodeList"), DefaultValue(null)]
    public QuestInputArgument NodeList { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires"), DefaultValue(null)]
    public QuestInputArgument Empires { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumPercentage"), DefaultValue(null)]
    public QuestInputArgument MinimumPercentage { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Node"), DefaultValue(null)]
    public QuestOutputArgument OutputNode { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Percentage"), DefaultValue(null)]
    public QuestOutputArgument OutputPercentage { get; set; }

    /// <summary>
    /// Each non-null argument is replaced by one bound to the quest variable of the same VarName,
    /// and one unresolved variable fails the whole initialization. A null argument means that
    /// filter or output is unused, so it is skipped.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context){
        if (!base.Initialize(context))
        {
            return false;
        }
        if (this.NodeList != null)
        {
            this.NodeList = new QuestInputArgument(this.NodeList.VarName, context.RetrieveQuestVariableByName(this.NodeList.VarName));
            if (!this.NodeList.IsValid)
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
        if (this.MinimumPercentage != null)
        {
            this.MinimumPercentage = new QuestInputArgument(this.MinimumPercentage.VarName, context.RetrieveQuestVariableByName(this.MinimumPercentage.VarName));
            if (!this.MinimumPercentage.IsValid)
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
        if (this.OutputPercentage != null)
        {
            this.OutputPercentage = new QuestOutputArgument(this.OutputPercentage.VarName, context.RetrieveQuestVariableByName(this.OutputPercentage.VarName));
            if (!this.OutputPercentage.IsValid)
            {
                return false;
            }
        }
        
        return true;
    }
    /// <summary>
    /// Running means "not this event, keep listening"; Success means the event passed every
    /// configured filter and the outputs have been written.
    /// </summary>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGameNodeDiscovered e)
    {
        MajorEmpire majorEmpire = e.Empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return QuestExecutionState.Running;
        }
        GameNode gameNode = e.GameNode;
        Game.AssertNotNull(gameNode);
        if (NodeList != null)
        {
            IEnumerable<GameNode> nodes = null;
            // Only a list that cannot be read as GameNodes is logged, and the event is then
            // ignored instead of matched.
            if (!NodeList.TryGetEnumerableValue<GameNode>(out nodes))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input NodeList !", 
                    new object[] 
                    {
                        context.QuestDefinition.Name,
                        base.GetType().ToString()
                    });
                return QuestExecutionState.Running;
            }
            bool isNodeListed = false;
            // Membership uses reference equality on GameNode, stopping at the first hit; an empty
            // list rejects every event.
            foreach (GameNode listedNode in nodes)
            {
                if (listedNode == gameNode)
                {
                    isNodeListed = true;
                    break;
                }
            }
            if (!isNodeListed)
            {
                return QuestExecutionState.Running;
            }
        }
        DepartmentOfTheInterior departmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        // The ratio is taken over the whole empire at MinimumState, not just this node. For
        // example, 0.456 becomes 45.6 and is floored to 45, so a minimum of 46 would keep the step
        // Running.
        float percentage = departmentOfTheInterior.GetNodesExplorationProgressRatio(MinimumState);
        int percentageInt = Mathf.FloorToInt(percentage * 100);
        // The percentage is written before the empire, state and percentage filters run, so the
        // variable is updated even for events that are then rejected.
        if (OutputPercentage != null) {
            OutputPercentage.OutputVariable.Object = percentageInt;
        }
        if (Empires != null)
        {
            IEnumerable<Empire> empires = null;
            if (!Empires.TryGetEnumerableValue<Empire>(out empires))
            {
                Data.LogError("[Quests] in quest {0}, a {1} node has invalid empires !", new object[]
                {
                    context.QuestDefinition.Name,
                    base.GetType().ToString()
                });
                return QuestExecutionState.Running;
            }
            bool isEmpireListed = false;
            foreach (Empire listedEmpire in empires)
            {
                if (majorEmpire == listedEmpire)
                {
                    isEmpireListed = true;
                    break;
                }
            }
            if (!isEmpireListed)
            {
                return QuestExecutionState.Running;
            }
        }
        // States are compared by enum order: the empire's current state for this node must be at
        // least MinimumState.
        if (gameNode.Exploration.GetState(majorEmpire) < MinimumState)
        {
            return QuestExecutionState.Running;
        }
        // The previous state must not exceed MaximumPreviousState, which limits which earlier
        // states can lead to a match.
        if (e.PreviousState > this.MaximumPreviousState)
        {
            return QuestExecutionState.Running;
        }
        // With a minimum of 50, a percentageInt of 49 keeps waiting, while 50 or more passes.
        if (MinimumPercentage != null ) {
            int minimum = 0;
            if (!MinimumPercentage.TryGetValue<int>(out minimum))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum percentage !", 
                    new object[] {
                        context.QuestDefinition.Name, 
                        base.GetType().ToString()
                    });
            }
            if (percentageInt < minimum) {
                return QuestExecutionState.Running;
            }
        }
        // The node is written only once all filters pass, so the output variable never holds a
        // rejected node.
        if (OutputNode != null && OutputNode.IsValid)
        {
            OutputNode.OutputVariable.Object = gameNode;
            
        }
        return QuestExecutionState.Success;
    }
}
