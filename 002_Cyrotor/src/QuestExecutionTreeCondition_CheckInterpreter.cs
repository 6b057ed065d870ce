/*
 * Condition node that evaluates a string expression with the game's interpreter and maps a boolean
 * result to Success or Failure. An optional Context argument supplies the simulation object the
 * expression runs against, accepted as a simulation object, a wrapper or a provider; the
 * Expression argument supplies the text. Initialize rebinds both arguments to quest variables by
 * name. Execute resolves the object, builds an interpreter context from the quest execution
 * context, then tokenizes and runs the expression, treating an exception or a non-boolean result
 * as Failure.
 */
using System;
using System.ComponentModel;
using Cyrotor.Serialization;
using System.Xml.Serialization;

public class QuestExecutionTreeCondition_CheckInterpreter : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Context"), DefaultValue(null)]
    public QuestInputArgument Context { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Expression")]
    public QuestInputArgument Expression { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Context = serializer.SerializeElement<QuestInputArgument>("Context", this.Context);
        this.Expression = serializer.SerializeElement<QuestInputArgument>("Expression", this.Expression);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        // Context is optional and is only rebound when present; Expression is required and must
        // resolve to a valid variable.
        if (this.Context != null)
        {
            this.Context = new QuestInputArgument(this.Context.VarName, context.RetrieveQuestVariableByName(this.Context.VarName));
            if (!this.Context.IsValid)
            {
                return false;
            }
        }
        this.Expression = new QuestInputArgument(this.Expression.VarName, context.RetrieveQuestVariableByName(this.Expression.VarName));
        return this.Expression.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        // Stays null when no Context argument is given, and null is then what
        // BuildInterpreterContext receives.
        Cyrotor.Unity.Simulation.SimulationObject simulationObject = null;
        string expression = null;
        if (this.Context != null)
        {
            Cyrotor.Unity.Simulation.SimulationObject contextSimulationObject = null;
            Cyrotor.Unity.Simulation.SimulationObjectWrapper simulationObjectWrapper = null;
            ISimulationObjectProvider simulationObjectProvider = null;
            // The context value is tried in order as a SimulationObject, a SimulationObjectWrapper
            // and an ISimulationObjectProvider. The first type that matches supplies the object,
            // and if none matches the node fails.
            if (this.Context.TryGetValue<Cyrotor.Unity.Simulation.SimulationObject>(out contextSimulationObject))
            {
                simulationObject = contextSimulationObject;
            }
            else
            {
                if (this.Context.TryGetValue<Cyrotor.Unity.Simulation.SimulationObjectWrapper>(out simulationObjectWrapper))
                {
                    simulationObject = simulationObjectWrapper.SimulationObject;
                }
                else
                {
                    if (this.Context.TryGetValue<ISimulationObjectProvider>(out simulationObjectProvider))
                    {
                        simulationObject = simulationObjectProvider.SimulationObject;
                    }
                    else
                    {
                        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_SimulationObject !", new object[]{
                        context.QuestDefinition.Name, 
                        base.GetType()});
                        return QuestExecutionState.Failure;
                    }
                }
            }
        }
        if (!this.Expression.TryGetValue<string>(out expression))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Expression !", new object[]{
                context.QuestDefinition.Name, 
                base.GetType()});
            return QuestExecutionState.Failure;
        }
        Cyrotor.Unity.Framework.InterpreterContext interpreterContext = context.BuildInterpreterContext(simulationObject);
        object[] tokens;
        object evaluationResult;
        try
        {
            // The expression is first converted into reverse Polish notation tokens and then
            // executed against the interpreter context. Any exception from either step is logged
            // with the variable name and turns into Failure instead of propagating.
            tokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(expression);
            evaluationResult = Cyrotor.Unity.Framework.Interpreter.Execute(tokens, interpreterContext);
        }
        catch (Exception ex)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node failed to evaluate its expression variable {2}!\n{3}", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType(),
                this.Expression.VarName,
				ex.ToString()
			});
            return QuestExecutionState.Failure;
        }
        // Only a boxed bool is accepted; null or any other type is logged with its type name and
        // fails. For example, an expression yielding the number 1 fails here even though it is
        // non-zero.
        if (evaluationResult == null || !(evaluationResult is bool))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node's expression was evaluated to an invalid type! (Type : {2})", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType(),
				evaluationResult != null ? evaluationResult.GetType().ToString() : "null"
			});
            return QuestExecutionState.Failure;
        }
        // With verbose quest logging on, the expression text and its result are logged before the
        // result is mapped to a state.
        if (GameManager.Preferences.QuestVerboseMode)
        {
            Quest.Log("[Quests] in quest {0}, a {1} node's expression {2} returned {3}", new object[]
			{
				context.QuestDefinition.Name, 
				base.GetType(),
				expression,
				evaluationResult.ToString()
			});
        }
        bool value = (bool)evaluationResult;
        if (value)
        {
            return QuestExecutionState.Success;
        }
        return QuestExecutionState.Failure;
    }
}
