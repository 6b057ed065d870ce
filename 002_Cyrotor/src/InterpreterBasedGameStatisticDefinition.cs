/*
 * Statistic whose value comes from an interpreter expression read from the XML "Expression"
 * attribute. Setting the attribute tokenizes it to reverse Polish notation once, and TryGetValue
 * executes those tokens against the given context on each call.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class InterpreterBasedGameStatisticDefinition : GameStatisticDefinition
{
    private object[] compiledExpression;
    private string expression = string.Empty;

    public InterpreterBasedGameStatisticDefinition()
    {
    }

    [XmlAttribute("Expression")]
    public string XmlSerializableInterperterExpression
    {
        get { return expression; }
        set
        {
            expression = value;
            // A null expression yields an empty token array, while the stored text becomes null.
            compiledExpression = (value != null) ? Interpreter.TokenizeToReversePolishNotation(value) : new object[0];
        }
    }

    public override bool TryGetValue(InterpreterContext context, out float value)
    {
        if (context != null)
        {
            object result = Interpreter.Execute(compiledExpression, context);
            // Only a boxed float counts as success; any other result type, or a null context,
            // reports false with value 0.
            if (result is float)
            {
                value = (float)Convert.ChangeType(result, typeof(float));
                return true;
            }
        }
        value = 0f;
        return false;
    }
}
