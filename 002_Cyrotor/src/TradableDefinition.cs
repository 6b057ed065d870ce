/*
 * Abstract base for tradable definitions loaded from XML. It holds the base price formula, the
 * category and subcategory names, and descriptor references. Setting the formula tokenizes it at
 * once into reverse Polish notation for derived classes to use. The category and subcategory names
 * are resolved through their databases on first access and then cached. Derived classes compute a
 * base value from a parameter, and the static interpreter context can be cleared for all
 * definitions at once.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class TradableDefinition : DatatableElement
{
    /// <summary>
    /// One context shared by every definition of every derived type; ClearStaticInterpreters
    /// empties it.
    /// </summary>
    protected static readonly InterpreterContext InterpreterContext = new InterpreterContext();

    protected object[] baseValueFormulaTokens = null;

    private string privateBaseValueFormula;
    private TradableCategoryDefinition privateCategory;
    private TradableSubCategoryDefinition privateSubCategory;
    private SimulationDescriptor[] privateDescriptors;

    protected TradableDefinition()
    {
    }

    [XmlElement("BasePrice")]
    public string BaseValueFormula
    {
        get
        {
            return this.privateBaseValueFormula;
        }

        // The tokens are rebuilt on every assignment, so the token array follows each new formula
        // text.
        set
        {
            this.privateBaseValueFormula = value;
            this.baseValueFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    [XmlIgnore]
    public TradableCategoryDefinition Category
    {
        get
        {
            // A failed lookup leaves the field null, so the lookup and its error log repeat on
            // each access until one succeeds.
            if (this.privateCategory == null)
            {
                IDatabase<TradableCategoryDefinition> database = Databases.GetDatabase<TradableCategoryDefinition>();
                Game.AssertNotNull(database);

                if (!database.TryGetValue(this.XmlSerializableCategoryReference, out this.privateCategory))
                {
                    Data.LogError("Could not retrieve TradableCategoryDefinition '{0}'", this.XmlSerializableCategoryReference);
                }
            }

            return this.privateCategory;
        }
    }

    [XmlIgnore]
    public TradableSubCategoryDefinition SubCategory
    {
        get
        {
            // Resolved and cached the same way as Category, with the subcategory database.
            if (this.privateSubCategory == null)
            {
                IDatabase<TradableSubCategoryDefinition> database = Databases.GetDatabase<TradableSubCategoryDefinition>();
                Game.AssertNotNull(database);

                if (!database.TryGetValue(this.XmlSerializableSubCategoryReference, out this.privateSubCategory))
                {
                    Data.LogError("Could not retrieve TradableSubCategoryDefinition '{0}'", this.XmlSerializableSubCategoryReference);
                }
            }

            return this.privateSubCategory;
        }
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.privateDescriptors); }
    }

    [XmlAttribute("Category")]
    public string XmlSerializableCategoryReference { get; set; }

    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategoryReference { get; set; }

    [XmlElement("SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

    public abstract float GetTradableBaseValue(object parameter);

    public static void ClearStaticInterpreters()
    {
        if (InterpreterContext != null)
        {
            InterpreterContext.Clear();
        }
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A null or empty formula is only logged. The tokens are then whatever the tokenizer
        // produced for that input, or null if the setter never ran.
        if (string.IsNullOrEmpty(this.BaseValueFormula))
        {
            Data.LogError("{0} {1} has no BasePrice", this.GetType(), this.Name);
        }
    }
}
