/*
 * Checks how an empire's manpower is split between infantry, tanks and planes, against optional
 * minimum and maximum percentages for each type. Initialize binds the required Empire argument and
 * each bound that is present. It fails as soon as a present bound is invalid. Execute reads one
 * manpower weight per troop type and turns the three weights into shares of their sum. It then
 * tests each present bound in a fixed order and fails on the first bound whose value cannot be
 * read as an int or whose range the share breaks. A bound left null is skipped in both methods.
 */
using System;
using System.ComponentModel;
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

public class QuestExecutionTreeCondition_ManpowerDistribution : QuestExecutionTreeCondition
{
    #region IXmlSerializable implementation

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The serializer's element names drop the "Input_" prefix that the XmlSerializer
        // attributes use.
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        MinimumInfantryPercent = serializer.SerializeElement<QuestInputArgument>("MinimumInfantryPercent", MinimumInfantryPercent);
        MaximumInfantryPercent = serializer.SerializeElement<QuestInputArgument>("MaximumInfantryPercent", MaximumInfantryPercent);
        MinimumTankPercent = serializer.SerializeElement<QuestInputArgument>("MinimumTankPercent", MinimumTankPercent);
        MaximumTankPercent = serializer.SerializeElement<QuestInputArgument>("MaximumTankPercent", MaximumTankPercent);
        MinimumPlanePercent = serializer.SerializeElement<QuestInputArgument>("MinimumPlanePercent", MinimumPlanePercent);
        MaximumPlanePercent = serializer.SerializeElement<QuestInputArgument>("MaximumPlanePercent", MaximumPlanePercent);
    }
    #endregion

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }
    /// <summary>
    /// DefaultValue(null) marks the six percentage bounds as optional. A null bound is never bound
    /// or tested, while Empire has no such default and is always required.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumInfantryPercent"), DefaultValue(null)]
    public QuestInputArgument MinimumInfantryPercent { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumInfantryPercent"), DefaultValue(null)]
    public QuestInputArgument MaximumInfantryPercent { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumTankPercent"), DefaultValue(null)]
    public QuestInputArgument MinimumTankPercent { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumTankPercent"), DefaultValue(null)]
    public QuestInputArgument MaximumTankPercent { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumPlanePercent"), DefaultValue(null)]
    public QuestInputArgument MinimumPlanePercent { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumPlanePercent"), DefaultValue(null)]
    public QuestInputArgument MaximumPlanePercent { get; set; }

    #region QuestExecutionTreeCondition implementation

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // Empire is bound without a null check, but its validity is only tested on return. So an
        // invalid optional bound makes Initialize fail before Empire's state is considered.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        // Each optional bound follows the same pattern: it is rebound from its variable name, and
        // Initialize returns false at once if the rebound argument is invalid.
        if (MinimumInfantryPercent != null)
        {
            MinimumInfantryPercent = new QuestInputArgument(MinimumInfantryPercent.VarName, context.RetrieveQuestVariableByName(MinimumInfantryPercent.VarName));
            if (!MinimumInfantryPercent.IsValid)
            {
                return false;
            }
        }
        if (MaximumInfantryPercent != null)
        {
            MaximumInfantryPercent = new QuestInputArgument(MaximumInfantryPercent.VarName, context.RetrieveQuestVariableByName(MaximumInfantryPercent.VarName));
            if (!MaximumInfantryPercent.IsValid)
            {
                return false;
            }
        }
        if (MinimumTankPercent != null)
        {
            MinimumTankPercent = new QuestInputArgument(MinimumTankPercent.VarName, context.RetrieveQuestVariableByName(MinimumTankPercent.VarName));
            if (!MinimumTankPercent.IsValid)
            {
                return false;
            }
        }
        if (MaximumTankPercent != null)
        {
            MaximumTankPercent = new QuestInputArgument(MaximumTankPercent.VarName, context.RetrieveQuestVariableByName(MaximumTankPercent.VarName));
            if (!MaximumTankPercent.IsValid)
            {
                return false;
            }
        }
        if (MinimumPlanePercent != null)
        {
            MinimumPlanePercent = new QuestInputArgument(MinimumPlanePercent.VarName, context.RetrieveQuestVariableByName(MinimumPlanePercent.VarName));
            if (!MinimumPlanePercent.IsValid)
            {
                return false;
            }
        }
        if (MaximumPlanePercent != null)
        {
            MaximumPlanePercent = new QuestInputArgument(MaximumPlanePercent.VarName, context.RetrieveQuestVariableByName(MaximumPlanePercent.VarName));
            if (!MaximumPlanePercent.IsValid)
            {
                return false;
            }
        }
        
        // Reached only when every present bound is valid, so the result now depends on Empire
        // alone.
        return this.Empire.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire target = null;
        // Fails with a logged error when the Empire variable does not hold an Empire.
        if (!this.Empire.TryGetValue<Empire>(out target))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }

        // The property name is built by formatting one shared template with the troop type's enum
        // name, so all three weights are read the same way.
        var infantryWeight = target.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, GroundBattleTroopType.Infantry.ToString()));
        var tankWeight = target.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, GroundBattleTroopType.Tank.ToString()));
        var planeWeight = target.GetPropertyValue(string.Format(SimulationProperties.Empire.TroopTypeManpowerWeight, GroundBattleTroopType.Plane.ToString()));
        var totalWeight = infantryWeight + tankWeight + planeWeight;
        // Shares are on a 0–100 scale. For example, weights 6, 3 and 1 give a total of 10 and
        // shares of 60, 30 and 10.
        // An empire with no manpower weight has shares of 0.
        var infantryPct = totalWeight == 0 ? 0 : infantryWeight * 100 / totalWeight;
        var tankPct = totalWeight == 0 ? 0 : tankWeight * 100 / totalWeight;
        var planePct = totalWeight == 0 ? 0 : planeWeight * 100 / totalWeight;

        // Each bound's value is read again on every execution rather than cached in Initialize, so
        // a change to the quest variable between executions changes the outcome.
        if (MinimumInfantryPercent != null)
        {
            int percent = 0;
            // A bound that does not hold an int is treated as a configuration error: it is logged
            // and fails the condition, rather than being ignored.
            if (!MinimumInfantryPercent.TryGetValue<int>(out percent))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumInfantryPercent !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            // Minimums are inclusive: a 60 share with a minimum of 60 passes, and 59 fails. With a
            // total weight of 0 every share is 0, so any minimum above 0 fails.
            if (infantryPct < percent)
            {
                return QuestExecutionState.Failure;
            }
        }
        if (MaximumInfantryPercent != null)
        {
            int percent = 0;
            if (!MaximumInfantryPercent.TryGetValue<int>(out percent))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumInfantryPercent !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            // Maximums are inclusive: a 60 share with a maximum of 60 passes, and a maximum of 59
            // fails. With a total weight of 0, any maximum of 0 or more passes.
            if (infantryPct > percent)
            {
                return QuestExecutionState.Failure;
            }
        }
        // The tank and plane bounds repeat the infantry checks against their own shares.
        if (MinimumTankPercent != null)
        {
            int percent = 0;
            if (!MinimumTankPercent.TryGetValue<int>(out percent))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumTankPercent !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            if (tankPct < percent)
            {
                return QuestExecutionState.Failure;
            }
        }
        if (MaximumTankPercent != null)
        {
            int percent = 0;
            if (!MaximumTankPercent.TryGetValue<int>(out percent))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumTankPercent !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            if (tankPct > percent)
            {
                return QuestExecutionState.Failure;
            }
        }
        if (MinimumPlanePercent != null)
        {
            int percent = 0;
            if (!MinimumPlanePercent.TryGetValue<int>(out percent))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumPlanePercent !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            if (planePct < percent)
            {
                return QuestExecutionState.Failure;
            }
        }
        if (MaximumPlanePercent != null)
        {
            int percent = 0;
            if (!MaximumPlanePercent.TryGetValue<int>(out percent))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumPlanePercent !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            if (planePct > percent)
            {
                return QuestExecutionState.Failure;
            }
        }

        // With no bounds given, any empire that resolves succeeds, whatever its weights.
        return QuestExecutionState.Success;
    }
    #endregion
}
