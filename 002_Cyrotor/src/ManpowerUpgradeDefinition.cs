/*
 * Defines a manpower upgrade as a data table entry with prerequisites, costs and simulation
 * descriptors loaded from XML. An empire owns the upgrade when its simulation object carries every
 * descriptor's name as a tag. ComputeState adds prerequisite checks on top of that to pick a
 * State. CanBeAffordedBy and BuildResourceStocks turn the XML costs into empire-specific amounts
 * through the treasury. The prerequisite and interpreter contexts are per-instance fields reused
 * on every call, so calls on one definition must not overlap.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

#endregion

public class ManpowerUpgradeDefinition : DatatableElement, ICostProvider, IPrerequisiteProvider, IDescriptorEffectProvider
{
    #region Types
    public enum State // From lower to greater
    {
        Locked, Available, AutoUnlocked, Unlocked
    }
    #endregion
    #region Statics

    /// <summary>
    /// Prerequisite flag: when such a prerequisite fails, the failure does not lock the upgrade.
    /// </summary>
    public static readonly StaticString NotNecessary  = "NotNecessary";
    /// <summary>
    /// Prerequisite flag: when such a prerequisite passes, the upgrade is AutoUnlocked at once and
    /// evaluation stops.
    /// </summary>
    public static readonly StaticString Sufficient = "Sufficient";
    #endregion

    #region Properties

    [XmlElement(Type = typeof(Cyrotor.Unity.Framework.PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(Cyrotor.Unity.Framework.InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(ManpowerUpgradePrerequisite), ElementName = "ManpowerUpgradePrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The field is passed by ref to receive the resolved array; once it is non-null it is
            // returned directly.
            return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref descriptors);
        }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    [XmlIgnore]
    public ICost[] Costs
    {
        get
        {
            // Falls back from the XML costs to an empty array and caches whichever it picked, so
            // the result is never null.
            if (this.costs == null)
                this.costs = this.XmlSerializableCosts;
            if (this.costs == null)
                this.costs = new ICost[0];
            return this.costs;
        }
    }

    [XmlIgnore]
    public ICost[] XmlSerializableCosts { get; set; }

    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    /// <summary>
    /// These ICostProvider members supply no stocks, no reductions and a zero buyout modifier.
    /// </summary>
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
            return null;
        }
    }

    [XmlIgnore]
    public float BuyoutCostModifier
    {
        get
        {
            return 0f;
        }
    }

    #endregion

    #region Methods

    #region Public methods

    /// <summary>
    /// Tells the unlock state of the manpower upgrade for an empire. Upgrade can be unlocked
    /// because user is allowed to use it now, or because an often more powerful 
    /// alternative has been bought before.
    /// </summary>
    /// <param name="empire">Empire game entity</param>
    /// <param name="ignoredUpgradeDesc">Set of manpower upgrade names that are ignored (considered as potential unlocks)</param>
    /// <returns>Unlock state</returns>
    public State ComputeState(Cyrotor.Unity.Game.Empire empire, HashSet<StaticString> ignoredUpgradeDesc = null)
    {
        // Trivial: already unlocked
        if (IsUnlocked(empire))
        {
            return State.Unlocked;
        }

        // Trivial: no availability prerequisites
        if (Prerequisites == null || Prerequisites.Length == 0)
        {
            // With no prerequisites, a free upgrade is AutoUnlocked and any upgrade with a cost is
            // Available.
            return (Costs.Length == 0 ? State.AutoUnlocked : State.Available);
        }

        // Evaluate availability depending on conjunctive prerequisites
        State worst = State.Available;
        // An empty set is treated the same as null.
        bool ignoredDefined = ignoredUpgradeDesc != null && ignoredUpgradeDesc.Count > 0;

        // The shared context points at this empire only for the loop; every break exits the loop,
        // so the reset below still runs.
        prereqContext.SimulationObject = empire.SimulationObject;
        for (int index = 0; index < Prerequisites.Length; ++index)
        {
            var prereq = Prerequisites[index];
            bool issuficient = prereq.HasFlag(Sufficient);
            bool necessary = !prereq.HasFlag(NotNecessary);

            // Optionally ignore other manpower upgrades prerequisites 
            // Useful for computing state with hypothesis on current operations
            bool ignoreCurrentPrereq = false;
            if (ignoredDefined)
            {
                var manpowerPrereq = prereq as ManpowerUpgradePrerequisite;
                // An ignored upgrade is assumed acquired: if it is sufficient, the state is
                // AutoUnlocked at once; otherwise it is not checked, so it can neither lock nor
                // unlock.
                if (manpowerPrereq != null && ignoredUpgradeDesc.Contains(manpowerPrereq.PrerequisiteContent))
                {
                    ignoreCurrentPrereq = true;
                    if (issuficient)
                    {
                        worst = State.AutoUnlocked;
                        break;
                    }
                }
            }

            // Example with [A necessary, B sufficient]: if A fails, the result is Locked before B
            // is checked. If A passes and B passes, the result is AutoUnlocked. If B fails, it is
            // also necessary, so the result is Locked.
            if (!ignoreCurrentPrereq)
            {
                bool check = prereq.Check(prereqContext);
                if (check)
                {
                    if (issuficient)
                    {
                        worst = State.AutoUnlocked;
                        break;
                    }
                }
                else if (necessary)
                {
                    worst = State.Locked;
                    break;
                }
            }
        }
        prereqContext.SimulationObject = null;
        return worst;
    }

    /// <summary>
    /// Tells if manpower upgrade is unlocked. Upgrade can be unlocked
    /// because user is allowed to use it now, or because an often more powerful 
    /// alternative has been bought before.
    /// </summary>
    /// <param name="empire">Empire game entity</param>
    /// <returns>true if the upgrade is unlocked or not</returns>
    public bool IsUnlocked(Cyrotor.Unity.Game.Empire empire)
    {
        // A null empire counts as not unlocked.
        if (empire == null)
            return false;


        // Trivial: trivial upgrade
        if (Descriptors != null)
        {
            for (int i = 0; i < Descriptors.Length; ++i)
            {
                SimulationDescriptor unlockedDescriptor = Descriptors[i];
                if (!empire.SimulationObject.Tags.Contains(unlockedDescriptor.Name))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Tells if manpower upgrade can be unlocked by current user based on its ressources.
    /// </summary>
    /// <param name="empire">Empire</param>
    /// <returns>True if affordable</returns>
    public bool CanBeAffordedBy(Empire empire)
    {
        DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(treasury);

        // The context is reset and given the empire under the context name and as StockLocation
        // before each bonus-adjusted cost is computed.
        interpreterContext.Clear();
        interpreterContext.Register(InterpreterContext.ContextName, empire);
        interpreterContext.Register("StockLocation", empire);
        for (int i = 0; i < Costs.Length; i++)
        {
            ICost cost = Costs[i];
            float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, this, cost, interpreterContext);
            // The cost is tested as a negative transfer, and the first resource that cannot cover
            // it returns false.
            float reducedCost = -productionCostWithBonus;

            if (!treasury.IsTransferOfResourcePossible(empire.SimulationObject, Costs[i].ResourceName, ref reducedCost))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Build the empire related stock properties for the upgrade costs.
    /// </summary>
    /// <param name="empire">Empire on which stock bonuses are listed</param>
    /// <returns>Empire stock properties</returns>
    public ConstructionResourceStock[] BuildResourceStocks(Empire empire)
    {
        DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
        // Returns null with a logged error when the empire has no treasury.
        if (treasury == null)
        {
            Gui.LogError("Invalid Treasury");
            return null;
        }
        var stocks = new ConstructionResourceStock[Costs.Length];
        interpreterContext.Clear();
        interpreterContext.Register(InterpreterContext.ContextName, empire);
        // StockLocation here is the empire's simulation object, whereas CanBeAffordedBy registers
        // the empire itself.
        interpreterContext.Register("StockLocation", empire.SimulationObject);
        for (int i = 0; i < Costs.Length; i++)
        {
            ICost cost = Costs[i];
            stocks[i] = new ConstructionResourceStock(cost.ResourceName, empire.SimulationObject);
            stocks[i].Stock = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, this, cost, this.interpreterContext);
        }
        // Cleared afterwards, so the context keeps no reference to the empire between calls.
        interpreterContext.Clear();
        return stocks;
    }

    IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
        // Goes through the Descriptors property, so the references are resolved on first
        // enumeration.
        for (int index = 0; index < Descriptors.Length; ++index)
        {
            yield return Descriptors[index];
        }
    }
    #endregion

    StaticString IDescriptorEffectProvider.DefaultClass
    {
        // Descriptors apply to the empire simulation object class unless stated otherwise.
        get { return Empire.SimulationObjectClass; }
    }

    #endregion

    #region Variables
    ICost[] costs;

    /// <summary>
    /// Reused by every ComputeState call on this instance.
    /// </summary>
    PrerequisiteContext prereqContext = new PrerequisiteContext();

    InterpreterContext interpreterContext = new InterpreterContext();

    private Cyrotor.Unity.Simulation.SimulationDescriptor[] descriptors;
    #endregion
}

/// <summary>
/// Prerequisite on another manpower upgrade; ComputeState matches its PrerequisiteContent against
/// the names in the ignored set.
/// </summary>
public class ManpowerUpgradePrerequisite : PathValidityPrerequisite
{
    /// <summary>
    /// Fixed path that DescriptorPath returns for every instance.
    /// </summary>
    public static readonly string UpgradePath = ".../EmpireTypeMajor";

    #region Properties
    [XmlIgnore]
    protected override string DescriptorPath
    {
        get
        {
            return UpgradePath;
        }
    }
    #endregion
}
