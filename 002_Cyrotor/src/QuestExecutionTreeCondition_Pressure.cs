/*
 * Counts the other major empires toward which a given empire applies diplomatic pressure within a
 * range, optionally only among a set of target empires. It succeeds when that count reaches
 * MinimumAmount. Initialize binds the required Empire, MinimumAmount and MinimumPressureValue,
 * plus TargetEmpires and MaximumPressureValue when they are present. Execute fails, logging an
 * error, on any argument it cannot read or if the empire has no foreign-affairs agency. It then
 * scans every empire in the game.
 */
using System;
using System.Linq;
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
using System.Collections.Generic;
using System.ComponentModel;

public class QuestExecutionTreeCondition_Pressure : QuestExecutionTreeCondition
{
    #region IXmlSerializable implementation

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", MinimumAmount);
        MinimumPressureValue = serializer.SerializeElement<QuestInputArgument>("MinimumPressureValue", MinimumPressureValue);
        TargetEmpires = serializer.SerializeElement<QuestInputArgument>("TargetEmpires", TargetEmpires);
        MaximumPressureValue = serializer.SerializeElement<QuestInputArgument>("MaximumPressureValue", MaximumPressureValue);
    }
    #endregion

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumPressureValue")]
    public QuestInputArgument MinimumPressureValue { get; set; }
    /// <summary>
    /// TargetEmpires and MaximumPressureValue are optional. When null, they mean "any major empire"
    /// and "no upper limit".
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TargetEmpires"), DefaultValue(null)]
    public QuestInputArgument TargetEmpires { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumPressureValue"), DefaultValue(null)]
    public QuestInputArgument MaximumPressureValue { get; set; }

    #region QuestExecutionTreeCondition implementation

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // The three required arguments are bound without being tested, and their validity is only
        // checked on return, after the optional ones.
        Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));
        MinimumPressureValue = new QuestInputArgument(MinimumPressureValue.VarName, context.RetrieveQuestVariableByName(MinimumPressureValue.VarName));
        if (TargetEmpires != null)
        {
            TargetEmpires = new QuestInputArgument(TargetEmpires.VarName, context.RetrieveQuestVariableByName(TargetEmpires.VarName));
            if (!TargetEmpires.IsValid)
            {
                return false;
            }
        }
        if (MaximumPressureValue != null)
        {
            MaximumPressureValue = new QuestInputArgument(MaximumPressureValue.VarName, context.RetrieveQuestVariableByName(MaximumPressureValue.VarName));
            if (!MaximumPressureValue.IsValid)
            {
                return false;
            }
        }

        return Empire.IsValid && MinimumAmount.IsValid && MinimumPressureValue.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        Empire[] targetEmpires = null;
        int minimumAmount = 0;
        int minimumPressure = 0;
        int maximum = 0;
        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }
        // All pressure values are asked of this empire's foreign-affairs agency, so they describe
        // pressure from this empire toward the others.
        DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        if (departmentOfForeignAffairs == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire (no DepartmentOfForeignAffairs) !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }
        if (TargetEmpires != null)
        {
            IEnumerable<Empire> resolvedEnumerable = null;
            // The target variable must resolve to a collection of Empire. It is copied to an array
            // so the loop can test membership against it for each candidate.
            if (!this.TargetEmpires.TryGetEnumerableValue<Empire>(out resolvedEnumerable))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid TargetEmpires !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                return QuestExecutionState.Failure;
            }
            targetEmpires = resolvedEnumerable.ToArray<Empire>();
        }
        // If MinimumAmount is null, minimumAmount stays 0, and the final check then always
        // succeeds.
        if (MinimumAmount != null && !MinimumAmount.TryGetValue<int>(out minimumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }
        if (!this.MinimumPressureValue.TryGetValue<int>(out minimumPressure))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumPressureValue !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }
        if (MaximumPressureValue != null && !MaximumPressureValue.TryGetValue<int>(out maximum))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumPressureValue !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
            return QuestExecutionState.Failure;
        }
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        int count = 0;
        // The candidates are every empire in the game except the source empire itself, and only
        // those that are major empires.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire otherEmpire = game.Empires[i];
            if (otherEmpire != empire)
            {
                if (otherEmpire is MajorEmpire)
                {
                    // With no target list, every other major empire is a candidate. Otherwise a
                    // candidate must be one of the listed Empire objects, compared by reference.
                    if (targetEmpires == null || System.Array.Exists<Empire>(targetEmpires, delegate (Empire target)
                        {
                            return otherEmpire == target;
                        }))
                    {
                        // The float pressure is compared inclusively with the int bounds. For
                        // example, with a minimum of 20 and a maximum of 40, values of 20 and 40
                        // count, while 40.5 does not.
                        float diplomaticPressureValueTowardEmpire = departmentOfForeignAffairs.GetDiplomaticPressureValueTowardEmpire(otherEmpire);
                        if (diplomaticPressureValueTowardEmpire >= minimumPressure)
                        {
                            if (MaximumPressureValue == null || diplomaticPressureValueTowardEmpire <= maximum)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
        }
        // For example, a minimum of 2 with one qualifying empire fails, while a minimum of 0
        // succeeds even when none qualify.
        if (count < minimumAmount)
        {
            return QuestExecutionState.Failure;
        }
        return QuestExecutionState.Success;
    }
    #endregion
}
