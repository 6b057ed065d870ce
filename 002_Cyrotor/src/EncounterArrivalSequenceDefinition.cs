/*
 * Holds one arrival sequence for an encounter: a boolean formula over the attacking and defending
 * groups, tokenized once when it is set, and the delay before the attacker arrives.
 * IsSequenceValid evaluates the formula for one pair of groups.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class EncounterArrivalSequenceDefinition : DatatableElement
{
	private Object[] interpreterTokens;

	private InterpreterContext interpreterContext = new InterpreterContext();

	private string initialValue = string.Empty;

	[XmlAttribute("InterpreterFormula")]
	public string InterpreterFormula
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			// Tokenizing here means each IsSequenceValid call only executes the stored tokens.
			this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlAttribute("AttackerArrivalDelay")]
	public float AttackerArrivalDelay { get; set; }

	public bool IsSequenceValid(PrerequisiteContext attackerPrerequisiteContext, PrerequisiteContext defenderPrerequisiteContext)
	{
		// Every call reuses the one context, so it is cleared before this call's groups are
		// registered.
		this.interpreterContext.Clear();
		this.interpreterContext.Register("AttackerGroup", attackerPrerequisiteContext.SimulationObject);
		this.interpreterContext.Register("DefenderGroup", defenderPrerequisiteContext.SimulationObject);
		object obj = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
		// Any result that is not a boolean counts as invalid and is logged with the formula text.
		if (obj == null || !(obj is bool))
		{
			Diagnostics.LogWarning("The interpreter has return an invalid value. InitialValue={0}.", new object[]
			{
				initialValue
			});
			return false;
		}
		return (bool)obj;
	}
}
