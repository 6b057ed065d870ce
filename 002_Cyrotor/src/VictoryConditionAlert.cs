/*
 * Named alert whose condition is an interpreter expression taken from the XML element text. The
 * text is tokenized into reverse Polish notation when it is set, and Evaluate runs the cached
 * tokens, treating a null or non-boolean result as false. PostDeserialization only logs an error
 * when the text is missing or empty.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;

public class VictoryConditionAlert
{
	private object[] tokens;

	private string expression = string.Empty;

	[XmlAttribute]
	public string Name { get; set; }

	[XmlAttribute]
	public bool Repeat { get; set; }

	[XmlText]
	public string XmlSerializableInterperterExpression
	{
		get
		{
			return this.expression;
		}
		set
		{
			this.expression = value;
			// Null text gives an empty token array, which Evaluate still executes.
			this.tokens = value != null ? Interpreter.TokenizeToReversePolishNotation(value) : new object[0];
		}
	}

	public bool Evaluate(InterpreterContext context)
	{
		if (this.tokens == null)
		{
			return false;
		}

		object result = Interpreter.Execute(this.tokens, context);
		try
		{
			return (bool)Convert.ChangeType(result, typeof(bool));
		}
		catch
		{
			if (!string.IsNullOrEmpty(this.expression))
			{
				Diagnostics.LogError("Expression does not evaluate to a boolean value (expression: '{0}').", this.expression);
			}

			return false;
		}
	}

	public void PostDeserialization(VictoryConditionDefinition victoryCondition)
	{
		if (string.IsNullOrEmpty(this.expression))
		{
			Data.LogError("{0} {1}'s alerts are invalid.", victoryCondition.GetType(), victoryCondition.Name);
		}
	}
}
