using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// One election action from the data tables: its costs, prerequisites, descriptors and chance-based
/// outcomes applied to a senate.
/// </summary>
public class ElectionActionDefinition : DatatableElement, ICategoryProvider, IDescriptorEffectProvider, ICostProvider, IPrerequisiteProvider
{
    #region Xml Serialization Tags

    public static class Tags
    {
        public static readonly StaticString Prerequisite = "Prerequisite";

        public static readonly StaticString FailureCost = "Cost";
    }

    #endregion
    #region Public Enums

    /// <summary>
    /// Defines the target of the election action
    /// </summary>
    public enum TargetType
    {
        Self,
        Others,
        None
    }
    #endregion

    #region Public Categories
    
    public static readonly StaticString ReadOnlyNoActionCategory = "NoAction";

    public static readonly StaticString ReadOnlyCommonCategory = "Common";

    public static readonly StaticString ReadOnlyDefaultCategory = "Default";
    
    public static readonly StaticString ReadOnlyDefaultAction = "ElectionActionDefault";

    static readonly StaticString ReadOnlyDefaultClass = "ClassSenate";

    static readonly StaticString ReadOnlyDescriptorCategory = "ElectionAction";
    #endregion
    #region Public Properties
    
    /// <summary>
    /// Spreadsheet documentation: Election Action's category.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString Category
    {
        get;
        protected set;
    }

    /// <summary>
    /// Used for save game serialization.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        // Category goes through a string for XML; code reads the StaticString property.
        get { return this.Category; }
        set { this.Category = value; }
    }

    /// <summary>
    /// Spreadsheet documentation: Election Action's sub category, used by GUI and AI.
    /// </summary>
    [XmlIgnore]
    public virtual StaticString SubCategory { get; protected set; }

    /// <summary>
    /// Get the default class for senate, we don't define the class here it reads the class defined in the game.
    /// </summary>
    [XmlIgnore]
    public StaticString DefaultClass
    {
        get
        {
            // Always the same fixed class name, whatever the data holds.
            return ElectionActionDefinition.ReadOnlyDefaultClass;
        }
    }

    /// <summary>
    /// Used for save game serialization.
    /// </summary>
    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory
    {
        get { return this.SubCategory; }
        set { this.SubCategory = value; }
    }

    /// <summary>
    /// Spreadsheet documentation: Election Action's target.
    /// </summary>
    [XmlAttribute("Target")]
    [DefaultValue(TargetType.Self)]
    public TargetType Target { get; set; }

    /// <summary>
    /// Votes bonus given to the player when the election action is taken.
    /// 1.0 means 100% of his vote value, 0.3 is 30%, etc.
    /// </summary>
    [XmlAttribute("PlayerActionBonus")]
    [DefaultValue(0.0f)]
    public float PlayerActionBonus { get; set; }

    /// <summary>
    /// Weight score for the AI, this reflects the need of AI to being the election action.
    /// </summary>
    [XmlAttribute("PlayerActionBonusWeightModifier")]
    [DefaultValue(0.0f)]
    public float PlayerActionBonusWeightModifier { get; set; }

    /// <summary>
    /// Modify the 'deterministic aura' of a leader for this action.
    /// </summary>
    [XmlAttribute("DeterministicRatioModifier")]
    [DefaultValue(0.0f)]
    public float DeterministicRatioModifier { get; set; }
    
    /// <summary>
    /// Get the descriptors.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        // Built from the XML references on first read and cached in descriptors through the ref
        // argument.
        get { return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors); }
    }

    /// <summary>
    /// Used for save game serialization.
    /// </summary>
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Spreadsheet documentation: Election Action's cost.
    /// </summary>
    [XmlIgnore]
    public virtual ICost[] Costs
    {
        get
        {
            // Cached on first read, so replacing XmlSerializableCosts afterwards has no effect
            // here.
            if (this.costs == null)
            {
                this.costs = this.XmlSerializableCosts;
            }

            return this.costs;
        }
    }

    /// <summary>
    /// Required by <see cref="ICostProvider.CurrentStocks"/>.
    /// </summary>
    [XmlIgnore]
    public IStock[] CurrentStocks
    {
        get
        {
            // No stocks and no cost reductions. The buyout modifier of 1 leaves the cost
            // unchanged.
            return null;
        }
    }

    /// <summary>
    /// Required by <see cref="ICostProvider.CostReductions"/>.
    /// </summary>
    public CostReduction[] CostReductions
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Required by <see cref="ICostProvider.BuyoutCostModifier"/>.
    /// </summary>
    public float BuyoutCostModifier
    {
        get
        {
            return 1.0f;
        }
    }

    /// <summary>
    /// Used for save game serialization.
    /// </summary>
    [XmlIgnore]
    public ICost[] XmlSerializableCosts { get; set; }

    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    /// <summary>
    /// Spreadsheet documentation: Election Action's prerequisite.
    /// </summary>
    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get { return this.XmlSerializablePrerequisites; }
    }
    
    /// <summary>
    /// Used for save game serialization.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    /// <summary>
    /// Defines the outcome of an Election Action which can result in advance simulation effects
    /// and random events.
    /// </summary>
    [XmlElement(Type = typeof(ElectionActionOutcome_Simulation), ElementName = "Outcome_Simulation")]
    [XmlElement(Type = typeof(ElectionActionOutcome_Event), ElementName = "Outcome_Event")]
    public ElectionActionOutcome[] ElectionActionOutcomes { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Enumerates the descriptors effect.
    /// </summary>
    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Returns the same cached descriptors as the Descriptors property.
        return this.descriptors ?? this.Descriptors;
    }

    /// <summary>
    /// The core method, this is where we apply the effects of a policy to the senate.
    /// </summary>
    public ElectionActionOutcome.OutcomeResult ApplyEffects(Senate senate)
    {
        // Remove previous descriptors.
        senate.RemoveDescriptorByType(ElectionActionDefinition.ReadOnlyDescriptorCategory);

        // Earlier election-action descriptors were removed above so effects do not stack. Bit i is
        // set when outcome i applied: outcomes 0 and 2 succeeding give 5 (binary 101). An int
        // holds 32 bits, and C# masks the shift count, so a 33rd outcome would land on bit 0.
        int successBit = 0;
        // Apply the new effects.
        if (this.ElectionActionOutcomes != null)
        {
            // Every outcome is tried; several can succeed, or none.
            for (int i = 0; i < this.ElectionActionOutcomes.Length; i++)
            {
                // Apply each ElectionActionOutcome, if we succeed applying it
                // set success bit.
                if (ElectionActionOutcomes[i].Apply(senate))
                {
                    successBit |= 1 << i;
                }
            }
        }
        // Refresh the empire senate object
        senate.Empire.Refresh(false);
        // Return outcome results
        return new ElectionActionOutcome.OutcomeResult(this, this.ElectionActionOutcomes, successBit);
    }

    /// <summary>
    /// Complete the initialization of this instance after deserialization.
    /// </summary>
    public override void PostDeserialization()
    {
        // Runs base initialization before indexing the outcomes.
        base.PostDeserialization();

        // With no outcomes, no index is set, and ApplyEffects reports a success bit of zero.
        if (this.ElectionActionOutcomes == null)
            return;

        for (int i = 0; i < this.ElectionActionOutcomes.Length; i++)
        {
            // Index equals the array position, which is also the outcome's bit in the success
            // mask.
            this.ElectionActionOutcomes[i].Index = i;
        }
    }

    /// <summary>
    /// Convert this <see cref="ElectionActionDefinition"/> to a string.
    /// </summary>
    public override string ToString()
    {
        return this.Name;
    }
    #endregion
    
    #region Fields
    private ICost[] costs;
    private SimulationDescriptor[] descriptors;
    #endregion
}
