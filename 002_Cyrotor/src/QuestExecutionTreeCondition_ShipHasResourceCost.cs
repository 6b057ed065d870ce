/*
 * Adds up a ship design's production costs in one named resource, with bonuses applied for the
 * ship's owning empire. It succeeds when the sum lies inside an optional minimum and maximum.
 * Initialize binds the required Ship and ResourceName, and each bound that is present, failing on
 * an invalid bound. Execute fails, logging an error, if any argument cannot be read with its
 * expected type.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_ShipHasResourceCost : QuestExecutionTreeCondition
{
    #region IXmlSerializable implementation

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Ship = serializer.SerializeElement<QuestInputArgument>("Ship", this.Ship);
        MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", MinimumAmount);
        MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", MaximumAmount);
        ResourceName = serializer.SerializeElement<QuestInputArgument>("ResourceName", ResourceName);
    }
    #endregion

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
    public QuestInputArgument Ship { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumAmount")]
    public QuestInputArgument MaximumAmount { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
    public QuestInputArgument ResourceName { get; set; }

    #region QuestExecutionTreeCondition implementation

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        this.Ship = new QuestInputArgument(this.Ship.VarName, context.RetrieveQuestVariableByName(this.Ship.VarName));
        if (MinimumAmount != null)
        {
            MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));
            if (!MinimumAmount.IsValid)
            {
                return false;
            }
        }
        if (MaximumAmount != null)
        {
            MaximumAmount = new QuestInputArgument(MaximumAmount.VarName, context.RetrieveQuestVariableByName(MaximumAmount.VarName));
            if (!MaximumAmount.IsValid)
            {
                return false;
            }
        }
        ResourceName = new QuestInputArgument(ResourceName.VarName, context.RetrieveQuestVariableByName(ResourceName.VarName));

        return this.Ship.IsValid && ResourceName.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Ship ship;
        int minimum = 0;
        // These defaults make a missing bound impose no limit. For example, with only a
        // MinimumAmount of 5, the accepted range is 5 to int.MaxValue.
        int maximum = int.MaxValue;

        if (!this.Ship.TryGetValue<Ship>(out ship))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Ship !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }

        // The null checks let either bound be left out, even though the bound properties carry no
        // DefaultValue attribute.
        if (MinimumAmount != null && !MinimumAmount.TryGetValue<int>(out minimum))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }
        if (MaximumAmount != null && !MaximumAmount.TryGetValue<int>(out maximum))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumAmount !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }

        string resName;
        if (!ResourceName.TryGetValue<string>(out resName))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid ResourceName !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }

        // The ship's empire is the context in which each cost and its bonuses are worked out.
        ICostResolutionContext costContext = ship.Empire;
        float value = 0f;
        // Every cost entry for the named resource is added. For example, two entries that resolve
        // to 10 and 15 give 25. Names are compared after converting the string to StaticString.
        for (int i = 0; i < ship.ShipDesign.Costs.Length; i++)
        {
            ICost cost = ship.ShipDesign.Costs[i];
            if (cost.ResourceName == (StaticString)resName)
            {
                value += DepartmentOfTheTreasury.GetProductionCostWithBonus(costContext, ship.ShipDesign, cost, null);
            }
        }

        // Both ends are inclusive, so a total of 25 with a maximum of 25 succeeds. A design with
        // no cost in the resource totals 0, and passes only if the minimum is 0 or less.
        if (value >= minimum && value <= maximum)
        {
            return QuestExecutionState.Success;
        }

        return QuestExecutionState.Failure;
    }
    #endregion
}
