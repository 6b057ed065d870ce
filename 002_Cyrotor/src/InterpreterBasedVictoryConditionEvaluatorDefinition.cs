/*
 * Victory condition evaluator definition built from XML-loaded formulas and an interpreted boolean
 * expression. Each formula is optional, and its Compute method returns zero when the formula is
 * absent. The expression text is tokenized into reverse Polish notation as soon as XmlSerializer
 * sets it, so Evaluate only executes the cached tokens. PostDeserialization should run after
 * loading: it passes the owning condition on to the score and progress formulas and logs whichever
 * required part is missing.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;

public class InterpreterBasedVictoryConditionEvaluatorDefinition : VictoryConditionEvaluatorDefinition
{
	private object[] compiledExpression;

	/// <summary>
	/// Starts empty rather than null, so PostDeserialization reports a missing VictoryExpression
	/// when the XML element never appeared.
	/// </summary>
	private string expression = string.Empty;

	[XmlElement("ScoreFormula")]
	public VictoryDefinitionFormula ScoreFormula
	{
		get;
		set;
	}

	[XmlElement("ProgressFormula")]
	public VictoryDefinitionFormula ProgressFormula
	{
		get;
		set;
	}

	[XmlElement("DiscreteProgressFormula")]
	public VictoryDefinitionFormula DiscreteProgressFormula
	{
		get;
		set;
	}

	[XmlElement("DiscreteObjectiveFormula")]
	public VictoryDefinitionFormula DiscreteObjectiveFormula
	{
		get;
		set;
	}

	[XmlElement("VictoryExpression")]
	public string XmlSerializableExpression
	{
		get
		{
			return this.expression;
		}
		set
		{
			this.expression = value;
			// Null text gives an empty token array instead of null, so the null check in Evaluate
			// only catches the case where this setter never ran.
			this.compiledExpression = value != null ? Interpreter.TokenizeToReversePolishNotation(value) : new object[0];
		}
	}

	public override float ComputeScore(InterpreterContext context)
	{
		if (this.ScoreFormula != null)
		{
			return this.ScoreFormula.ComputeScore(context);
		}
		return 0f;
	}

	public override float ComputeProgress(InterpreterContext context)
	{
		if (this.ProgressFormula != null)
		{
			return this.ProgressFormula.ComputeScore(context);
		}
		return 0f;
	}

	public override int ComputeDiscreteProgress(InterpreterContext context)
	{
		if (this.DiscreteProgressFormula != null)
		{
			// Progress and objective go through different rounding helpers before the int
			// conversion, FloorTowardZero here and CeilAwayFromZero below.
			return FloatExtensions.ToInt(FloatExtensions.FloorTowardZero(this.DiscreteProgressFormula.ComputeScore(context)));
		}
		return 0;
	}

	public override int ComputeDiscreteObjective(InterpreterContext context)
	{
		if (this.DiscreteObjectiveFormula != null)
		{
			return FloatExtensions.ToInt(FloatExtensions.CeilAwayFromZero(this.DiscreteObjectiveFormula.ComputeScore(context)));
		}
		return 0;
	}

	public override bool Evaluate(InterpreterContext context)
	{
		if (this.compiledExpression == null)
		{
			return false;
		}

		// Convert.ChangeType accepts any convertible result: a number becomes false when zero and
		// true otherwise. A null or non-convertible result throws and ends in the catch below.
		object result = Interpreter.Execute(this.compiledExpression, context);
		try
		{
			return (bool)Convert.ChangeType(result, typeof(bool));
		}
		catch
		{
			// An empty expression is not logged, so only a real expression with a non-boolean
			// result is reported.
			if (!string.IsNullOrEmpty(this.expression))
			{
				Diagnostics.LogError("Expression does not evaluate to a boolean value (expression: '{0}').", this.expression);
			}

			return false;
		}
	}

	public override void PostDeserialization(VictoryConditionDefinition victoryCondition)
	{
		base.PostDeserialization(victoryCondition);

		// The two discrete formulas are not checked here, because their Compute methods already
		// fall back to zero.
		if (this.ScoreFormula == null)
		{
			Data.LogError("{0} {1} is missing a ScoreFormula.", victoryCondition.GetType(), victoryCondition.Name);
		}
		else
		{
			this.ScoreFormula.PostDeserialization(victoryCondition);
		}

		if (this.ProgressFormula == null)
		{
			Data.LogError("{0} {1} is missing a ProgressFormula.", victoryCondition.GetType(), victoryCondition.Name);
		}
		else
		{
			this.ProgressFormula.PostDeserialization(victoryCondition);
		}

		if (string.IsNullOrEmpty(this.expression))
		{
			Data.LogError("{0} {1} is missing a VictoryExpression.", victoryCondition.GetType(), victoryCondition.Name);
		}
	}
}
