/*
 * Counts the minor empires whose diplomatic relation with a given major empire matches an optional
 * list of state names and optional relation-point bounds. It succeeds when that count reaches
 * NumberOfMinorFactions. Initialize binds the major empire, the required count, every state entry
 * and each point bound that is present. Execute resolves all arguments and only logs those it
 * cannot read, keeping the variable's default value. It then walks the game's minor empires, which
 * it reaches through the game service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_MinorFactionRelationship : QuestExecutionTreeCondition
{
    #region IXmlSerializable implementation
    
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.MajorEmpire = serializer.SerializeElement<QuestInputArgument>("MajorEmpire", this.MajorEmpire);
        NumberOfMinorFactions = serializer.SerializeElement<QuestInputArgument>("NumberOfMinorFactions", NumberOfMinorFactions);
        DiplomaticRelationStates = serializer.SerializeElement<QuestInputArgument>("DiplomaticRelationStates", DiplomaticRelationStates);
        MinimumRelationPoints = serializer.SerializeElement<QuestInputArgument>("MinimumRelationPoints", MinimumRelationPoints);
        MaximumRelationPoints = serializer.SerializeElement<QuestInputArgument>("MaximumRelationPoints", MaximumRelationPoints);
    }
    #endregion

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MajorEmpire")]
    public QuestInputArgument MajorEmpire { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NumberOfMinorFactions")]
    public QuestInputArgument NumberOfMinorFactions { get; set; }
    /// <summary>
    /// With XmlElement on an array, each repeated Input_DiplomaticRelationState element becomes one
    /// entry of the array.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_DiplomaticRelationState")]
    public QuestInputArgument[] DiplomaticRelationStates { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumRelationPoints"), DefaultValue(null)]
    public QuestInputArgument MinimumRelationPoints { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumRelationPoints"), DefaultValue(null)]
    public QuestInputArgument MaximumRelationPoints { get; set; }

    public QuestExecutionTreeCondition_MinorFactionRelationship()
    { }

    #region QuestExecutionTreeCondition implementation

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        this.MajorEmpire = new QuestInputArgument(this.MajorEmpire.VarName, context.RetrieveQuestVariableByName(this.MajorEmpire.VarName));
        this.NumberOfMinorFactions = new QuestInputArgument(NumberOfMinorFactions.VarName, context.RetrieveQuestVariableByName(NumberOfMinorFactions.VarName));
        if (DiplomaticRelationStates != null)
        {
            // Entries are rebound in place. The first invalid entry makes Initialize return false,
            // and any entries after it stay unbound.
            for (int i = 0; i < DiplomaticRelationStates.Length; ++i)
            {
                string varName = DiplomaticRelationStates[i].VarName;
                DiplomaticRelationStates[i] = new QuestInputArgument(varName, context.RetrieveQuestVariableByName(varName));

                if (!DiplomaticRelationStates[i].IsValid)
                {
                    return false;
                }
            }
        }
        if (MinimumRelationPoints != null)
        {
            MinimumRelationPoints = new QuestInputArgument(MinimumRelationPoints.VarName, context.RetrieveQuestVariableByName(MinimumRelationPoints.VarName));
            if (!MinimumRelationPoints.IsValid)
            {
                return false;
            }
        }
        if (MaximumRelationPoints != null)
        {
            MaximumRelationPoints = new QuestInputArgument(MaximumRelationPoints.VarName, context.RetrieveQuestVariableByName(MaximumRelationPoints.VarName));
            if (!MaximumRelationPoints.IsValid)
            {
                return false;
            }
        }

        // The two required arguments are only tested here, after all optional ones have passed.
        return this.MajorEmpire.IsValid && NumberOfMinorFactions.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        MajorEmpire empire = null;
        int nb = 0;
        var states = new List<string>();
        int min = 0;
        int max = 0;

        // Unlike the other conditions, a failed read here does not return at once. The empire
        // stays null, so the method reaches the final Failure after logging.
        if (!this.MajorEmpire.TryGetValue<MajorEmpire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
        }
        // If the count cannot be read, nb stays 0. Any resolved empire then succeeds, because zero
        // matches already meet the requirement.
        if (!NumberOfMinorFactions.TryGetValue<int>(out nb))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid NumberOfMinorFactions !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
        }
        // If a bound is present but cannot be read, it keeps the value 0 and is still applied. An
        // unreadable minimum then excludes negative points, and an unreadable maximum excludes
        // anything above 0.
        if (MinimumRelationPoints != null && !MinimumRelationPoints.TryGetValue<int>(out min))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumRelationPoints !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
        }
        if (MaximumRelationPoints != null && !MaximumRelationPoints.TryGetValue<int>(out max))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MaximumRelationPoints !", new object[]
				{
					context.QuestDefinition.Name, 
					base.GetType().ToString()
				});
        }
        // Entries that cannot be read as strings are logged and skipped. If none can be read, the
        // list stays empty and no state filter applies.
        if (DiplomaticRelationStates != null)
        {
            for (int i = 0; i < DiplomaticRelationStates.Length; ++i)
            {
                QuestInputArgument input = DiplomaticRelationStates[i];
                string arg;
                if (input.TryGetValue<string>(out arg))
                {
                    states.Add(arg);
                }
                else
                {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid DiplomaticRelationState !", new object[]
				    {
					    context.QuestDefinition.Name, 
					    base.GetType().ToString()
				    });
                }
            }
        }

        if (empire != null)
        {
            int matchingMinorCount = 0;
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(gameService);
            // The relation is read from each minor empire's own foreign-affairs agency, as that
            // minor's relation toward the major empire.
            foreach (MinorEmpire minor in game.EnumerableMinorEmpires)
            {
                var minorForeignAffairs = minor.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(minorForeignAffairs);
                var minorRelation = minorForeignAffairs.GetDiplomaticRelation(empire) as MinorDiplomaticRelation;
                Game.AssertNotNull(minorRelation);
                // An empty list accepts every state. Otherwise the state name must equal one of
                // the listed strings exactly, using ordinal string equality.
                if (states.Count > 0 && !states.Contains((string)minorRelation.State.Name))
                {
                    continue;
                }
                var points = minorRelation.RelationPoints;
                // Both bounds are inclusive. For example, with a minimum of 10 and a maximum of
                // 50, relations at 10 and 50 are counted, and 9 or 51 are not.
                if (MinimumRelationPoints != null && points < min)
                {
                    continue;
                }
                if (MaximumRelationPoints != null && points > max)
                {
                    continue;
                }
                matchingMinorCount++;
            }
            // For example, if three minors match and NumberOfMinorFactions is 2, the condition
            // succeeds. If only one matches, it falls through to Failure.
            if (matchingMinorCount >= nb)
            {
                return QuestExecutionState.Success;
            }
        }

        return QuestExecutionState.Failure;
    }
    #endregion
}
