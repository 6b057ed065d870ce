/*
 * Serves as the data-driven base for actions taken against a senator. Prerequisites and costs are
 * read from XML. Each subclass builds its own order type in CreateOrder. In the shown subclasses,
 * PreProcess writes random outcomes into that order and Process applies them. Process calls
 * TryTransferResources, which works out support shares of the target and the prime senator. It
 * exposes those shares to the cost formulas and charges each cost to the empire.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public abstract class SenatorInteractionDefinition : DatatableElement, IPrerequisiteProvider, ICostProvider
{
    public static class Tags
    {
        public static readonly StaticString FailureCost = new StaticString("Cost");
    }

    /// <summary>
    /// One context is shared by every interaction instance, so TryTransferResources locks it and
    /// clears it before each use.
    /// </summary>
    private static readonly InterpreterContext InteractionCostInterpretercontext = new InterpreterContext();

    private ICost[] costs;

    public abstract Order CreateOrder(Empire empire, Senator targetedSenator);

    public abstract bool PreProcess(Empire empire, Senator targetedSenator, ref Order order);

    public abstract bool Process(Empire empire, Senator targetedSenator, Order order);

    protected SenatorInteractionDefinition()
    {
    }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; set; }

    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites { get { return this.XmlSerializablePrerequisites; } }

    [XmlIgnore]
    public ICost[] XmlSerializableCosts { get; set; }

    [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
    [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
    public object[] XmlSerializableCostElements { get { return this.XmlSerializableCosts; } set { this.XmlSerializableCosts = value?.Cast<ICost>().ToArray(); } }

    [XmlIgnore]
    public virtual ICost[] Costs { get { return this.costs ?? (this.costs = this.XmlSerializableCosts); } }

    [XmlIgnore]
    public IStock[] CurrentStocks { get { return null; } }

    public CostReduction[] CostReductions { get { throw new NotImplementedException(); } }

    [XmlIgnore]
    public virtual float BuyoutCostModifier { get; set; }


    /// <summary>
    /// Supporters are summed over all colonized systems before dividing, so each share is
    /// population-weighted. Example: systems with 30 of 100 and 10 of 50 target supporters give 40
    /// / 150 ≈ 0.267.
    /// </summary>
    protected bool TryTransferResources(Empire empire, Senator targetedSenator)
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        Senate senate = departmentOfDomesticAffairs.Senate;
        int senatorSupporters = 0;
        int primeSenatorSupporters = 0;
        int totalPopulation = 0;
        for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
            senatorSupporters += colonizedStarSystem.GetPopulationCountByPolitics(targetedSenator.Politics);
            primeSenatorSupporters += colonizedStarSystem.GetPopulationCountByPolitics(senate.PrimeSenator.Politics);
            totalPopulation += colonizedStarSystem.PopulationCount;
        }
        float senatorPopulationPoliticsSupport = senatorSupporters / (float)totalPopulation;
        float primeSenatorPopulationPoliticsSupport = primeSenatorSupporters / (float)totalPopulation;
        // Registers the two senators' simulation objects and both support shares so cost formulas
        // can refer to them by those names.
        lock (SenatorInteractionDefinition.InteractionCostInterpretercontext)
        {
            SenatorInteractionDefinition.InteractionCostInterpretercontext.Clear();
            SenatorInteractionDefinition.InteractionCostInterpretercontext.Register("Senator", targetedSenator.SimulationObject);
            SenatorInteractionDefinition.InteractionCostInterpretercontext.Register("PrimeSenator", senate.PrimeSenator.SimulationObject);
            SenatorInteractionDefinition.InteractionCostInterpretercontext.Register("SenatorPopulationPoliticsSupport", senatorPopulationPoliticsSupport);
            SenatorInteractionDefinition.InteractionCostInterpretercontext.Register("PrimeSenatorPopulationPoliticsSupport", primeSenatorPopulationPoliticsSupport);
            for (int j = 0; j < this.Costs.Length; j++)
            {
                float value = this.Costs[j].GetValue(SenatorInteractionDefinition.InteractionCostInterpretercontext);
                // The cost value is negated, so a positive cost takes resources out of the empire.
                float amount = -value;
                if (!departmentOfTheTreasury.TryTransferResources(empire, this.Costs[j].ResourceName, amount))
                {
                    Diagnostics.LogError("Senator interaction failed: Cannot transfer {0} {1}.", new object[]{
                        value,
                        this.Costs[j].ResourceName
                    });
                    // Stops at the first cost that cannot be transferred. Transfers already made
                    // for earlier costs in the loop are left as they are.
                    return false;
                }
            }
        }
        return true;
    }


}
