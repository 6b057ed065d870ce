/*
 * Holds a formula-based cost built in code rather than from XML. The constructor takes the
 * resource name and formula text, tokenizes the formula to reverse Polish notation, and sets both
 * flags to false. GetValue evaluates the tokens against a context and falls back to 0 on a bad
 * result or an exception.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EncounterPlayDeckCost : ICost
{
	private object[] interpreterTokens;

	private string interpreterInitialFormula = string.Empty;

	public bool Instant { get; private set; }

	public bool InstantOnCompletion { get; private set; }

	public StaticString ResourceName { get; private set; }

	public EncounterPlayDeckCost(StaticString resourceName, string interpreterFormula)
	{
		this.ResourceName = resourceName;
		this.interpreterInitialFormula = interpreterFormula;
		this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(interpreterFormula);
		this.Instant = false;
		this.InstantOnCompletion = false;
	}

	public ICost Clone()
	{
		return new EncounterPlayDeckCost(this.ResourceName, this.interpreterInitialFormula);
	}

	public float GetValue(InterpreterContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		try
		{
			object obj = Interpreter.Execute(this.interpreterTokens, context);
			// Non-float results, null included, are logged alongside the formula and give 0.
			if (obj == null || !(obj is float))
			{
				string initialFormula = this.interpreterInitialFormula;
				object printedValue = obj ?? "null";
				Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", new object[]
				{
					initialFormula,
					printedValue
				});
				return 0f;
			}
			return (float)obj;
		}
		catch (Exception exception)
		{
			Diagnostics.LogException(exception);
		}
		return 0f;
	}

	/// <summary>
	/// Stream order is Instant, resource name, formula; only the text is stored, so the tokens are
	/// rebuilt here after reading it.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Instant = reader.ReadBoolean();
		this.ResourceName = reader.ReadString();
		this.interpreterInitialFormula = reader.ReadString();
		this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(this.interpreterInitialFormula);
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Instant);
		writer.Write(this.ResourceName);
		writer.Write(this.interpreterInitialFormula);
	}
}
