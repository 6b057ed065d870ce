/*
 * Holds the XML-loaded definition of a hull: costs, cost reductions, prerequisites, simulation
 * descriptors, battle actions and ship design layouts. Several properties turn the raw XML arrays
 * into resolved objects on first read and cache them in private fields, so later edits to the
 * XML-backed properties may not show through. PostDeserialization must run after loading: it
 * replaces missing costs with an empty array and lets each layout finish its own setup. Hull size
 * and allowed weapons are read from the descriptors, and ship roles are looked up through the
 * layouts in the ship role database.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// Definition of a <see cref="Hull"/>.
/// </summary>
public class HullDefinition : UnlockDatatableElement, ICostProvider, IPrerequisiteProvider, IDescriptorEffectProvider, IBattleActionProvider, IScoreProviderProvider
{ 
    public static readonly StaticString WeaponAvailabilityType = "WeaponAvailability";
    public static readonly StaticString CategoryHull = "CategoryHull";

    /// <summary>
    /// Static, so every instance returns this same value through DefaultClass.
    /// </summary>
    private static StaticString defaultClass = "ClassShip";

    private ICost[] costs;
    private CostReduction[] costReductions;

    /// <summary>
    /// Initializes a new instance of the <see cref="HullDefinition" /> class.
    /// </summary>
    public HullDefinition()
    {
        // XmlSerializer does not apply DefaultValue when reading, so a hull whose XML lacks this
        // element keeps 1 here, not the attribute's 0.
        BuyoutCostModifier = 1f;
        // Matches DefaultValue(1), so the attribute is left out when serializing a hull whose
        // multiplier is 1.
        ModuleCostMultiplier = 1;
    }

    #region Properties

    public StaticString DefaultClass
    {
        get
        {
            return defaultClass;
        }
    }

    [XmlIgnore]
    public StaticString Category { get; protected set; }

    [XmlIgnore]
    public StaticString SubCategory { get; protected set; }

    [XmlIgnore]
    public virtual ICost[] Costs
    {
        get
        {
            // Only a non-null array is cached; once cached, assigning XmlSerializableCosts again
            // does not change what Costs returns.
            if (this.costs == null)
            {
                this.costs = this.XmlSerializableCosts;
            }

            return this.costs;
        }
    }

    [XmlIgnore]
    public IStock[] CurrentStocks 
    { 
        get 
        {
            return null; 
        } 
    }

    [XmlIgnore]
    public CostReduction[] CostReductions
    {
        get
        {
            // Built once and cached, even when empty, so later database changes are not picked up.
            if (this.costReductions == null)
            {
                IDatabase<CostReduction> costReductionDatabase = Databases.GetDatabase<CostReduction>(false);
                CostReductionReference[] costReductionReferences = CostReductionReferences;
                CostReduction costReduction;
                List<CostReduction> matchingCostReductions = new List<CostReduction>();

                // The category's reduction comes first in the result, followed by the referenced
                // ones in XML order.
                if (!Cyrotor.StaticString.IsNullOrEmpty(CostReductionCategory))
                {
                    if (costReductionDatabase.TryGetValue(CostReductionCategory, out costReduction))
                    {
                        matchingCostReductions.Add(costReduction);
                    }
                }

                if (costReductionReferences != null &&
                    costReductionReferences.Length > 0)
                {
                    for (int i = 0; i < costReductionReferences.Length; i++)
                    {
                        // Names not found in the database are skipped without error; nothing
                        // removes duplicates, so a reference naming the category's reduction adds
                        // it a second time.
                        if (costReductionDatabase.TryGetValue(costReductionReferences[i].CostReductionName, out costReduction))
                        {
                            matchingCostReductions.Add(costReduction);
                        }
                    }
                }
                this.costReductions = matchingCostReductions.ToArray();
            }

            return this.costReductions;
        }
    }

    [XmlIgnore]
    public virtual StaticString CostReductionCategory
    {
        get
        {
            // Virtual, so a subclass can key its category reduction on something other than
            // Category.
            return this.Category;
        }
    }

    [XmlIgnore]
    public virtual CostReductionReference[] CostReductionReferences
    {
        get
        {
            return XmlSerializableCostReductionReferences;
        }
    }
    
    [XmlElement(Type = typeof(CostReductionReference), ElementName = "CostReductionReference")]
    public CostReductionReference[] XmlSerializableCostReductionReferences { get; set; }

    [XmlIgnore]
    public ICost[] XmlSerializableCosts
    {
        get;
        set;
    }

    /// <summary>
    /// Each element name maps to one concrete cost type, and XmlSerializer needs these mappings to
    /// read the polymorphic array; the setter casts every element to ICost, and null stays null.
    /// </summary>
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    [XmlElement(Type = typeof(InfiniteCost), ElementName = "InfiniteCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    [XmlAttribute("Category")]
    public virtual string XmlSerializableCategory
    {
        get
        {
            // Category is a StaticString but is written to XML as a plain string attribute,
            // converting in both directions.
            return this.Category;
        }

        set
        {
            this.Category = value;
        }
    }

    [XmlAttribute("SubCategory")]
    public virtual string XmlSerializableSubCategory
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

    [XmlElement]
    [DefaultValue(0.0f)]
    public virtual float BuyoutCostModifier { get; set; }

    [XmlAttribute]
    [DefaultValue(1)]
    public int ModuleCostMultiplier { get; set; }

    [XmlIgnore]
    public string RepresentativeMapping
    {
        get
        {
            // With no override, the hull's Name is used, e.g. Name "HullA" and an empty override
            // give "HullA".
            if (string.IsNullOrEmpty(this.RepresentativeMappingOverride))
            {
                return Name.ToString();
            }

            return this.RepresentativeMappingOverride;
        }
    }

    [XmlAttribute]
    public string RepresentativeMappingOverride { get; set; }

    private Tags tags;
    /// <summary>
    /// Gets or sets the string version of the <see cref="Tags"/> (used for serialization).
    /// </summary>
    [XmlElement]
    public Tags Tags
    {
        get
        {
            // Created on demand so callers never see null, even when the XML has no Tags element
            // or null was assigned.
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

    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return XmlSerializablePrerequisites;
        }
    }

    /// <summary>
    /// Each element name selects which Prerequisite subclass XmlSerializer creates for that entry.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites
    {
        get;
        set;
    }

    private SimulationDescriptor[] descriptors;
    /// <summary>
    /// Gets the <see cref="SimulationDescriptor"/> of this <see cref="HullDefinition"/>.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The field is passed by reference to the helper; once it holds an array the helper is
            // no longer called.
            return (this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref this.descriptors));
        }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the <see cref="ScoreDefinition"/> of this <see cref="HullDefinition"/>.
    /// </summary>
    [XmlIgnore]
    public StaticString ScoreProviderReference
    {
        get
        {
            // The underlying string is converted to a StaticString on every read.
            return (StaticString)this.XmlSerializableScoreProviderReference;
        }
        set
        {
            this.XmlSerializableScoreProviderReference = value;
        }
    }

    [XmlAttribute("ScoreProvider")]
    public string XmlSerializableScoreProviderReference { get; set; }

    [XmlAttribute("IsMothership")]
    [DefaultValue(false)]
    public bool IsMothershipHull { get; set; }

    [XmlElement(Type = typeof(ShipDesignLayoutDefinition), ElementName = "ShipDesignLayout")]
    public ShipDesignLayoutDefinition[] ShipDesignLayoutDefinitions
    {
        get;
        set;
    }
    private BattleActionDefinition[] battleActions;
    /// <summary>
    /// Gets the battle actions.
    /// </summary>
    [XmlIgnore]
    public BattleActionDefinition[] BattleActions
    {
        get
        {
            // The helper is called on every read, with the cache field passed by reference.
            XmlNamedReference.GetInstancesFromXmlReferences<BattleActionDefinition>(this.XmlSerializableBattleActionReferences, ref this.battleActions);
            return battleActions;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
    public XmlNamedReference[] XmlSerializableBattleActionReferences { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "LevelUpRuleReference")]
    public XmlNamedReference LevelUpRuleReference { get; set; }

    [XmlIgnore]
    public StaticString Size
    {
        get
        {
            // Returns the Name of the first descriptor whose Type is the ship size type, or null
            // when no descriptor has that type.
            for (int i = 0; i < Descriptors.Length; i++)
            {
                if (Ship.ShipSizeDescriptorType == Descriptors[i].Type)
                {
                    return Descriptors[i].Name;
                }
            }

            return null;
        }
    }

    [XmlIgnore]
    public IEnumerable<StaticString> AvailableWeapons
    {
        get
        {
            // Runs lazily when enumerated and yields, in order, the Name of every descriptor whose
            // Type is WeaponAvailability.
            for (int i = 0; i < Descriptors.Length; i++)
            {

                SimulationDescriptor weaponDescriptor = Descriptors[i];
                if (WeaponAvailabilityType != weaponDescriptor.Type)
                {
                    continue;
                }

                yield return weaponDescriptor.Name;
            }
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Retrieve the CustomSkin-Prefixed version of the elements, if it exists.
    /// </summary>
    /// <param name="customSkinName">The name.</param>
    public string GetGuiElementName(string customSkinName)
    {
        // The skin name is appended directly, e.g. "HullA" + "Gold" gives "HullAGold".
        string elementName = (string)Name + customSkinName;
        bool hidden;
        string redirect;
        // The name is replaced only when the check succeeds, the element is not hidden and a
        // non-empty redirect comes back; otherwise the joined name is returned.
        if (Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>().TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.HullGuiElement, elementName, out hidden, out redirect) && !hidden && !string.IsNullOrEmpty(redirect))
        {
            elementName = redirect;
        }

        return elementName;
    }

    /// <summary>
    /// Gets the descriptors.
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // IDescriptorEffectProvider::GetDescriptors(...) method.
        if (descriptors != null)
        {
            // Returns the cached array directly and falls back to the Descriptors property, which
            // fills it, when it is still null.
            return descriptors;
        }

        return Descriptors;
    }

    /// <summary>
    /// Gets the battle actions.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        // IBattleActionProvider::GetBattleActions(...) method.
        for (int i = 0; i < this.BattleActions.Length; i++)
        {
            // Each pass reads BattleActions, so the reference helper runs once per item.
            var battleAction = this.BattleActions[i];
            yield return battleAction;
        }
    }

    public ShipDesignLayoutDefinition GetShipDesignLayoutDefinitionByShipRole(StaticString shipRoleName)
    {
        // Returns null when there are no layouts or no layout's role reference matches; layouts
        // with no role reference are skipped.
        if (ShipDesignLayoutDefinitions == null)
        {
            return null;
        }

        for (int i = 0; i < ShipDesignLayoutDefinitions.Length; i++)
        {
            if (ShipDesignLayoutDefinitions[i].ShipRoleReference == null)
            {
                continue;
            }
            // The first matching layout wins when several share a role.
            if (ShipDesignLayoutDefinitions[i].ShipRoleReference.Name == shipRoleName)
            {
                return ShipDesignLayoutDefinitions[i];
            }
        }

        return null;
    }

    public IEnumerable<ShipRoleDefinition> GetAvailableRoles(PrerequisiteContext prerequisiteContext)
    {
        IDatabase<ShipRoleDefinition> shipRoleDefinitionDatabase = Databases.GetDatabase<ShipRoleDefinition>(true);
        // The null check sits in the loop condition because this is a lazy iterator and runs only
        // when enumerated.
        for (int index = 0; this.ShipDesignLayoutDefinitions != null && index < this.ShipDesignLayoutDefinitions.Length; index++)
        {
            ShipRoleDefinition shipRoleDefinition;
            // The conditions short-circuit in order, so a layout without a role reference is never
            // checked, and prerequisites are tested before the database lookup; two layouts naming
            // the same role yield it twice.
            if (ShipDesignLayoutDefinitions[index].ShipRoleReference != null &&
                Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, ShipDesignLayoutDefinitions[index]) && 
                shipRoleDefinitionDatabase.TryGetValue(ShipDesignLayoutDefinitions[index].ShipRoleReference, out shipRoleDefinition))
            {
                yield return shipRoleDefinition;
            }
        }
    }

    public ShipRoleDefinition GetFirstAvailableRole(PrerequisiteContext prerequisiteContext = null)
    {
        if (prerequisiteContext != null)
        {
            // Returns the first role that passes prerequisites, or falls through to null when none
            // does.
            foreach (ShipRoleDefinition shipRoleDefinition in GetAvailableRoles(prerequisiteContext))
            {
                return shipRoleDefinition;
            }
        }
        else if (ShipDesignLayoutDefinitions != null && ShipDesignLayoutDefinitions.Length > 0)
        {
            // Without a context, only the first layout's role is tried and its prerequisites are
            // not checked.
            IDatabase<ShipRoleDefinition> shipRoleDefinitionDatabase = Databases.GetDatabase<ShipRoleDefinition>(true);
            if (shipRoleDefinitionDatabase != null)
            {
                ShipRoleDefinition shipRoleDefinition;
                if (shipRoleDefinitionDatabase.TryGetValue(ShipDesignLayoutDefinitions[0].ShipRoleReference, out shipRoleDefinition))
                {
                    return shipRoleDefinition;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Validates this instance.
    /// </summary>
    public override void PostDeserialization()
    {
        // Base setup runs first, before the hull's own fields are filled in.
        base.PostDeserialization();

        if (this.XmlSerializableCosts == null)
        {
            // After this, Costs and GetNeededStrategicResource see an empty array instead of null.
            this.XmlSerializableCosts = new ICost[] { };
        }

        if (ShipDesignLayoutDefinitions == null)
        {
            // A hull without layouts is only logged and stays loaded; role lookups on it return
            // null or nothing.
            Diagnostics.LogError(Diagnostics.Flags.Xml, "There is no layout for the hull {0}", Name);
        }
        else
        {
            for (int i = 0; i < this.ShipDesignLayoutDefinitions.Length; i++)
            {
                // Each layout completes its own setup after loading.
                this.ShipDesignLayoutDefinitions[i].PostDeserialization();
            }
        }
    }

    private List<string> GetNeededTechnologies()
    {
        List<string> neededTechnologies = new List<string>();

        if (this.Prerequisites != null)
        {
            for (int i = 0; i < this.Prerequisites.Length; i++)
            {
                TechnologyPrerequisite technologyPrerequisite = this.Prerequisites[i] as TechnologyPrerequisite;
                if (technologyPrerequisite != null)
                {
                    // Every technology tied to the prerequisite's descriptor is added once, in
                    // order of first appearance across all prerequisites.
                    List<StaticString> needTechList = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(technologyPrerequisite.SimulationDescriptorReference);
                    if (needTechList != null)
                    {
                        for (int j = 0; j < needTechList.Count; j++)
                        {
                            if (!neededTechnologies.Contains(needTechList[j]))
                            {
                                neededTechnologies.Add(needTechList[j]);
                            }
                        }
                    }
                }
            }
        }

        return neededTechnologies;
    }

    private List<string> GetNeededStrategicResource()
    {
        List<string> neededStrategicResources = new List<string>();

        if (this.Costs != null)
        {
            for (int i = 0; i < this.Costs.Length; i++)
            {
                // Collects each cost's resource name once, keeping the order of first appearance.
                string strategicResource = Costs[i].ResourceName;
                if (!neededStrategicResources.Contains(strategicResource))
                {
                    neededStrategicResources.Add(strategicResource);
                }
            }
        }

        return neededStrategicResources;
    }
    #endregion
}
