/*
 * Forms the abstract, XML-serialised base for every ship module definition. Concrete subclasses
 * supply a category and a required simulation class. PostDeserialization checks that the required
 * class appears among the module's own descriptor references or its category groups. Costs, cost
 * reductions, descriptors, battle actions and slave lookups are resolved lazily and cached in
 * private fields, so the databases they read must be loaded before the first access. Descriptors
 * reach callers in three ways: GetDescriptors yields them all, GetDescriptorsFromCategory yields a
 * filtered set, and CategorizedSimulationDescriptorsToDisplay adds one group for each resolved
 * slave module.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;


[XmlRoot("Module"), XmlType("Module")]
public abstract class ModuleDefinition : UnlockDatatableElement, ICostProvider, IDescriptorEffectProvider, IPrerequisiteProvider, IBattleActionProvider, IAIBattleSituationProvider
{
    /// <summary>
    /// A named group of descriptors. XML fills it through the parameterless constructor and the
    /// reference array. Code builds one from an existing sequence, as the display list does for
    /// slave modules.
    /// </summary>
    public class DescriptorEffectProviderWithCategory : IDescriptorEffectProvider
    {
        private SimulationDescriptor[] descriptors;

        public DescriptorEffectProviderWithCategory()
        {
        }

        /// <summary>
        /// The sequence is enumerated twice, once to count and once to copy, so it must yield the
        /// same items both times. For example, three descriptors give an array of length 3 filled
        /// in the same order.
        /// </summary>
        public DescriptorEffectProviderWithCategory(StaticString category, IEnumerable<SimulationDescriptor> descriptorsEnumerable)
        {
            Category = category;

            int numDescriptors = 0;
            foreach (SimulationDescriptor sd in descriptorsEnumerable)
            {
                numDescriptors++;
            }

            descriptors = new SimulationDescriptor[numDescriptors];
            int index = 0;
            foreach (SimulationDescriptor sd in descriptorsEnumerable)
            {
                descriptors[index] = sd;
                index++;
            }
        }

        #region IDescriptorEffectProvider Members
        [XmlIgnore]
        public StaticString DefaultClass
        {
            get { return SimulationDefaultClass; }
        }
        #endregion


        #region xml properties
        [XmlIgnore]
        public virtual StaticString Category { get; protected set; }

        [XmlAttribute("Category")]
        public string XmlSerializableCategory
        {
            get
            {
                return this.Category.ToString();
            }
            set
            {
                this.Category = value;
            }
        }

        [XmlIgnore]
        public SimulationDescriptor[] Descriptors
        {
            get
            {
                // The descriptors field is passed by ref so the helper can fill or reuse it.
                // Groups made in code hand it the array built by the constructor.
                return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
            }
        }

        [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
        public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

        #endregion

        #region IDescriptorEffectProvider Members

        /// <summary>
        /// Reads Descriptors on every step, so the lazy resolution above happens on the first item
        /// pulled.
        /// </summary>
        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            for (int i = 0; i < this.Descriptors.Length; i++)
            {
                yield return this.Descriptors[i];
            }
            yield break;
        }

        #endregion
    }


    /// <summary>
    /// Points at another module by Name. That module's descriptors are shown under
    /// CategoryForSimulationDescriptors in the display list.
    /// </summary>
    public class SlaveModuleDefinition
    {
        private ModuleDefinition moduleDefinition;

        #region xml properties
        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        [XmlIgnore]
        public virtual StaticString CategoryForSimulationDescriptors { get; protected set; }

        [XmlAttribute("CategoryForSimulationDescriptors")]
        public string XmlSerializableCategoryForSimulationDescriptors
        {
            get
            {
                return this.CategoryForSimulationDescriptors;
            }
            set
            {
                this.CategoryForSimulationDescriptors = value;
            }
        }

        /// <summary>
        /// Resolves the name on first access. If the database is absent, it returns null without
        /// logging. If the name is not found, it logs and returns null, and because the field stays
        /// null, every later access repeats the lookup and the log.
        /// </summary>
        public ModuleDefinition ModuleDefinition
        {
            get
            {
                if (moduleDefinition == null)
                {
                    IDatabase<ModuleDefinition> database = Databases.GetDatabase<ModuleDefinition>(false);
                    if (database != null && !database.TryGetValue(this.Name, out this.moduleDefinition))
                    {
                        Data.LogError("The slave module {0} could not be found", this.Name);
                    }
                }
                return this.moduleDefinition;
            }
        }

        #endregion
    }

    protected ModuleDefinition()
    {
    }


    /// <summary>
    /// PostDeserialization requires a descriptor reference with this name. A null value skips that
    /// check.
    /// </summary>
    [XmlIgnore]
    public abstract StaticString RequestedSimulationClass { get; }

    [XmlIgnore]
    public abstract ModuleCategory Category { get; }

    #region xml properties
    /// <summary>
    /// Typed view of the costs. XML goes through XmlSerializableCostElements, because the
    /// serializer needs object[] to map the two element names.
    /// </summary>
    [XmlIgnore]
    public ICost[] XmlSerializableCosts { get; set; }

    /// <summary>
    /// The setter casts each element to ICost, so an element type that does not implement it throws
    /// InvalidCastException. A null array stays null.
    /// </summary>
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    /// <summary>
    /// Cached on the first read that finds a non-null array. Later changes to XmlSerializableCosts
    /// are not seen.
    /// </summary>
    [XmlIgnore]
    public virtual ICost[] Costs
    {
        get
        {
            if (this.costs == null)
            {
                this.costs = this.XmlSerializableCosts;
            }
            return this.costs;
        }
    }

    /// <summary>
    /// Any read throws InvalidOperationException.
    /// </summary>
    [XmlIgnore]
    public IStock[] CurrentStocks
    {
        get
        {
            throw new InvalidOperationException("HullDefinition has no CurrentStocks.");
        }
    }

    /// <summary>
    /// Name looked up first in the CostReduction database when CostReductions is built. Subclasses
    /// may override it.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString CostReductionCategory
    {
        get { return CategoryModule; }
    }

    [XmlIgnore]
    public CostReductionReference[] XmlSerializableCostReductionReferences
    {
        get { return null; }
    }

    /// <summary>
    /// Returns null here, so unless a subclass overrides it, CostReductions holds at most the
    /// category entry.
    /// </summary>
    [XmlIgnore]
    public virtual CostReductionReference[] CostReductionReferences
    {
        get { return null; }
    }

    /// <summary>
    /// Spread factor applied to the buyout cost, as on a constructible element.
    /// </summary>
    [XmlElement]
    [DefaultValue(0f)]
    public float BuyoutCostModifier { get; set; }

    /// <summary>
    /// Built once, in a fixed order: the category reduction first, then each referenced reduction
    /// in order. Names missing from the database are skipped silently. For example, a category that
    /// is found plus two references, one of them missing, gives an array of length 2. An empty
    /// result is still cached.
    /// </summary>
    [XmlIgnore]
    public CostReduction[] CostReductions
    {
        get
        {
            if (costReductions == null)
            {
                IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
                CostReductionReference[] xmlReferences = this.CostReductionReferences;
                CostReduction costReduction;
                List<CostReduction> costReductionList = new List<CostReduction>();

                if (!StaticString.IsNullOrEmpty(CostReductionCategory) && database.TryGetValue(CostReductionCategory, out costReduction))
                {
                    costReductionList.Add(costReduction);
                }
                if (xmlReferences != null && xmlReferences.Length > 0)
                {
                    for (int i = 0; i < xmlReferences.Length; i++)
                    {
                        if (database.TryGetValue(xmlReferences[i].CostReductionName, out costReduction))
                        {
                            costReductionList.Add(costReduction);
                        }
                    }
                }
                this.costReductions = costReductionList.ToArray();
            }
            return this.costReductions;
        }
    }

    [XmlElement("AIBattleSituations")]
    public AIBattleSituation[] AIBattleSituations { get; set; }


    [XmlAttribute("IsHidden")]
    [DefaultValue(false)]
    public bool IsHidden { get; set; }


    [XmlIgnore]
    public StaticString Family { get; protected set; }
    /// <summary>
    /// With DefaultValue set to "", an empty family is left out when writing.
    /// </summary>
    [XmlAttribute("Family"), DefaultValue("")]
    public string XmlSerializableFamily
    {
        get { return Family; }
        set { Family = value; }
    }


    /// <summary>
    /// The DefaultValue attribute only tells XmlSerializer to omit the value 1 when writing. It
    /// does not initialise the property.
    /// </summary>
    [XmlAttribute("Level")]
    [DefaultValue(1)]
    public int Level { get; set; }

    [XmlIgnore]
    public StaticString DefaultClass
    {
        get { return SimulationDefaultClass; }
    }

    /// <summary>
    /// Each element name is deserialised into its own Prerequisite subclass. GetNeededTechnologies
    /// reads only the TechnologyPrerequisite entries.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get { return XmlSerializablePrerequisites; }
    }



    [XmlElement(Type = typeof(LinkedModuleEffectDefinition), ElementName = "LinkEffect")]
    public LinkedModuleEffectDefinition[] LinkEffects { get; set; }

    /// <summary>
    /// Holds only the top-level references. Descriptors from category groups are added by
    /// GetDescriptors, not here.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }


    [XmlElement(Type = typeof(DescriptorEffectProviderWithCategory), ElementName = "CategorizedSimulationDescriptors")]
    public DescriptorEffectProviderWithCategory[] CategorizedSimulationDescriptors { get; set; }

    /// <summary>
    /// Built on first access and then reused, so slaves that resolve later are never added.
    /// Capacity counts every group and slave. For example, 2 groups plus 3 slaves, one unresolved,
    /// gives capacity 5 and 4 entries. The module's own groups come first, in XML order.
    /// </summary>
    public List<DescriptorEffectProviderWithCategory> CategorizedSimulationDescriptorsToDisplay
    {
        get
        {
            if (categorizedSimulationDescriptorsToDisplay == null)
            {
                int descriptorCategoriesCount = 0;
                if (this.CategorizedSimulationDescriptors != null)
                {
                    descriptorCategoriesCount += this.CategorizedSimulationDescriptors.Length;
                }
                if (this.SlaveModuleDefinitions != null)
                {
                    descriptorCategoriesCount += this.SlaveModuleDefinitions.Length;
                }

                categorizedSimulationDescriptorsToDisplay = new List<DescriptorEffectProviderWithCategory>(descriptorCategoriesCount);

                if (this.CategorizedSimulationDescriptors != null)
                {
                    categorizedSimulationDescriptorsToDisplay.AddRange(CategorizedSimulationDescriptors);
                }
                if (this.SlaveModuleDefinitions != null)
                {
                    for (int i = 0; i < this.SlaveModuleDefinitions.Length; i++)
                    {
                        // A slave module that does not resolve here is skipped. Its descriptors are
                        // copied into a new group when the list is built.
                        ModuleDefinition slaveModule = this.SlaveModuleDefinitions[i].ModuleDefinition;
                        if (slaveModule != null)
                        {
                            // The slave's GetDescriptors yields its top-level descriptors followed
                            // by its category groups, all flattened into one group.
                            categorizedSimulationDescriptorsToDisplay.Add(new DescriptorEffectProviderWithCategory(this.SlaveModuleDefinitions[i].CategoryForSimulationDescriptors, slaveModule.GetDescriptors()));
                        }
                    }
                }
            }

            return categorizedSimulationDescriptorsToDisplay;
        }
    }

    /// <summary>
    /// Passes the cache field by ref on every read, so the helper decides whether references are
    /// resolved again.
    /// </summary>
    [XmlIgnore]
    public BattleActionDefinition[] BattleActions
    {
        get
        {
            XmlNamedReference.GetInstancesFromXmlReferences<BattleActionDefinition>(XmlSerializableBattleActionReferences, ref battleActions);
            return this.battleActions;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
    public XmlNamedReference[] XmlSerializableBattleActionReferences { get; set; }

    [XmlElement(Type = typeof(SlaveModuleDefinition), ElementName = "SlaveModule")]
    public SlaveModuleDefinition[] SlaveModuleDefinitions { get; set; }
    #endregion

    #region IAIBattleSituationProvider Members

    /// <summary>
    /// Returns one entry for each group, in XML order, with duplicates kept. It returns an empty
    /// array, not null, when there are no groups. Slave groups are not included.
    /// </summary>
    public string[] GetCategories()
    {
        if (CategorizedSimulationDescriptors == null)
        {
            return new string[0];
        }
        string[] categories = new string[CategorizedSimulationDescriptors.Length];
        for (int i = 0; i < CategorizedSimulationDescriptors.Length; i++)
        {
            categories[i] = CategorizedSimulationDescriptors[i].Category;
        }
        return categories;
    }

    /// <summary>
    /// Concatenates every group whose category matches, in XML order. It yields nothing when none
    /// match. Top-level and slave descriptors are never included.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptorsFromCategory(StaticString category)
    {
        if (CategorizedSimulationDescriptors != null)
        {
            for (int i = 0; i < CategorizedSimulationDescriptors.Length; i++)
            {
                if (CategorizedSimulationDescriptors[i].Category == category)
                {
                    foreach (SimulationDescriptor descriptor in CategorizedSimulationDescriptors[i].GetDescriptors())
                    {
                        yield return descriptor;
                    }
                }
            }
        }
    }
    #endregion

    #region IDescriptorEffectProvider Members

    /// <summary>
    /// Yields top-level descriptors first, then each category group in order. Slave modules are not
    /// included.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        for (int i = 0; i < this.Descriptors.Length; i++)
        {
            yield return this.Descriptors[i];
        }

        if (this.CategorizedSimulationDescriptors != null)
        {
            for (int i = 0; i < this.CategorizedSimulationDescriptors.Length; i++)
            {
                foreach (SimulationDescriptor descriptor in this.CategorizedSimulationDescriptors[i].GetDescriptors())
                {
                    yield return descriptor;
                }
            }
        }
        yield break;
    }
    #endregion

    #region IBattleActionProvider Members

    public IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        for (int i = 0; i < this.BattleActions.Length; i++)
        {
            yield return this.BattleActions[i];
        }
        yield break;
    }
    #endregion

    #region IXmlSerializable Members
    /// <summary>
    /// The base runs first. The required class must be named by a top-level reference or by any
    /// category group's references. The search stops once the required class is found. For example,
    /// "ClassModuleSupport" listed only inside a CategorizedSimulationDescriptors group still
    /// passes.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        bool isFound = false;
        if (this.RequestedSimulationClass != null)
        {
            if (XmlSerializableSimulationDescriptorReferences != null)
            {
                for (int i = 0; i < XmlSerializableSimulationDescriptorReferences.Length; i++)
                {
                    if (XmlSerializableSimulationDescriptorReferences[i].Name == this.RequestedSimulationClass)
                    {
                        isFound = true;
                        break;
                    }
                }
            }

            if (!isFound && CategorizedSimulationDescriptors != null)
            {
                for (int i = 0; i < CategorizedSimulationDescriptors.Length; i++)
                {
                    for (int j = 0; j < CategorizedSimulationDescriptors[i].XmlSerializableSimulationDescriptorReferences.Length; j++)
                    {
                        if (CategorizedSimulationDescriptors[i].XmlSerializableSimulationDescriptorReferences[j].Name == this.RequestedSimulationClass)
                        {
                            isFound = true;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // With no required class, the check always passes.
            isFound = true;
        }

        if (!isFound)
        {
            // The exception aborts loading of this definition.
            throw new Cyrotor.Diagnostics.Exception("According to its category, the module {0} must provide the descriptor {1}.", this.Name, this.RequestedSimulationClass);
        }
    }
    #endregion

    /// <summary>
    /// Maps each technology prerequisite's descriptor to technology names and merges them without
    /// duplicates, keeping first-seen order. For example, prerequisites mapping to [A, B] and [B,
    /// C] give [A, B, C]. Other prerequisite kinds are ignored. It returns an empty list, never
    /// null.
    /// </summary>
    public List<string> GetNeededTechnologies()
    {
        List<string> neededTechnologies = new List<string>();

        if (this.Prerequisites != null)
        {
            for (int i = 0; i < this.Prerequisites.Length; i++)
            {
                TechnologyPrerequisite technologyPrerequisite = this.Prerequisites[i] as TechnologyPrerequisite;
                if (technologyPrerequisite != null)
                {
                    List<StaticString> technologyNames = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(technologyPrerequisite.SimulationDescriptorReference);
                    if (technologyNames != null)
                    {
                        for (int t = 0; t < technologyNames.Count; t++)
                        {
                            if (!neededTechnologies.Contains(technologyNames[t]))
                            {
                                neededTechnologies.Add(technologyNames[t]);
                            }
                        }
                    }
                }
            }
        }
        return neededTechnologies;
    }

    #region variables
    /// <summary>
    /// Default value of CostReductionCategory, and so the first cost reduction looked up.
    /// </summary>
    public static readonly StaticString CategoryModule = "CategoryModule";
    /// <summary>
    /// Returned as DefaultClass by both the module and its descriptor groups.
    /// </summary>
    public static StaticString SimulationDefaultClass = "ClassModule";

    private ICost[] costs;

    private CostReduction[] costReductions;

    private SimulationDescriptor[] descriptors;

    private BattleActionDefinition[] battleActions;

    private List<DescriptorEffectProviderWithCategory> categorizedSimulationDescriptorsToDisplay;
    #endregion
}
