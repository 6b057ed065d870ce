/*
 * Describes a ship role loaded from XML: construction costs, cost reductions, prerequisites,
 * simulation descriptors, population events, a tradable definition, and per-criterion weapon
 * targeting multipliers. The reference-based properties resolve their named references on read,
 * passing a private field by ref to hold the result. PostDeserialization must run after loading.
 * It builds the score tables of each targeting multiplier and replaces a missing cost reduction
 * list with an empty one. GetTargetSortingCriterionModifierValue then scales targeting criteria
 * per role, giving a neutral factor of 1 when nothing matches.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class ShipRoleDefinition : DatatableElement, IDescriptorEffectProvider, IPopulationEventDefinitionProvider, IPrerequisiteProvider, IWeaponTargetSortingCriterionHolder
{
    private static Cyrotor.StaticString defaultClass = "ClassShip";

    /// <summary>
    /// Copied from XmlSerializableCosts on the first read of Costs that finds a non-null array.
    /// </summary>
    private ICost[] costs;

    private CostReduction[] costReductions;

    private SimulationDescriptor[] descriptors;

    private PopulationEventDefinition[] populationEventDefinitions;

    private TradableDefinition tradableDefinition;

    public ShipRoleDefinition()
    {
    }

    #region Properties.

    [XmlIgnore]
    public ICost[] XmlSerializableCosts { get; set; }

    /// <summary>
    /// Typed as object[] so XmlSerializer can map Cost and CustomCost elements to their two
    /// concrete types. The setter casts each item to ICost, so an item not implementing it throws
    /// InvalidCastException. A null value stays null.
    /// </summary>
    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost"), XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    [XmlIgnore]
    public virtual ICost[] Costs
    {
        get
        {
            // Once a non-null array has been copied, later assignments to XmlSerializableCosts are
            // not seen here. While the XML array is null, every read retries the copy.
            if (this.costs == null)
            {
                this.costs = this.XmlSerializableCosts;
            }
            return this.costs;
        } // get
    } // Costs

    [XmlElement("CostReductionReference")]
    public XmlNamedReference[] XmlSerializableCostReductionReferences { get; set; }

    [XmlIgnore]
    public CostReduction[] CostReductions
    {
        get
        {
            // The stored array is returned directly once set. Otherwise the references are
            // resolved, with the field passed by ref to receive the result.
            return costReductions ?? XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializableCostReductionReferences, ref this.costReductions);
        } // get
    } // CostReductions

    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return defaultClass;
        } // get
    } // DefaultClass

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        } // get
    } // Descriptors

    [XmlIgnore]
    public TradableDefinition TradableDefinition
    {
        get
        {
            // Resolved from the single TradableDefinition reference, with the field passed by ref
            // as the cache slot.
            return XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableTradableDefinitionName, ref this.tradableDefinition);
        } // get
    } // TradableDefinition

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.XmlSerializablePrerequisites;
        } // get
    } // Prerequisites

    [XmlElement("PopulationEvent")]
    public XmlNamedReference[] XmlSerializablePopulationEventDefinitions { get; set; }

    [XmlIgnore]
    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            return XmlNamedReference.GetInstancesFromXmlReferences<PopulationEventDefinition>(XmlSerializablePopulationEventDefinitions, ref this.populationEventDefinitions);
        } // get
    } // PopulationEventDefinitions

    [XmlElement(Type = typeof(WeaponTargetSortingCriterionDefinition), ElementName = "TargetSortingCriterionMultiplier")]
    [XmlElement(Type = typeof(WeaponTargetSortingCriterionDefinition_PropertyMultiplier), ElementName = "TargetSortingCriterionMultiplier_PropertyMultiplier")]
    public WeaponTargetSortingCriterionDefinition[] TargetSortingCriterionMultipliers { get; set; }

    [XmlElement("TradableDefinition")]
    public XmlNamedReference XmlSerializableTradableDefinitionName { get; set; }

    #endregion

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Descriptors is read on each step once enumeration starts, so a null result throws at the
        // first MoveNext.
        for (int index = 0; index < this.Descriptors.Length; index++)
        {
            yield return this.Descriptors[index];
        } // for
    } // GetDescriptors

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // Score tables are built after base deserialization and before any targeting lookup can
        // use them.
        this.InitTargetSortingCriteria();

        // After this, CostReductions always has a reference array to resolve, even when the XML
        // lists none.
        if (this.XmlSerializableCostReductionReferences == null)
        {
            this.XmlSerializableCostReductionReferences = new XmlNamedReference[0];
        }
    }

    public float GetTargetSortingCriterionModifierValue(Cyrotor.StaticString criterionName, Cyrotor.StaticString scoreModifierName)
    {
        // A role without multipliers scales every criterion by the neutral factor 1.
        if (this.TargetSortingCriterionMultipliers == null)
        {
            return 1f;
        }

        float value = 1f;

        // The first multiplier whose Name matches decides the result, with null passed as the
        // second argument. For example, with multipliers named Distance and Health, asking for
        // Health returns that entry's value for scoreModifierName, while asking for Speed falls
        // through to 1.
        for (int k = 0; k < this.TargetSortingCriterionMultipliers.Length; k++)
        {
            if (this.TargetSortingCriterionMultipliers[k].Name == criterionName)
            {
                return this.TargetSortingCriterionMultipliers[k].GetModifierValue(scoreModifierName, null);
            }
        }

        return value;
    }

    #region Protected and private stuff.
    private void InitTargetSortingCriteria()
    {
        if (this.TargetSortingCriterionMultipliers == null)
        {
            return;
        }

        // Builds the value scores on every multiplier that GetTargetSortingCriterionModifierValue
        // later reads.
        for (int k = 0; k < this.TargetSortingCriterionMultipliers.Length; k++)
        {
            this.TargetSortingCriterionMultipliers[k].BuildValueScores();
        }
    }
    #endregion
}
