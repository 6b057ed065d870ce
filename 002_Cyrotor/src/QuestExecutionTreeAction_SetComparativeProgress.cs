/*
 * Quest-tree action that scores each listed empire with a parsed expression and writes the results
 * into the current objective's progression. The expression is tokenized once to reverse Polish
 * notation, then evaluated per empire with an interpreter context built on that empire's
 * simulation object; int and float results are accepted. Empires in the current team get their
 * per-empire progress updated, and the best score can become the objective's end value. The global
 * progress is then recomputed as the best or the sum of all per-empire progress. Any change sets
 * ProgressionDirty before UpdateProgression runs at the end.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Serialization;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Cyrotor.Unity.Simulation;
using Cyrotor.Extensions;

/// <summary>
/// Version 1 dropped the TargetEmpire element, and version 2 added the three progress attributes.
/// </summary>
[SerializationVersion(2u)]
public class QuestExecutionTreeAction_SetComparativeProgress : QuestExecutionTreeAction
{
    #region Constructors
    public QuestExecutionTreeAction_SetComparativeProgress()
    { }
    #endregion

    #region Serialization
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Data written before version 2 has none of these attributes and gets fixed values: no
        // start update, the end set to the best value, and the Best calculation.
        if (versionProvider.GetVersionNumber() >= 2u)
        {
            this.SetProgressStart = serializer.SerializeAttribute("SetProgressStart", this.SetProgressStart);
            this.SetProgressEndAsBestValue = serializer.SerializeAttribute("SetProgressEndAsBestValue", this.SetProgressEndAsBestValue);
            this.ProgressCalculationType = serializer.SerializeAttribute("ProgressCalculationType", this.ProgressCalculationType);
        }
        else
        {
            this.SetProgressStart = false;
            this.SetProgressEndAsBestValue = true;
            this.ProgressCalculationType = ProgressCalculation.Best;
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.Empires = serializer.SerializeElement("Empires", this.Empires);

        // Older data holds a TargetEmpire element between Empires and Expression, and skipping it
        // at this position keeps the element order in step.
        if (versionProvider.GetVersionNumber() < 1u)
            serializer.Skip("TargetEmpire");

        this.Expression = serializer.SerializeElement("Expression", this.Expression);
    }
    #endregion

    #region Properties
    [XmlAttribute(AttributeName = "SetProgressStart"), DefaultValue(false)]
    public bool SetProgressStart { get; set; }

    [XmlAttribute(AttributeName = "SetProgressEndAsBestValue"), DefaultValue(false)]
    public bool SetProgressEndAsBestValue { get; set; }

    [XmlAttribute(AttributeName = "ProgressCalculation"), DefaultValue(ProgressCalculation.Best)]
    public ProgressCalculation ProgressCalculationType { get; set; }
    #endregion

    #region Enums
    /// <summary>
    /// Best picks the highest per-empire progress for an ascending objective and the lowest
    /// otherwise; Sum adds all of them.
    /// </summary>
    public enum ProgressCalculation : int
    {
        Best,
        Sum
    }
    #endregion

    #region Properties
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empires")]
    public QuestInputArgument Empires { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Expression")]
    public QuestInputArgument Expression { get; set; }
    #endregion

    #region Methods
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
            return false;

        this.Empires = new QuestInputArgument(this.Empires.VarName, context.RetrieveQuestVariableByName(this.Empires.VarName));

        this.Expression = new QuestInputArgument(this.Expression.VarName, context.RetrieveQuestVariableByName(this.Expression.VarName));

        return this.Empires.IsValid && this.Expression.IsValid;
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        IEnumerable<Empire> empires = null;
        string expression = null;
        // The objective's progression direction decides what "better" means in every comparison
        // below.
        bool ascendingValueIsBetter = context.CurrentObjective.Progression.ProgressionType == QuestProgressionType.Ascending;

        if (!this.Empires.TryGetEnumerableValue<Empire>(out empires))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empires !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        if (!this.Expression.TryGetValue(out expression))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Expression !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        // Tokenizing once, outside the loop, lets every empire reuse the same token array. A parse
        // exception fails the node before any progress changes.
        object[] tokenizedExpression = null;
        try
        {
            tokenizedExpression = Interpreter.TokenizeToReversePolishNotation(expression);
        }
        catch (Exception exception)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node failed to parse its expression variable {2}!\n{3}", context.QuestDefinition.Name, this.GetType().ToString(), this.Expression.VarName, exception.ToString());
            return QuestExecutionState.Failure;
        }

        Dictionary<ulong, float> valuesByEmpires = new Dictionary<ulong, float>();
        // Seeded with the worst float for the direction so the first empire always replaces it;
        // for example, ascending scores 3.7, 5.2 and 1.0 end at 5.2. With no empires it stays at
        // this seed, but the second loop then never runs, so it is never applied.
        float bestValue = ascendingValueIsBetter == true ? Single.MinValue : Single.MaxValue;

        foreach (Empire empire in empires)
        {
            Cyrotor.Unity.Framework.InterpreterContext interpreterContext = context.BuildInterpreterContext(empire.SimulationObject);
            object interpreterResult;
            try
            {
                interpreterResult = Interpreter.Execute(tokenizedExpression, interpreterContext);
            }
            catch (Exception exception)
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node failed to evaluate its expression variable {2}!\n{3}", context.QuestDefinition.Name, this.GetType().ToString(), this.Expression.VarName, exception.ToString());
                return QuestExecutionState.Failure;
            }

            if (GameManager.Preferences.QuestVerboseMode)
                Quest.Log("[Quests] in quest {0}, a {1} node's expression {2} returned {3} for empire {4}", context.QuestDefinition.Name, this.GetType().ToString(), expression, interpreterResult.ToString(), empire);

            float expressionValue;
            // Boxed ints and floats both convert through Convert.ToSingle; any other result type
            // fails the node.
            if (interpreterResult is float || interpreterResult is int)
            {
                expressionValue = Convert.ToSingle(interpreterResult);
            }
            else
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node's expression was evaluated to an invalid type! (Type : {2})", context.QuestDefinition.Name, this.GetType().ToString(), interpreterResult.GetType().ToString());
                return QuestExecutionState.Failure;
            }

            // Keyed by empire GUID so the second loop can reuse each score without evaluating the
            // expression again.
            valuesByEmpires[empire.GUID] = expressionValue;

            // Ties count as better because of >= and <=, matching the comparison used in the Best
            // case below.
            bool expressionValueIsBetter = ascendingValueIsBetter == true ? expressionValue >= bestValue : expressionValue <= bestValue;
            if (expressionValueIsBetter)
            {
                bestValue = expressionValue;
            }
        }

        Dictionary<int, QuestProgressionRange.EmpireProgression> empireProgressions = context.CurrentObjective.Progression.CurrentProgressByEmpire;

        foreach (Empire empire in empires)
        {
            QuestProgressionRange progression = context.CurrentObjective.Progression;
            // Only empires in the current team have their own progress written, though every
            // listed empire still contributed to bestValue. The dictionary indexer needs an entry
            // for each team empire's index and throws KeyNotFoundException otherwise.
            if (context.CurrentTeam.ContainsEmpire(empire.Index))
            {
                // Updates current objective progression
                float expressionValue = valuesByEmpires[empire.GUID];
                // Scores are cut to integers, so 5.2 becomes progress 5, and the dirty flag is
                // raised only when the stored value changes.
                int currentValue = (int)expressionValue.FloorTowardZero();
                if (currentValue != empireProgressions[empire.Index].Progress)
                {
                    empireProgressions[empire.Index].Progress = currentValue;
                    context.CurrentObjective.ProgressionDirty = true;
                }

                if (this.SetProgressStart && currentValue != empireProgressions[empire.Index].ProgressStart)
                {
                    empireProgressions[empire.Index].ProgressStart = currentValue;
                    context.CurrentObjective.ProgressionDirty = true;
                }
            }

            // This sits inside the per-empire loop but writes the same bestValue on each pass, so
            // only the first pass can change the end value; a best of 5.2 sets ProgressEndValue to
            // 5.
            if (this.SetProgressEndAsBestValue)
            {
                int bestValueToInt = (int)bestValue.FloorTowardZero();
                if (progression.ProgressEndValue != bestValueToInt)
                {
                    progression.ProgressEndValue = bestValueToInt;
                    context.CurrentObjective.ProgressionDirty = true;
                }
            }
        }

        int globalProgression = 0;
        switch (this.ProgressCalculationType)
        {
            case ProgressCalculation.Best:
                // The loop covers every entry of CurrentProgressByEmpire, including empires
                // outside the current team or outside Input_Empires. For example, ascending
                // progress values 2 and 5 give 5, while Sum gives 7.
                globalProgression = ascendingValueIsBetter == true ? Int32.MinValue : Int32.MaxValue;
                foreach (var pair in context.CurrentObjective.Progression.CurrentProgressByEmpire)
                {
                    if (ascendingValueIsBetter == true ? pair.Value.Progress >= globalProgression : pair.Value.Progress <= globalProgression)
                        globalProgression = pair.Value.Progress;
                }
                break;

            case ProgressCalculation.Sum:
                foreach (var pair in context.CurrentObjective.Progression.CurrentProgressByEmpire)
                {
                    globalProgression += pair.Value.Progress;
                }
                break;
        }

        // Only a changed global value marks the objective dirty, while UpdateProgression is still
        // called every time.
        if (globalProgression != context.CurrentObjective.Progression.CurrentProgress)
        {
            context.CurrentObjective.Progression.CurrentProgress = globalProgression;
            context.CurrentObjective.ProgressionDirty = true;
        }

        context.CurrentObjective.UpdateProgression(context);

        return QuestExecutionState.Success;
    }
    #endregion
}
