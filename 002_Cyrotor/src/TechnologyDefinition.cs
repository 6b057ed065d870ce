/*
 * Defines a technology read from XML: its visibility, category and subcategory, an optional stage,
 * helper variables and a helper score formula. The constructor sets defaults, and
 * PostDeserialization runs after loading to check the stage and turn the formula into reverse
 * Polish tokens for later evaluation.
 */
#region
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
#endregion

public class TechnologyDefinition : ScienceConstructibleElement
{
    public static readonly string ReadOnlyCategory = "CategoryTechnology";
    public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

    private TechnologyStageDefinition technologyStageDefinition;
    private TechnologyHelperVariableDefinition[] requiredTechnologyScoreVariables;

    /// <summary>
    /// Defaults to Visible and the empire class; XML attributes read after construction can
    /// override Visibility.
    /// </summary>
    public TechnologyDefinition()
        : base()
    {
        this.Visibility = TechnologyDefinitionVisibility.Visible;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    [XmlIgnore]
    public bool UnfoldedInDebugTool { get; set; }

    [XmlAttribute("Visibility")]
    [DefaultValue(TechnologyDefinitionVisibility.Visible)]
    public TechnologyDefinitionVisibility Visibility { get; set; }
    /// <summary>
    /// Derived from Visibility, and the setter discards its value, so a Hidden attribute in XML has
    /// no effect. Any visibility other than Visible, such as Pageless, reads as hidden.
    /// </summary>
    [XmlAttribute("Hidden"), DefaultValue(false)]
    public override bool Hidden
    {
        get { return this.Visibility != TechnologyDefinitionVisibility.Visible; }
        set { }
    }
    /// <summary>
    /// Every technology reports the same cost reduction category.
    /// </summary>
    [XmlIgnore]
    public override StaticString CostReductionCategory
    {
        get { return ReadOnlyCategory; }
    }
    [XmlIgnore]
    public override StaticString Category { get; protected set; }
    /// <summary>
    /// String bridge for the serializer; reads and writes go through the StaticString Category.
    /// </summary>
    [XmlAttribute("Category")]
    public override string XmlSerializableCategory
    {
        get { return this.Category; }
        set { Category = value; }
    }
    [XmlIgnore]
    public override StaticString SubCategory { get; protected set; }
    [XmlAttribute("SubCategory")]
    public override string XmlSerializableSubCategory
    {
        get { return this.SubCategory; }
        set { this.SubCategory = value; }
    }

    [DefaultValue(null)]
    [XmlAttribute("SubCategoryInQuests")]
    public string QuestRelatedSubCategory { get; set; }

    /// <summary>
    /// Null when no stage reference is set. Otherwise the cached definition is used, or resolved by
    /// name, with the field passed by ref so the lookup can fill it.
    /// </summary>
    [XmlIgnore]
    public virtual TechnologyStageDefinition TechnologyStage
    {
        get
        {
            if (string.IsNullOrEmpty(this.TechnologyStageReference))
            { return null; }
            return this.technologyStageDefinition ?? XmlNamedReference.GetInstanceFromXmlReference<TechnologyStageDefinition>(new XmlNamedReference(this.TechnologyStageReference), ref this.technologyStageDefinition);
        }
    }

    [XmlAttribute("TechnologyStage")]
    public string TechnologyStageReference { get; set; }

    [XmlElement("HelperVariable")]
    public XmlNamedReference[] RequiredTechnologyScoreVariablesReferences { get; set; }

    /// <summary>
    /// Resolves the HelperVariable references through the same by-ref cache pattern.
    /// </summary>
    [XmlIgnore]
    public TechnologyHelperVariableDefinition[] RequiredTechnologyHelperVariables
    {
        get
        {
            return XmlNamedReference.GetInstancesFromXmlReferences<TechnologyHelperVariableDefinition>(this.RequiredTechnologyScoreVariablesReferences, ref this.requiredTechnologyScoreVariables);
        }
    }

    [XmlElement("HelperFormula")]
    public string TechnologyHelperScoreFormula { get; set; }

    /// <summary>
    /// Stays null when there is no formula, or when tokenizing the formula failed.
    /// </summary>
    [XmlIgnore]
    public object[] TechnologyHelperScoreTokens { get; private set; }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Every non-pageless technology needs a stage; a missing stage is logged, not thrown.
        if (this.Visibility != TechnologyDefinitionVisibility.Pageless && string.IsNullOrEmpty(this.TechnologyStageReference))
        { Data.LogError("{0} has an invalid TechnologyStage", this.Name); }
        if (!string.IsNullOrEmpty(this.TechnologyHelperScoreFormula))
        {
            // A bad formula is logged and loading continues, leaving TechnologyHelperScoreTokens
            // unset.
            try
            {
                this.TechnologyHelperScoreTokens = Interpreter.TokenizeToReversePolishNotation(this.TechnologyHelperScoreFormula);
            }
            catch (Exception e)
            {
                Data.LogException(e);
            }
        }
    }
}
