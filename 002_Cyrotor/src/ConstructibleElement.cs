using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml; 
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Defines a constructible element, aka a ConstructionJob in the Simulation scope.
/// </summary>
public class ConstructibleElement : UnlockDatatableElement, IConstructible, IAIGainProvider, IResourceSurplusConsumer, ICategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IScoreProviderProvider, IPopulationEventDefinitionProvider, IDescriptorEffectInQueueProvider, ISupervisorGainProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// These fields are lazy caches filled from the XML references on first access. Null means the
    /// value has not been resolved yet.
    /// </summary>
    SimulationDescriptor[] inProgressDescriptors;
    SimulationDescriptor[] queuedDescriptors;
    CostReduction[] costReductions;
    ICost[] costs;
    SimulationDescriptor[] descriptors;
    Tags tags;
    PopulationEventDefinition[] populationEventDefinitions;
    EntityActionDefinition constructionQueueEntityActionDefinition;

    /// <summary>
    /// Specifies the AI gain for this constructible.
    /// </summary>
    [XmlElement("AIGain")]
    public AIGain[] AIGains { get; set; }

    /// <summary>
    /// Specifies the Supervisor Descriptors Gain for this constructible.
    /// </summary>
    [XmlElement("SupervisorGain")]
    public SupervisorGain[] SupervisorGains { get; set; }

    /// <summary>
    /// The context tags that this construction ignores.
    /// </summary>
    public virtual Tags IgnoreContextTags
    {
        get 
        {
            return null;
        }
    }

    /// <summary>
    /// On spread factor applied to buyout cost for this constructible
    /// </summary>
    [XmlElement]
    [DefaultValue(0f)]
    public virtual float BuyoutCostModifier { get; set; }

    /// <summary>
    /// The category of this constructible.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString Category
    {
        get;
        protected set;
    }

    /// <summary>
    /// Defines the <see cref="SimulationDescriptor" />s that are exposed on the context while the construction is in progress.
    /// </summary>
    [XmlIgnore]
    public virtual SimulationDescriptor[] InProgressDescriptors
    {
        // The cache is filled through the ref argument. If it is still null afterwards, the next
        // access tries to resolve it again.
        get { return this.inProgressDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableInProgressSimulationDescriptorReferences, ref this.inProgressDescriptors); }
    }

    /// <summary>
    /// Defines the <see cref="SimulationDescriptor" />s that are exposed on the context when the construction is enqueued.
    /// </summary>
    [XmlIgnore]
    public virtual SimulationDescriptor[] QueuedDescriptors
    {
        // This uses the same lazy pattern as InProgressDescriptors, with its own cache field.
        get { return this.queuedDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableQueuedSimulationDescriptorReferences, ref this.queuedDescriptors); }
    }

    /// <summary>
    /// The <see cref="EntityActionDefinition" /> to trigger when this element is enqueued.
    /// </summary>
    [XmlIgnore]
    public EntityActionDefinition ConstructionQueueEntityActionDefinition
    {
        get
        {
            // Resolution goes through the ref cache field, so the reference is looked up once and
            // then reused.
            return XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableConstructionQueueEntityActionDefinition, ref this.constructionQueueEntityActionDefinition);
        }
    }

    /// <summary>
    /// Defines the category name of the <see cref="CostReduction" /> that applies to this <see cref="IConstructible" />.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString CostReductionCategory
    {
        get
        {
            return this.Category;
        }
    }

    /// <summary>
    /// An array of references to <see cref="CostReduction" />s.
    /// </summary>
    [XmlIgnore]
    public virtual CostReductionReference[] CostReductionReferences
    {
        get
        {
            return this.XmlSerializableCostReductionReferences;
        }
    }

    /// <summary>
    /// Provides a set of costs multipliers and modifiers for this element.
    /// </summary>
    [XmlIgnore]
    public CostReduction[] CostReductions
    {
        get
        {
            // The list is built once and never invalidated. Changes to the category or the
            // references after the first access are not seen.
            if (this.costReductions == null)
            {
                IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
                CostReductionReference[] costReductionReferences = this.CostReductionReferences;
                CostReduction costReduction;
                List<CostReduction> list = new List<CostReduction>();
                // The category reduction is looked up by the category name itself and comes first.
                // Category "X" pulls the CostReduction named "X".
                if (!StaticString.IsNullOrEmpty(this.CostReductionCategory))
                {
                    if (database.TryGetValue(this.CostReductionCategory, out costReduction))
                    {
                        list.Add(costReduction);
                    }
                }
                // Explicit references are added after the category entry. Names missing from the
                // database are skipped silently. A reference naming the category's reduction adds
                // it a second time.
                if (costReductionReferences != null && costReductionReferences.Length > 0)
                {
                    for (int i = 0; i < costReductionReferences.Length; i++)
                    {
                        if (database.TryGetValue(costReductionReferences[i].CostReductionName, out costReduction))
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

    /// <inheritdoc/>
    [XmlIgnore]
    public virtual ICost[] Costs
    {
        get
        {
            // This is the same array instance as XmlSerializableCosts. After PostDeserialization
            // it is never null, and it is empty when the XML has no cost elements.
            if (this.costs == null)
            {
                this.costs = XmlSerializableCosts;
            }
            return this.costs;
        }
    }

    /// <inheritdoc/>
    [XmlIgnore]
    public IStock[] CurrentStocks { get { return null; } }

    /// <summary>
    /// The default queue class of this constructible.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString DefaultClass
    {
        get;
        protected set;
    }

    /// <summary>
    /// The default queue class of this constructible when in the queue.
    /// </summary>
    [XmlIgnore]
    public StaticString DefaultClassInQueue
    {
        // This always mirrors DefaultClass. There is no separate queue class.
        get
        {
            return this.DefaultClass;
        }
    }

    /// <summary>
    /// Defines the <see cref="SimulationDescriptor" />s that are exposed on the context on construction jobs completion.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get { return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors); }
    }

    /// <summary>
    /// Defines the technology <see cref="Prerequisite" />s necessary to build this element.
    /// </summary>
    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.XmlSerializablePrerequisites;
        }
    }

    /// <summary>
    /// Specifies that this constructible does not require exclusive access.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool Stackable
    {
        get;
        set;
    }

    /// <summary>
    /// The additionnal Guid count.
    /// </summary>
    public virtual int AdditionalGUIDsCount
    {
        // By default no extra GUIDs are reserved. This is virtual so subclasses can ask for more.
        get { return 0; }
    }

    /// <summary>
    /// The sub category of this constructible.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString SubCategory
    {
        get;
        protected set;
    }

    /// <summary>
    /// The <see cref="Tags" /> of this element.
    /// </summary>
    [XmlElement]
    public Tags Tags
    {
        get
        {
            // The instance is created on demand so callers never get null. Construction calls
            // Tags.Contains without a null check. Assigning null just resets this to an empty Tags
            // on the next get.
            if (this.tags == null)
            {
                this.tags = new Tags();
            }
            return this.tags;
        }
        set
        {
            this.tags = value;
        }
    }

    /// <summary>
    /// Defines the in-game category of this element (a string).
    /// </summary>
    [XmlAttribute("Category")]
    public virtual string XmlSerializableCategory
    {
        get
        {
            // This is the XML attribute that backs the non-serialized Category, converted between
            // string and StaticString.
            return this.Category;
        }
        set
        {
            this.Category = value;
        }
    }

    /// <summary>
    /// Gets the name of the <see cref="IScoreProvider"/>.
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
            this.XmlSerializableScoreProviderReference = value;
        }
    }

    /// <summary>
    /// Defines the list of <see cref="SimulationDescriptorReference" /> to apply when this element is in progress.
    /// </summary>
    [XmlElement("InProgressSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableInProgressSimulationDescriptorReferences
    {
        get;
        set;
    }

    /// <summary>
    /// Defines the list of <see cref="SimulationDescriptorReference" /> to apply when this element is enqueued.
    /// </summary>
    [XmlElement("QueuedSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableQueuedSimulationDescriptorReferences
    {
        get;
        set;
    }

    /// <summary>
    /// The <see cref="EntityActionDefinition" /> reference to trigger when this element is enqueued.
    /// </summary>
    [XmlElement("ConstructionQueueEntityActionReference")]
    public XmlNamedReference XmlSerializableConstructionQueueEntityActionDefinition
    {
        get;
        set;
    }

    /// <summary>
    /// <see cref="CostReduction" /> references that influence the cost of this constructible.
    /// </summary>
    [XmlElement(Type = typeof(CostReductionReference), ElementName = "CostReductionReference")]
    public CostReductionReference[] XmlSerializableCostReductionReferences
    {
        get;
        set;
    }

    /// <summary>
    /// Defines the list of production costs to build this element.
    /// </summary>
    [XmlIgnore]
    public ICost[] XmlSerializableCosts
    {
        get;
        set;
    }

    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    [XmlElement(Type = typeof(InfiniteCost), ElementName = "InfiniteCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    /// <summary>
    /// Defines the technology <see cref="Prerequisite" />s necessary to build this element.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
    [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites
    {
        get;
        set;
    }

    /// <summary>
    /// Defines the <see cref="MetaPrerequisite" />s necessary to build this element.
    /// </summary>
    [XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
    public MetaPrerequisite[] MetaPrerequisites
    {
        get;
        set;
    }

    /// <summary>
    /// Defines the list of <see cref="SimulationDescriptorReference" /> to apply on context on construction job completion.
    /// </summary>
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
    {
        get;
        set;
    }

    /// <summary>
    /// Defines the in-game sub category of this element (a string).
    /// </summary>
    [XmlAttribute("SubCategory")]
    public virtual string XmlSerializableSubCategory
    {
        get
        {
            // This is the XML attribute that backs the non-serialized SubCategory.
            return this.SubCategory;
        }
        set
        {
            this.SubCategory = value;
        }
    }

    /// <summary>
    /// Gets the name of the <see cref="IScoreProvider"/>.
    /// </summary>
    [XmlAttribute("ScoreProvider")]
    public string XmlSerializableScoreProviderReference
    {
        get;
        set;
    }

    /// <summary>
    /// Indicates if the constructible will be hidden in Ui.
    /// </summary>
    [XmlAttribute("Hidden")]
    [DefaultValue(false)]
    public virtual bool Hidden
    {
        get;
        set;
    }

    /// <summary>
    /// Defines the list of <see cref="PopulationEventDefinition" /> references of this element.
    /// </summary>
    [XmlElement("PopulationEvent")]
    public XmlNamedReference[] XmlSerializablePopulationEventDefinitions { get; set; }

    /// <summary>
    /// Gets the <see cref="PopulationEventDefinition" />s from the <see cref="XmlSerializablePopulationEventDefinitions" />.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            return XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializablePopulationEventDefinitions, ref this.populationEventDefinitions);
        }
    }

    /// <summary>
    /// Defines if a constructible will consume the resource surplus that the construction will generate when it's completed.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool ConsumeResourceSurplus
    {
        get;
        set;
    }

    /// <summary>
    /// Supports descriptors call during a ongoing game.
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // This is equivalent to Descriptors. The cached field is returned directly once it has
        // been resolved.
        return descriptors ?? Descriptors;
    }

    /// <summary>
    /// The queue interface is given the in-progress descriptor set.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
    {
        return inProgressDescriptors ?? InProgressDescriptors;
    }

    /// <summary>
    /// Supports availabilty call during a ongoing game.
    /// </summary>
    /// <param name="empire"></param>
    public virtual bool IsAvailableOnContext(Empire empire, IGameEntity context)
    {
        // By default the element is available on every context. Subclasses override this to
        // restrict it.
        return true;
    }

    /// <summary>
    /// Notifies the construction usage state.
    /// </summary>
    /// <param name="construction">The construction notifying its <see cref="IConstructible"/> that it uses it.</param>
    /// <param name="usage">A flag to indicate that the construction is using this element (<code>true</code>), or not.</param>
    public void NotifyConstructionUsage(Construction construction, bool usage)
    {
    }

    /// <summary>
    /// Gets and localizes the name of this <see cref="IConstructible"/>.
    /// </summary>
    /// <returns>The localized name.</returns>
    public string GetLocalizeName()
    {
        // The GUI entry is found by this element's Name. The result is an empty string when there
        // is no entry.
        var guiElementDatabase = Databases.GetDatabase<GuiElement>(false);
        GuiElement guiElement;
        if (guiElementDatabase.TryGetValue(this.Name, out guiElement))
        {
            return Gui.Localize(guiElement.Title);
        }

        return string.Empty;
    }

    /// <inheritdoc />
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Null arrays are normalized to empty here. After loading, Costs, Prerequisites and
        // MetaPrerequisites can be iterated without null checks.
        if (this.XmlSerializableCosts == null)
        {
            this.XmlSerializableCosts = new ICost[0];
        }

        // The element registers itself under its Name. If the name is already present, it calls
        // Touch instead of adding a duplicate entry.
        IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(true);
        if (database == null)
        {
            Data.LogWarning("No ConstructibleElement database");
        }
        else if (!database.ContainsKey(this.Name))
        {
            database.Add(this);
        }
        else
        {
            database.Touch(this);
        }

        if (this.XmlSerializablePrerequisites == null)
        {
            this.XmlSerializablePrerequisites = new Prerequisite[0];
        }

        if (this.MetaPrerequisites == null)
        {
            this.MetaPrerequisites = new MetaPrerequisite[0];
        }
    }

    /// <summary>
    /// This collects the technology names behind each TechnologyPrerequisite's descriptor. Order is
    /// kept and repeats are dropped, and other prerequisite types are ignored.
    /// </summary>
    List<string> GetNeededTechnologies()
    {
        List<string> needNames = new List<string>();

        if (this.Prerequisites != null)
        {
            for (int i = 0; i < Prerequisites.Length; i++)
            {
                TechnologyPrerequisite techPrerequisite = this.Prerequisites[i] as TechnologyPrerequisite;
                if (techPrerequisite != null)
                {
                    var listTech = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(techPrerequisite.SimulationDescriptorReference);
                    if (listTech != null)
                    {
                        for (int j = 0; j < listTech.Count; j++)
                        {
                            if (!needNames.Contains(listTech[j]))
                            {
                                needNames.Add(listTech[j]);
                            }
                        }
                    }
                }
            }
        }

        return needNames;
    }

    /// <summary>
    /// This collects distinct resource names in cost order. Costs on A, A and B give [A, B].
    /// </summary>
    List<string> GetNeededStrategicResource()
    {
        List<string> needNames = new List<string>();

        if (this.Costs != null)
        {
            for (int i = 0; i < this.Costs.Length; i++)
            {
                string name = this.Costs[i].ResourceName;
                if (!needNames.Contains(name))
                {
                    needNames.Add(name);
                }
            }
        }

        return needNames;
    }
}
