/*
 * Holds a formula text from XML and turns it into reverse Polish tokens as soon as it is assigned,
 * so ComputeScore only runs the prepared tokens against an interpreter context. Any failure to run
 * the tokens or to convert the result to a float yields zero, and PostDeserialization reports a
 * condition whose formula text is empty.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Localization;

public class VictoryDefinitionFormula
{

    private object[] tokens;

    /// <summary>
    /// Starts empty while tokens start null, so ComputeScore returns zero until the text is
    /// assigned.
    /// </summary>
    private string expression = string.Empty;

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
            if (value != null)
            {
                this.tokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
            else
            {
                this.tokens = new object[0];
            }
        }
    }

    public float ComputeScore(InterpreterContext context)
    {
        if (this.tokens != null)
        {
            float result;
            try
            {
                object value = Interpreter.Execute(this.tokens, context);
                result = (float)Convert.ChangeType(value, typeof(float));
            }
            catch
            {
                // An empty expression fails quietly; only a non-empty formula that cannot produce
                // a float is logged.
                if (!string.IsNullOrEmpty(this.expression))
                {
                    Diagnostics.LogError("Formula does not evaluate to a float value (formula: '{0}').", new object[]
                    {
                        this.expression
                    });
                }
                result = 0f;
            }
            return result;
        }
        return 0f;
    }

    public void PostDeserialization(VictoryConditionDefinition victoryCondition)
    {
        if (string.IsNullOrEmpty(this.expression))
        {
            Data.LogError("{0} {1}'s expressions are invalid.", new object[]
			{
				victoryCondition.GetType(),
				victoryCondition.Name
			});
        }
    }
}
