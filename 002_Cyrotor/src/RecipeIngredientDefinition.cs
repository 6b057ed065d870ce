/*
 * Describes one recipe ingredient loaded from XML: its costs, which may be plain or
 * slot-dependent, its effect descriptors, its resource, its category, and its AI and supervisor
 * gains. Descriptor and resource references are resolved on first access and cached. Recipe sums
 * these costs and gains over its ingredients and adds these descriptors to its own.
 * PostDeserialization replaces missing cost and descriptor lists with empty arrays, so those
 * consumers can iterate without null checks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class RecipeIngredientDefinition : DatatableElement, IDescriptorEffectProvider, ICostProvider, ICategoryProvider, IAIGainProvider
{
    public static readonly StaticString DefaultClassReadOnly = new StaticString("ClassColonizedStarSystem");

    private SimulationDescriptor[] effectDescriptors;

    private ResourceDefinition resource;

    private ICost[] costs;

    public RecipeIngredientDefinition()
    { 
    }

    [XmlElement("AIGain")]
    public AIGain[] AIGains { get; set; }

    [XmlElement("SupervisorGain")]
    public SupervisorGain[] SupervisorGains { get; set; }

    /// <summary>
    /// Cached from XmlSerializableCosts on first read; after PostDeserialization this is an empty
    /// array rather than null when the XML lists no costs.
    /// </summary>
    [XmlIgnore]
    public ICost[] Costs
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

    [XmlIgnore]
    public IStock[] CurrentStocks { get { return null; } }
    public CostReduction[] CostReductions { get { return null; } }
    public float BuyoutCostModifier { get { return 0f; } }

    
    public StaticString DefaultClass { get { return DefaultClassReadOnly; } }

    /// <summary>
    /// The resolver fills the backing field through ref, so later reads return the cached array.
    /// </summary>
    [XmlIgnore()]
    public SimulationDescriptor[] EffectDescriptors { get { return this.effectDescriptors ?? Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEffectDescriptorReferences, ref this.effectDescriptors); } }

    /// <summary>
    /// Looks up the referenced resource once and keeps it in the backing field.
    /// </summary>
    [XmlIgnore()]
    public ResourceDefinition Resource { get { return this.resource ?? XmlNamedReference.GetInstanceFromXmlReference<ResourceDefinition>(this.XmlSerializableResourceReference, ref this.resource); } }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ResourceReference")]
    public XmlNamedReference XmlSerializableResourceReference { get; set; }

    [XmlIgnore]
    public ICost[] XmlSerializableCosts { get; set; }

    /// <summary>
    /// Both element names read into one array in document order: "Cost" gives a plain construction
    /// cost and "RecipeCustomCost" a slot-dependent one. The setter casts every element to ICost
    /// and keeps null as null.
    /// </summary>
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(RecipeIngredientCost), ElementName = "RecipeCustomCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableEffectDescriptorReferences { get; set; }

    [XmlIgnore()]
    public StaticString Category { get; private set; }

    [XmlIgnore()]
    public StaticString SubCategory { get { return StaticString.Empty; } }

    [XmlAttribute("Category")]
    public string XmlSerializableCategory { get { return (string)Category; } set { Category = (StaticString)value; } }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.EffectDescriptors;
    }

    /// <summary>
    /// Uses the first cost whose resource matches this ingredient's own Resource, priced with
    /// bonuses by the treasury. If no cost uses that resource, the result is 0.
    /// </summary>
    public float GetCostInMainResource(ICostResolutionContext context, params KeyValuePair<StaticString, object>[] interpreterVariables)
    {
        for (int costIndex = 0; costIndex < this.Costs.Length; costIndex++)
        {
            if (this.Costs[costIndex].ResourceName == this.Resource.Name)
                return DepartmentOfTheTreasury.GetProductionCostWithBonus(context, this, this.Costs[costIndex], interpreterVariables);
        }
        return 0f;
    }

    /// <summary>
    /// Looks up the GUI element with this ingredient's Name and localizes its title. If there is
    /// none, the result is an empty string.
    /// </summary>
    public string GetLocalizeName()
    {
        IDatabase<GuiElement> guiElementDatabase = Databases.GetDatabase<GuiElement>(false);
        GuiElement element;
        if (guiElementDatabase.TryGetValue(this.Name, out element))
        {
            return Gui.Localize(element.Title);
        }

        return string.Empty;
    }

    /// <summary>
    /// Runs after XML loading so that Costs and EffectDescriptors never start from null arrays.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (this.XmlSerializableCosts == null)
        {
            this.XmlSerializableCosts = new ICost[0];
        }
        if ((this.XmlSerializableEffectDescriptorReferences == null))
        {
            this.XmlSerializableEffectDescriptorReferences = new SimulationDescriptorReference[0];
        }
    }
}
