/*
 * Evaluates a war-points reward formula read from XML, with named variables. One interpreter
 * context and one token array are shared by every definition, and the lock on that context
 * serializes their use.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class WarPointsRewardDefinition : DatatableElement
{
	private static object[] formulaTokens;

	private static InterpreterContext formulaInterpreterContext;

	[XmlElement("Formula")]
	public string Formula { get; set; }

	public float ComputeValue(params object[] interpreterVariables)
	{
		if (formulaInterpreterContext == null)
		{
			formulaInterpreterContext = new InterpreterContext();
		}
		float result = 0f;
		lock (formulaInterpreterContext)
		{
			try
			{
				// Tokenized on every call, under the lock, because the token field is shared with
				// every other definition.
				formulaTokens = Interpreter.TokenizeToReversePolishNotation(Formula);
			}
			catch (Exception ex)
			{
				Cyrotor.Diagnostics.LogError("An exception has been raised while parsing the WarPointsRewardDefinition: {0}", ex.ToString());
			}
			// GroupFromWarPoints defaults to 0 unless the variables below register it.
			formulaInterpreterContext.Register("GroupFromWarPoints", 0);
			// Variables come as name and value pairs, such as ("WarPoints", 12f, "Ratio", 0.5f).
			// An odd count or a single item registers none, and pairs whose name is not a string
			// are skipped.
			if (interpreterVariables != null && interpreterVariables.Length > 1 && interpreterVariables.Length % 2 == 0)
			{
				for (int i = 0; i < interpreterVariables.Length; i += 2)
				{
					if (interpreterVariables[i] is string)
					{
						formulaInterpreterContext.Register((string)interpreterVariables[i], interpreterVariables[i + 1]);
					}
				}
			}
			try
			{
				// A formula that fails to execute returns 0.
				result = (float)Interpreter.Execute(formulaTokens, formulaInterpreterContext);
			}
			catch (Exception ex2)
			{
				Cyrotor.Diagnostics.LogError("An exception has been raised while executing the WarPointsRewardDefinition formula : {0}", ex2.ToString());
				result = 0f;
			}
			// Clearing leaves the context empty at the end of each call, so one call's variables
			// do not carry into the next.
			formulaInterpreterContext.Clear();
		}
		return result;
	}
}
