/*
 * Datatable entry for king-of-the-hill rounds. It parses FleetScoreFormula once into reverse
 * Polish tokens, and GetScore evaluates them for each fleet with the fleet's SimulationObject
 * registered as Context.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

[DatatableName("SpaceMinigameKingOfTheHill"), HasInGameEditorDiagnostic]
public class KingOfTheHillMinigameDefinition : MinigameDefinition
{
	private static InterpreterContext interpreterContext;

	private object[] tokens;

	[XmlIgnore]
	public object[] Tokens
	{
		get
		{
			// Parsed lazily. If tokenizing throws, the exception is logged and tokens stay null,
			// so the next access tries again.
			if (this.tokens == null)
			{
				try
				{
					this.tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
				}
				catch (Exception exception)
				{
					Game.LogException(exception);
				}
			}
			return this.tokens;
		}
	}

	[XmlElement("FleetScoreFormula")]
	public string Formula { get; set; }

	[XmlElement("GuiNumberOfTurns")]
	public string GuiNumberOfTurns { get; set; }

	public KingOfTheHillMinigameDefinition()
	{
	}

	public float GetScore(Fleet fleet)
	{
		if (KingOfTheHillMinigameDefinition.interpreterContext == null)
		{
			KingOfTheHillMinigameDefinition.interpreterContext = new InterpreterContext();
		}
		float result;
		// The context is one static instance shared by every definition, so it is cleared and
		// refilled under a lock before each evaluation.
		lock (KingOfTheHillMinigameDefinition.interpreterContext)
		{
			KingOfTheHillMinigameDefinition.interpreterContext.Clear();
			KingOfTheHillMinigameDefinition.interpreterContext.Register("Context", fleet.SimulationObject);
			try
			{
				return (float)Interpreter.Execute(this.Tokens, KingOfTheHillMinigameDefinition.interpreterContext);
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
			}
		}
		// Reached only when evaluation threw; the fleet then scores 0.
		result = 0f;
		return result;
	}

	public override Minigame StartMinigame(GameEntityGUID guid, NodePosition[] nodePositions)
	{
		return new KingOfTheHillMinigame(guid, this, nodePositions);
	}
}
