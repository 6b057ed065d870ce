using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Xml.Serialization;

/// <summary>
/// Xml serializable class automatically instanciated by deserialization of one or many <see cref="ResourceProviders"/>.
/// </summary>
public class ResourceProviderDefinition
{
    /// <summary>
    /// Reverse Polish tokens of Formula, first set by PostDeserialization.
    /// </summary>
    private object[] tokens;

    public ResourceProviderDefinition()
    { }

    /// <summary>
    /// Gets or sets the <see cref="StaticString"/> name.
    /// </summary>
    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            // The string and StaticString forms share one value through implicit conversion both
            // ways.
            return this.Name;
        }

        set
        {
            this.Name = value;
        }
    }

    /// <summary>
    /// Gets or sets the formula.
    /// </summary>
    [XmlText]
    public string Formula { get; set; }

    /// <summary>
    /// One (name, amount) pair per provider, in input order; a null array gives null and an empty
    /// array gives an empty array.
    /// </summary>
    public static Pair<StaticString, float>[] GetAmounts(ResourceProviderDefinition[] resourceProviders, InterpreterContext interpreterContext)
    {
        if (resourceProviders != null)
        {
            var pairs = new Pair<StaticString, float>[resourceProviders.Length];
            for (int i = 0; i < resourceProviders.Length; i++)
            {
                pairs[i] = new Pair<StaticString, float>(resourceProviders[i].Name, resourceProviders[i].GetAmount(interpreterContext));
            }

            return pairs;
        }

        return null;
    }

    public float GetAmount(InterpreterContext interpreterContext)
    {
        if (this.tokens == null)
        {
            this.tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
        }

        this.tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
        return (float)Interpreter.Execute(this.tokens, interpreterContext);
    }

    public void PostDeserialization()
    {
        // Tokenizes once after XML load so Formula is parsed before an amount is first requested.
        this.tokens = Interpreter.TokenizeToReversePolishNotation(this.Formula);
    }
}
