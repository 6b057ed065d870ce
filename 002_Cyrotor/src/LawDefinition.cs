/*
 * Describes one law loaded from XML data: its politics, costs, duration, flags, prerequisites,
 * effects and simulation descriptors. Most XML entries are names, resolved against databases
 * through helpers that receive a private cache field by ref; CostReductions fills its own cache
 * once. BindSimulation and UnbindSimulation add and remove the definition's descriptors on a
 * simulation context such as an ActiveLaw. GetDuration scales the raw duration by the empire's
 * game speed multiplier. Other helpers look up the localized short title, the politics experience
 * requirement, the technologies named by technology prerequisites and an upkeep computed by the AI
 * service.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.AI.Amas;

public class LawDefinition : UnlockDatatableElement, ICategoryProvider, IPrerequisiteProvider, ICostProvider, IDescriptorEffectProviderExtended, ISimulationBindable, IScoreProviderProvider, IBattleActionProvider, IAIGainProvider
{
    public static class Tags
    {
        public static readonly StaticString Disable = new StaticString("Disable");
        public static readonly StaticString Discard = new StaticString("Discard");

        public static readonly StaticString FailureNoAvailableSlot = new StaticString("NoAvailableSlot");
        public static readonly StaticString FailureAlreadyActive = new StaticString("AlreadyActive");
        public static readonly StaticString FailureCost = new StaticString("Cost");
        public static readonly StaticString FailureGovernment = new StaticString("Government");
        public static readonly StaticString FailurePrimeSenator = new StaticString("PrimeSenator");
        public static readonly StaticString FailureSupport = new StaticString("Support");
        public static readonly StaticString FailureExperience = new StaticString("Experience");
        public static readonly StaticString Prerequisite = new StaticString("Prerequisite");
    }

    public static readonly StaticString LawUpkeepDescriptorType = "LawUpkeep";

    private static readonly StaticString ReadOnlyCategory = new StaticString("Law");

    private static readonly StaticString ReadOnlyDefaultClass = new StaticString("ClassEmpire");

    /// <summary>
    /// Returned by IgnoreContextTags, so every caller shares this one static instance.
    /// </summary>
    private static readonly Cyrotor.Tags ReadOnlyIgnoreContextTags = new Cyrotor.Tags(new object[]{"ClassEmpire", "EmpireTypeMajor", "ClassSenate"});

    /// <summary>
    /// Filled on the first CostReductions read and never rebuilt afterwards.
    /// </summary>
    private CostReduction[] costReductions;

    /// <summary>
    /// Cache passed by ref to the politics lookup, next to the descriptor and battle action caches
    /// below.
    /// </summary>
    private PoliticsDefinition politics;

    private SimulationDescriptor[] descriptors;

    private BattleActionDefinition[] battleActions;

    [XmlElement("AIGain")]
    public AIGain[] AIGains { get; set; }

    public Cyrotor.Tags IgnoreContextTags
    {
        get
        {
            return LawDefinition.ReadOnlyIgnoreContextTags;
        }
    }

    [DefaultValue(false)]
    [XmlAttribute("Forced")]
    public bool IsForced { get; set; }

    [DefaultValue(false)]
    [XmlAttribute("IsQuestRelated")]
    public bool IsQuestRelated { get; set; }

    [XmlIgnore]
    public float BuyoutCostModifier { get; set; }

    [XmlIgnore]
    public StaticString Category
    {
        get { return LawDefinition.ReadOnlyCategory; }
    }

    [XmlIgnore]
    public StaticString CostReductionCategory
    {
        get
        {
            return this.Category;
        }
    }

    /// <summary>
    /// Holds the politics name read from XML; Politics resolves it through XmlNamedReference, using
    /// the politics field as its cache.
    /// </summary>
    [XmlElement("Politics")]
    public XmlNamedReference XmlSerializablePolitics { get; set; }
    [XmlIgnore]
    public PoliticsDefinition Politics 
    { 
        get { return XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(this.XmlSerializablePolitics, ref this.politics); }
    }


    /// <summary>
    /// Builds the array on first read. It starts with the reduction keyed by the category name, if
    /// the database has one, then adds each referenced reduction found by name. Names missing from
    /// the database are skipped without logging, and later changes to the references are ignored
    /// because the array is reused.
    /// </summary>
    [XmlIgnore]
    public CostReduction[] CostReductions
    {
        get
        {
            if (this.costReductions == null)
            {
                IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
                CostReductionReference[] xmlSerializableCostReductionReferences = this.XmlSerializableCostReductionReferences;
                CostReduction costReduction;
                List<CostReduction> list = new List<CostReduction>();
                if (!StaticString.IsNullOrEmpty(this.CostReductionCategory) && database.TryGetValue(this.CostReductionCategory, out costReduction))
                {
                    list.Add(costReduction);
                }

                if (xmlSerializableCostReductionReferences != null && xmlSerializableCostReductionReferences.Length > 0)
                {
                    for (int i = 0; i < xmlSerializableCostReductionReferences.Length; i++)
                    {
                        if (database.TryGetValue(xmlSerializableCostReductionReferences[i].CostReductionName, out costReduction))
                        {
                            list.Add(costReduction);
                        }
                    }
                }

                this.costReductions = list.ToArray();
            }

            return this.costReductions;
        }
    }

    /// <summary>
    /// Gets the collection of costs attached to the law. 
    /// </summary>
    [XmlIgnore]
    public ICost[] Costs { get; set; }

    /// <summary>
    /// Bridges the XML elements to Costs: the serializer sees elements of either cost type, and the
    /// setter casts each one to ICost, so an element that is not an ICost throws, and a null value
    /// leaves Costs null.
    /// </summary>
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    public object[] XmlSerializableCostElements { get { return this.Costs; } set { this.Costs = value?.Cast<ICost>().ToArray(); } }

    /// <summary>
    /// Always null, so no stock is reported for a law.
    /// </summary>
    [XmlIgnore]
    public IStock[] CurrentStocks
    {
        get { return null; }
    }

    [XmlIgnore]
    public StaticString DefaultClass
    {
        get { return LawDefinition.ReadOnlyDefaultClass; }
    }

    /// <summary>
    /// Resolved from the descriptor references with the descriptors field as cache; BindSimulation
    /// adds every entry to its context.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    /// <summary>
    /// Gets the law duration.
    /// </summary>
    [XmlAttribute(AttributeName = "Duration")]
    [DefaultValue(0)]
    public int Duration { get; set; }

    /// <summary>
    /// When true, ActiveLaw.Apply skips BindSimulation for this definition, while Cancel still
    /// calls UnbindSimulation.
    /// </summary>
    [XmlAttribute(AttributeName = "IsVolatile")]
    [DefaultValue(false)]
    public bool IsVolatile { get; set; }

    /// <summary>
    /// Gets the Law Effect associated with the law
    /// </summary>
    [XmlElement(Type = typeof(LawEffectSimulation), ElementName = "LawEffectSimulation")]
    [XmlElement(Type = typeof(LawEffectTransferResources), ElementName = "LawEffectTransferResources")]
    public LawEffect[] LawEffects { get; set; }

    [XmlAttribute(AttributeName = "NoCancel")]
    [DefaultValue(false)]
    public bool NoCancel { get; set; }

    /// <summary>
    /// Each XML element name maps to one prerequisite type; FindPoliticsExperienceScoreRequired and
    /// GetNeededTechnologies scan this array by type.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(PoliticsExperiencePrerequisite), ElementName = "PoliticsExperiencePrerequisite")]
    [XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlIgnore]
    public StaticString SubCategory { get; private set; }

    /// <summary>
    /// Stored as the string ScoreProvider attribute, so each get and set converts between string
    /// and StaticString.
    /// </summary>
    [XmlIgnore]
    public StaticString ScoreProviderReference
    {
        get
        {
            return this.XmlSerializableScoreProviderReference;
        }

        set
        {
            this.XmlSerializableScoreProviderReference = (string)value;
        }
    }

    [XmlElement(Type = typeof(CostReductionReference), ElementName = "CostReductionReference")]
    public CostReductionReference[] XmlSerializableCostReductionReferences { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// String form of SubCategory for the XML attribute, converted on every get and set.
    /// </summary>
    [XmlAttribute(AttributeName = "SubCategory")]
    public string XmlSerializableSubCategory
    {
        get
        {
            return this.SubCategory;
        }

        set
        {
            this.SubCategory = value;
        }
    }

    [XmlAttribute("ScoreProvider")]
    public string XmlSerializableScoreProviderReference { get; set; }

    /// <summary>
    /// Resolves the battle action references into the battleActions field and returns that field.
    /// </summary>
    [XmlIgnore]
    public BattleActionDefinition[] BattleActions
    {
        get
        {
            XmlNamedReference.GetInstancesFromXmlReferences<BattleActionDefinition>(this.XmlSerializableBattleActionReferences, ref this.battleActions);
            return this.battleActions;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
    public XmlNamedReference[] XmlSerializableBattleActionReferences { get; set; }

    /// <summary>
    /// Adds each of the definition's descriptors to the context, then refreshes the context once.
    /// With autoUnbind true it first calls UnbindSimulation, which removes descriptors of type
    /// DefaultClass; ActiveLaw.Apply passes false.
    /// </summary>
    public void BindSimulation(SimulationObjectWrapper context, bool autoUnbind = false)
    {
        // if already bound as - unbind it first
        if (autoUnbind)
        {
            this.UnbindSimulation(context);
        }
        
        for (int i = 0; i < this.Descriptors.Length; i++)
        {
            context.AddDescriptor(this.Descriptors[i], false);
        }

        context.Refresh(false);
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }

    public IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        return this.BattleActions;
    }

    /// <summary>
    /// Gets the law Duration for this empire (use Game Speed Multiplier).
    /// </summary>
    public int GetDuration(Empire empire)
    {
        // Rounds up after scaling: Duration 5 with a multiplier of 1.5 gives 7.5, which becomes 8,
        // while a Duration of 0 stays 0.
        return (int)Math.Ceiling(this.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
    }

    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// Removes every descriptor on the context whose type is DefaultClass, then refreshes the
    /// context; it does not consult Descriptors.
    /// </summary>
    public void UnbindSimulation(SimulationObjectWrapper context)
    {
        context.RemoveDescriptorByType(this.DefaultClass);
        context.Refresh(false);
    }

    // Gets the name localized.
    public string GetLocalizeName()
    {
        // Looks up a GUI element stored under the law's name and localizes its short title; when
        // there is no entry, it returns an empty string.
        IDatabase<GuiElement> guiElementsDatabase = Databases.GetDatabase<GuiElement>(false);
        GuiElement guiElement = default(GuiElement);
        if (guiElementsDatabase.TryGetValue(this.Name, out guiElement))
        {
            LawGuiElement lawGuiElement = guiElement as LawGuiElement;
            StaticString shortTitle = lawGuiElement.ShortTitle;
            return Gui.Localize(shortTitle);
        }
        else
        {
            return string.Empty;
        }
    }

    // Looks for the politics experience prerequisite.
    public int FindPoliticsExperienceScoreRequired()
    {
        // Returns 0 when there are no prerequisites or none of the politics experience type; only
        // the first such prerequisite counts.
        if (this.Prerequisites == null)
        {
            return 0;
        }

        for (int i = 0; i < this.Prerequisites.Length; i++)
        {
            PoliticsExperiencePrerequisite politicsExperiencePrerequisite = this.Prerequisites[i] as PoliticsExperiencePrerequisite;
            if (politicsExperiencePrerequisite != null)
            {
                return politicsExperiencePrerequisite.PoliticsExperienceRequired;
            }
        }

        return 0;
    }

    /// <summary>
    /// Gathers technology names from every technology prerequisite, keeping the order in which
    /// names are first seen and dropping duplicates through a linear Contains check.
    /// </summary>
    private List<string> GetNeededTechnologies()
    {
        List<string> technologies = new List<string>();

        if (this.Prerequisites != null)
        {
            for (int i = 0; i < this.Prerequisites.Length; i++)
            {
                TechnologyPrerequisite prerequisite = this.Prerequisites[i] as TechnologyPrerequisite;
                if (prerequisite != null)
                {
                    List<StaticString> techs = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(prerequisite.SimulationDescriptorReference);

                    if (techs != null)
                    {
                        for (int j = 0; j < techs.Count; j++)
                        {
                            if (!technologies.Contains(techs[j]))
                            {
                                technologies.Add(techs[j]);
                            }
                        }
                    }
                }
            }
        }

        return technologies;
    }

    /// <summary>
    /// Returns whatever the AI service computes for this definition.
    /// </summary>
    private float GetLawUpkeepPerPopulation()
    {
        IAIService aiService = Services.GetService<IAIService>();
        return aiService.ComputeLawUpkeep(this);
    }
}
