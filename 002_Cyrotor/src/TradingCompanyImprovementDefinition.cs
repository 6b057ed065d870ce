/*
 * Constructible element that targets one simulation property by name. It is always in the trading
 * company improvement category and always has an increment of 1.
 */
using Cyrotor;
using System.Xml.Serialization;

public class TradingCompanyImprovementDefinition : ConstructibleElement
{
    public static readonly StaticString ReadOnlyCategory = new StaticString("CategoryTradingCompanyImprovement");

    public TradingCompanyImprovementDefinition()
    {
        Category = ReadOnlyCategory;
    }

    [XmlIgnore]
    public StaticString PropertyName { get; private set; }

    /// <summary>
    /// XML reads and writes the name as a string, and the value converts to and from StaticString.
    /// </summary>
    [XmlAttribute("PropertyName")]
    public string XmlSerializablePropertyName
    {
        get { return this.PropertyName; }
        set { this.PropertyName = value; }
    }


    [XmlIgnore]
    public int Increment { get { return 1; } }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A missing PropertyName attribute only produces a data error log; the definition is still
        // kept.
        if (this.PropertyName == null)
        {
            Data.LogError("{0} {1} has an invalid PropertyName", this.GetType(), this.Name);
        }
    }
}
