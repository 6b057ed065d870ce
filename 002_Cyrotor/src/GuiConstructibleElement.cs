/*
 * Wraps a constructible definition for display and answers the provider interfaces mostly by
 * forwarding to the wrapped IConstructible. The cost-related properties (costs, current stocks,
 * cost reductions and buyout modifier) read from the Construction when one is assigned and from
 * the definition otherwise. So the same wrapper can describe a queued item or a bare definition.
 * Upkeep comes from descriptors of the star-system-improvement upkeep type, and only the money
 * upkeep property is collected; Upkeep formats it and UpkeepTotalValue sums it. Empire point gain
 * and industry cost are computed per cost entry from the definition's costs, even when a
 * Construction is set.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiConstructibleElement : GuiUnlock, IGuiConstructible, IPoliticalImpactProvider, IEmpirePointGainProvider, IResourceSurplusConsumer, IFailureInfosProvider, IGuiCategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IFinalCostsProvider, Cyrotor.Unity.Framework.IPrerequisiteProvider, IMetaPrerequisiteProvider, IDescriptorEffectInQueueProvider, IUpkeepProvider, IDescriptorEffectProvider
{
	/// <summary>
	/// Descriptor type whose property descriptors UpkeepValues scans for the money upkeep value.
	/// </summary>
	public static readonly StaticString ReadOnlyUpkeepDescriptorType = new StaticString("StarSystemImprovementUpkeep");

	public GuiConstructibleElement(ConstructibleElement constructible) : base(constructible)
	{
		this.Constructible = constructible;
		// Starts as an empty list for callers to fill, so FailureInfos is not null after
		// construction.
		this.FailureInfos = new List<FailureInfo>();
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.Constructible.DefaultClass;
		}
	}

	public StaticString DefaultClassInQueue
	{
		get
		{
			return this.Constructible.DefaultClassInQueue;
		}
	}

	public global::Cyrotor.Tags IgnoreContextTags
	{
		get
		{
			return this.Constructible.IgnoreContextTags;
		}
	}

	public IConstructible Constructible { get; private set; }

	public ConstructibleElement ConstructibleElement
	{
		get
		{
			// Null when the wrapped constructible is some other IConstructible;
			// ConsumeResourceSurplus checks for that before reading it.
			return this.Constructible as ConstructibleElement;
		}
	}

	public Construction Construction { get; set; }

	public bool ConsumeResourceSurplus
	{
		get
		{
			return this.ConstructibleElement != null && this.ConstructibleElement.ConsumeResourceSurplus;
		}
	}

	public override string Category
	{
		get
		{
			return this.Constructible.Category;
		}
	}

	public override string SubCategory
	{
		get
		{
			return this.Constructible.SubCategory;
		}
	}

	public override bool DisplaySubCategoryString
	{
		get
		{
			// Items in the colonization subcategory never show their subcategory string; all
			// others defer to the base rule.
			return !(this.Constructible.SubCategory == "PlanetColonization") && base.DisplaySubCategoryString;
		}
	}

	public override string Title
	{
		get
		{
			return global::Gui.GetLocalizedTitle(base.Name);
		}
	}

	public override string Description
	{
		get
		{
			return global::Gui.GetDescription(base.Name);
		}
	}

	public override string TooltipClass
	{
		get
		{
			// The first matching definition type picks the tooltip class; any other constructible
			// gets the generic "Constructible" class.
			if (this.Constructible is PlanetTerraformationDefinition)
			{
				return "TerraformationConstructible";
			}
			if (this.Constructible is StarSystemResourceImprovementDefinition)
			{
				return "StarSystemResourceConstructible";
			}
			if (this.Constructible is HullDefinition)
			{
				return GuiHull.TooltipClassName;
			}
			return "Constructible";
		}
	}

	public string Upkeep
	{
		get
		{
			Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
			// No upkeep shows as "-". Otherwise only the money upkeep is shown; if it is absent,
			// TryGetValue leaves moneyUpkeep at 0.
			if (upkeepValues == null || upkeepValues.Count == 0)
			{
				return "-";
			}
			float moneyUpkeep = 0f;
			StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
			upkeepValues.TryGetValue(systemMoneyUpkeep, out moneyUpkeep);
			return moneyUpkeep.ToString(0, false, false) + " [upkeepColored]";
		}
	}

	/// <summary>
	/// Adds up every entry of UpkeepValues whatever its resource; with the base implementation that
	/// is only the money upkeep, e.g. a single entry of 12 gives 12.
	/// </summary>
	public float UpkeepTotalValue
	{
		get
		{
			float total = 0f;
			Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
			foreach (KeyValuePair<StaticString, float> keyValuePair in upkeepValues)
			{
				total += keyValuePair.Value;
			}
			return total;
		}
	}

	public virtual Dictionary<StaticString, float> UpkeepValues
	{
		get
		{
			// A new dictionary is built on each read, so callers may change the result freely.
			// Each descriptor of the upkeep type adds the base value of its money upkeep property.
			// Dictionary.Add throws on a duplicate key, so two such descriptors both carrying that
			// property would throw.
			Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
			StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
			foreach (SimulationDescriptor simulationDescriptor in this.Constructible.GetDescriptors())
			{
				// The double negation keeps only descriptors whose Type equals the upkeep type.
				if (!(simulationDescriptor.Type != GuiConstructibleElement.ReadOnlyUpkeepDescriptorType))
				{
					for (int i = 0; i < simulationDescriptor.SimulationPropertyDescriptors.Length; i++)
					{
						// CompareHandleTo returns 0 when the handles match; the break stops at the
						// first matching property within one descriptor.
						if (systemMoneyUpkeep.CompareHandleTo(simulationDescriptor.SimulationPropertyDescriptors[i].NameHandle) == 0)
						{
							dictionary.Add(systemMoneyUpkeep, simulationDescriptor.SimulationPropertyDescriptors[i].BaseValue);
							break;
						}
					}
				}
			}
			return dictionary;
		}
	}

	public StaticString ImpactedPoliticsName
	{
		get
		{
			StaticString result = StaticString.Empty;
			// Picks the politics of the political event with the greatest Power, and the first one
			// on a tie. Since greatestPower starts at 0, events with Power of 0 or less are never
			// picked; with none left, Empty is returned.
			IEnumerable<PopulationEventDefinition> populationEventDefinitions = this.Constructible.PopulationEventDefinitions;
			if (populationEventDefinitions != null)
			{
				float greatestPower = 0f;
				foreach (PopulationEventDefinition populationEventDefinition in populationEventDefinitions)
				{
					PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
					if (populationPoliticalEventDefinition != null)
					{
						if (populationPoliticalEventDefinition.Power > greatestPower)
						{
							greatestPower = populationPoliticalEventDefinition.Power;
							result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
						}
					}
				}
			}
			return result;
		}
	}

	public global::Cyrotor.Unity.Framework.Prerequisite[] Prerequisites
	{
		get
		{
			return this.Constructible.Prerequisites;
		}
	}

	public MetaPrerequisite[] MetaPrerequisites
	{
		get
		{
			return this.Constructible.MetaPrerequisites;
		}
	}

	public ICost[] Costs
	{
		get
		{
			// This property and the next three prefer the queued Construction's values when one is
			// set, and otherwise use the definition's values.
			if (this.Construction != null)
			{
				return this.Construction.Costs;
			}
			return this.Constructible.Costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.CurrentStocks;
			}
			return this.Constructible.CurrentStocks;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.CostReductions;
			}
			return this.Constructible.CostReductions;
		}
	}

	public float BuyoutCostModifier
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.BuyoutCostModifier;
			}
			return this.Constructible.BuyoutCostModifier;
		}
	}

	public List<FailureInfo> FailureInfos { get; private set; }

	public override Texture2D GetImage(StaticString size)
	{
		return global::Gui.GetTexture(base.Name, size, null);
	}

	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Constructible.GetDescriptors();
	}

	public float GetEmpirePointGain(ICostResolutionContext costResolutionContext)
	{
		// For each cost entry, the bonus-adjusted production cost is converted through the
		// empire-point-gain converter. Entries the converter cannot handle add nothing, and a
		// definition with no costs gives 0.
		float totalGain = 0f;
		if (this.Constructible.Costs != null)
		{
			for (int i = 0; i < this.Constructible.Costs.Length; i++)
			{
				float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Constructible, this.Constructible.Costs[i], null);
				float convertedGain;
				if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.EmpirePointGainOnConstructionConverterName, this.Constructible.Costs[i].ResourceName, productionCostWithBonus, costResolutionContext, out convertedGain))
				{
					totalGain += convertedGain;
				}
			}
		}
		return totalGain;
	}

	public string GetEmpirePointGainString(ICostResolutionContext costResolutionContext)
	{
		float empirePointGain = this.GetEmpirePointGain(costResolutionContext);
		// Rounds to the nearest integer, e.g. a gain of 4.6 shows as "+5 [prestigeColored]".
		return "+" + Mathf.RoundToInt(empirePointGain) + " [prestigeColored]";
	}

	public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// Empires with motherships get an empty cost string for colonization items.
		if (costResolutionContext.Empire.HasMotherships && this.Category == PlanetColonizationConstructibleElement.ReadOnlyCategory)
		{
			return string.Empty;
		}
		return global::Gui.FormatCosts(this.Constructible, costResolutionContext, null, null, 1f);
	}

	public float GetIndustryCost(ICostResolutionContext context)
	{
		float industryCost = 0f;
		if (this.Constructible.Costs != null)
		{
			for (int i = 0; i < this.Constructible.Costs.Length; i++)
			{
				// Only costs in the system production resource count, and their plain production
				// cost is summed without the bonus that GetEmpirePointGain applies.
				if (this.Constructible.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
				{
					industryCost += DepartmentOfTheTreasury.GetProductionCost(context, this.Constructible.Costs[i]);
				}
			}
		}
		return industryCost;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
	{
		return this.Constructible.GetDescriptorsInQueue();
	}
}
