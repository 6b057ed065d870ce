/*
 * Optionally updates the current objective's progress from an expression, then reports whether
 * that progression is complete. When an expression is configured, Execute resolves an optional
 * simulation object to serve as the interpreter's context. It tokenizes the expression into
 * reverse Polish notation, evaluates it, and turns the numeric result into an integer progress
 * value. That value goes either to one major empire's progress or to the objective's shared
 * progress, and the objective is marked dirty when the setter reports a change. Without an
 * expression, the node only refreshes the objective's progression and tests completion.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class QuestExecutionTreeCondition_IsProgressionComplete : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_IsProgressionComplete()
	{ } // QuestExecutionTreeCondition_IsProgressionComplete()

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Context")]
	[DefaultValue(null)]
	public QuestInputArgument Context { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_EmpireWhoseProgressToUpdate")]
	[DefaultValue(null)]
	public QuestInputArgument EmpireWhoseProgressToUpdate { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Expression")]
	[DefaultValue(null)]
	public QuestInputArgument Expression { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	} // SerializeAttributes()

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Expression = serializer.SerializeElement<QuestInputArgument>("Expression", this.Expression);
		this.Context = serializer.SerializeElement<QuestInputArgument>("Context", this.Context);
		this.EmpireWhoseProgressToUpdate = serializer.SerializeElement<QuestInputArgument>("EmpireWhoseProgressToUpdate", this.EmpireWhoseProgressToUpdate);
	} // SerializeElements()

	/// <summary>
	/// All three arguments are optional; each one that is present is rebound to its quest variable
	/// and must be valid.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false) return false;

		if (this.Context != null)
		{
			this.Context = new QuestInputArgument(this.Context.VarName, context.RetrieveQuestVariableByName(this.Context.VarName));
			if (this.Context.IsValid == false) return false;
		}

		if (this.EmpireWhoseProgressToUpdate != null)
		{
			this.EmpireWhoseProgressToUpdate = new QuestInputArgument(this.EmpireWhoseProgressToUpdate.VarName, context.RetrieveQuestVariableByName(this.EmpireWhoseProgressToUpdate.VarName));
			if (this.EmpireWhoseProgressToUpdate.IsValid == false) return false;
		}

		if (this.Expression != null)
		{
			this.Expression = new QuestInputArgument(this.Expression.VarName, context.RetrieveQuestVariableByName(this.Expression.VarName));
			if (this.Expression.IsValid == false) return false;
		}

		return true;
	} // Initialize()

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		if (this.Expression != null)
		{
			string s = null;
			if (this.Expression.TryGetValue<string>(out s) == false)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Expression !", context.QuestDefinition.Name, this.GetType().ToString());
			}

			SimulationObject simulationObject = null;
			MajorEmpire majorEmpire = null;
			// The context may be a simulation object, a wrapper of one, or a provider of one,
			// tried in that order; anything else fails the node. Without Context, null is passed
			// to BuildInterpreterContext.
			if (this.Context != null)
			{
				SimulationObject so = null;
				SimulationObjectWrapper sow = null;
				ISimulationObjectProvider sop = null;

				if (this.Context.TryGetValue<SimulationObject>(out so) == true)
				{
					simulationObject = so;
				}
				else if (this.Context.TryGetValue<SimulationObjectWrapper>(out sow) == true)
				{
					simulationObject = sow.SimulationObject;
				}
				else if (this.Context.TryGetValue<ISimulationObjectProvider>(out sop) == true)
				{
					simulationObject = sop.SimulationObject;
				}
				else
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Context !", context.QuestDefinition.Name, this.GetType().ToString());
					return QuestExecutionState.Failure;
				}
			}

			if (this.EmpireWhoseProgressToUpdate != null && this.EmpireWhoseProgressToUpdate.TryGetValue<MajorEmpire>(out majorEmpire) == false)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_EmpireWhoseProgressToUpdate !", context.QuestDefinition.Name, this.GetType().ToString());
			}

			InterpreterContext interpreterContext = context.BuildInterpreterContext(simulationObject);

			object[] tokens;
			object result;

			// Tokenizing and evaluation both sit inside the try. A malformed expression or a
			// runtime error while evaluating it therefore fails the node after logging the
			// exception, and nothing propagates.
			try
			{
				tokens = Interpreter.TokenizeToReversePolishNotation(s);
				result = Interpreter.Execute(tokens, interpreterContext);
			}
			catch (Exception ex)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node failed to evaluate its expression variable {2}!\n{3}", context.QuestDefinition.Name, this.GetType().ToString(), this.Expression.VarName, ex.ToString());
				return QuestExecutionState.Failure;
			}

			// The evaluated result is logged only in quest verbose mode.
			if (GameManager.Preferences.QuestVerboseMode == true)
			{
				Quest.Log("[Quests] in quest {0}, a {1} node's expression {2} returned {3}", context.QuestDefinition.Name, this.GetType().ToString(), s, result.ToString());
			}

			int progress;
			// Floats are floored, so 2.7 gives 2 and -0.5 gives -1. Ints pass through unchanged,
			// and any other result type fails the node.
			if (result is float)
			{
				progress = Mathf.FloorToInt((float)Convert.ChangeType(result, typeof(float)));
			}
			else if (result is int)
			{
				progress = (int)Convert.ChangeType(result, typeof(int));
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node's expression was evaluated to an invalid type! (Type : {2})", context.QuestDefinition.Name, this.GetType().ToString(), result.GetType().ToString());
				return QuestExecutionState.Failure;
			}

			// A major empire gets its own slot in the progression, addressed by its Index;
			// otherwise the shared current progress is set. Both setters receive the same false
			// argument.
			if (majorEmpire != null)
			{
				if (context.CurrentObjective.Progression.SetProgressForEmpire(progress, majorEmpire.Index, false))
				{
					// ProgressionDirty is set only when the setter returns true.
					context.CurrentObjective.ProgressionDirty = true;
				}
			}
			else
			{
				if (context.CurrentObjective.Progression.SetCurrentProgress(progress, false))
				{
					context.CurrentObjective.ProgressionDirty = true;
				}
			}
		}

		// This runs whether or not an expression was evaluated, so the completion test always sees
		// the refreshed progression.
		context.CurrentObjective.UpdateProgression(context);
		if (context.CurrentObjective.Progression.IsProgressionComplete() == true)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	} // Execute()
} // QuestExecutionTreeCondition_IsProgressionComplete
