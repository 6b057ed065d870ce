/*
 * Base for auctions that rank items with a scoring expression from XML. Setting ScoringFunction
 * stores the text and tokenizes it to reverse Polish notation once. Each ComputeSimulationScore
 * call then registers the item's simulation object in a shared interpreter context and runs those
 * tokens, expecting a float.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class BailiffSimulationAuction<T> : BailiffAuction<T> where T : IAuctionItem
{
	protected InterpreterContext interpreterContext = new InterpreterContext();

	private object[] interpreterTokens;

	private string initialValue = string.Empty;

	[XmlElement]
	public string ScoringFunction
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			this.initialValue = value;
			// Tokenizing here means every score computation only executes the stored tokens.
			this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	protected BailiffSimulationAuction()
	{
	}

    public override void PostDeserialization(BailiffDefinition bailiffDefinition)
		{
			base.PostDeserialization(bailiffDefinition);
			// A missing or empty function is logged but not replaced.
			if (string.IsNullOrEmpty(this.ScoringFunction))
			{
				Data.LogError("The scoring function of {0} in {1} is invalid", new object[]
				{
					base.GetType(),
					bailiffDefinition.Name
				});
			}
		}

		protected virtual float ComputeSimulationScore(SimulationObject context)
		{
			// The context object is registered under the same name on every call, and the
			// interpreter context is shared by all calls on this auction.
			this.interpreterContext.Register(InterpreterContext.ContextName, context);
			object obj = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
			Game.Assert(obj is float, "Bailiff score calculation for '{0}' in {1} did not result in a float", new object[]
			{
				context,
				base.GetType()
			});
			return (float)obj;
		}
	}
