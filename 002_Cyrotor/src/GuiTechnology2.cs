/*
 * Wraps a technology definition for the research screen. The constructor records the technology's
 * tree position from its gui element and builds a sorted list of its visible unlocks. Costs,
 * categories, descriptors and status are forwarded to the definition or to the player's
 * DepartmentOfScience. Construction is assigned from outside; until it is set and has costs,
 * CurrentStocks returns an empty array and GetCostAndStock returns zeros. The nested
 * TechnologyUnlockComparer orders unlocks by a category sorter and then by name. One instance of
 * it is shared lazily through a static field, and GuiTechnologyStage uses the same type.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiTechnology2 : GuiWrapper, IFinalCostsProvider, IDescriptorEffectProviderExtended, IStatusProvider, IPoliticalImpactProvider, ITechnologyUnlocksProvider, IDescriptorEffectProvider
{
	public GuiTechnology2(TechnologyDefinition technologyDefinition) : base(technologyDefinition.Name)
	{
		this.TechnologyDefinition = technologyDefinition;
		// The unlock list depends only on TechnologyDefinition, so the definition has to be
		// assigned before this call.
		this.BuildListOfUnlockedGuiUnlocks();
		// The position is taken only when the element found for this technology is a
		// TechnologyGuiElement2.
		TechnologyGuiElement2 technologyGuiElement = this.guiElement as TechnologyGuiElement2;
		if (technologyGuiElement != null)
		{
			this.PositionX = technologyGuiElement.X;
			this.PositionY = technologyGuiElement.Y;
		}
		else
		{
			// Hidden technologies may lack a placed element without a warning; with or without one
			// they fall back to position (0, 0).
			if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Hidden)
			{
				Gui.LogWarning("Missing TechnologyGuiElement for non-hidden technology '{0}'", new object[]
				{
					this.Name
				});
			}
			this.PositionX = 0f;
			this.PositionY = 0f;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Technology";
		}
	}

	public GuiTechnologyStage GuiTechnologyStage { get; set; }

	public override string Title
	{
		get
		{
			// The localized title is cached on the first read that produces a non-empty string; an
			// empty result is localized again on every read.
			if (string.IsNullOrEmpty(this.title))
			{
				this.title = Gui.Localize(this.guiElement.Title, new object[0]);
			}
			return this.title;
		}
	}

	public override string Category
	{
		get
		{
			return global::TechnologyDefinition.ReadOnlyCategory;
		}
	}

	public override string SubCategory
	{
		get
		{
			return this.TechnologyDefinition.Category;
		}
	}

	public override Color Color
	{
		get
		{
			// The color is keyed by the name of the quadrant that the technology's stage belongs
			// to.
			return Gui.GetColor(this.TechnologyDefinition.TechnologyStage.TechnologyQuadrant.Name, false);
		}
	}

	public string Affinity
	{
		get
		{
			// Returns the first flag containing the "Affinity" prefix, looking only at
			// prerequisites that carry a "Faction" flag. Matching is by substring and the whole
			// flag string is returned. The result is empty when there are no prerequisites or no
			// flag matches.
			if (this.TechnologyDefinition.Prerequisites != null)
			{
				for (int i = 0; i < this.TechnologyDefinition.Prerequisites.Length; i++)
				{
					Prerequisite prerequisite = this.TechnologyDefinition.Prerequisites[i];
					if (prerequisite.HasFlag("Faction"))
					{
						for (int j = 0; j < prerequisite.Flags.Length; j++)
						{
							string prerequisiteFlag = prerequisite.Flags[j];
							if (prerequisiteFlag.Contains(GuiTechnology2.affinityPrerequisitePrefix))
							{
								return prerequisiteFlag;
							}
						}
					}
				}
			}
			return string.Empty;
		}
	}

	public TechnologyDefinition TechnologyDefinition { get; private set; }

	public Construction Construction { get; set; }

	public List<GuiUnlock> TechnologyUnlocks { get; private set; }

	public int NumberOfEmpiresHavingUnlockedIt
	{
		get
		{
			return DepartmentOfScience.GetEmpiresTechnologyUnlocks(this.TechnologyDefinition.Name);
		}
	}

	public float PositionX { get; private set; }

	public float PositionY { get; private set; }

	public ICost[] Costs
	{
		get
		{
			return this.TechnologyDefinition.Costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			// Same guard as GetCostAndStock: with no construction or no costs the caller gets an
			// empty array, not null.
			if (this.Construction == null || this.Construction.ConstructibleElement.Costs == null)
			{
				return new IStock[0];
			}
			return this.Construction.CurrentStocks;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			return this.TechnologyDefinition.CostReductions;
		}
	}

	public float BuyoutCostModifier
	{
		get
		{
			return this.TechnologyDefinition.BuyoutCostModifier;
		}
	}

	public string Status
	{
		get
		{
			DepartmentOfScience departmentOfScience = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
			if (departmentOfScience != null)
			{
				return departmentOfScience.GetTechnologyState(this.TechnologyDefinition).ToString();
			}
			return string.Empty;
		}
	}

	public StaticString ImpactedPoliticsName
	{
		get
		{
			StaticString result = StaticString.Empty;
			// Keeps the politics of the political event with the highest Power. Ties keep the
			// earlier event, and events with Power 0 or below are never chosen, so the result
			// stays empty unless some event is positive.
			float highestPower = 0f;
			foreach (PopulationEventDefinition populationEventDefinition in this.TechnologyDefinition.PopulationEventDefinitions)
			{
				PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
				if (populationPoliticalEventDefinition != null)
				{
					if (populationPoliticalEventDefinition.Power > highestPower)
					{
						highestPower = populationPoliticalEventDefinition.Power;
						result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
					}
				}
			}
			return result;
		}
	}

	public Tags IgnoreContextTags
	{
		get
		{
			return this.TechnologyDefinition.IgnoreContextTags;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.TechnologyDefinition.DefaultClass;
		}
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		return Gui.FormatCosts(this.TechnologyDefinition, costResolutionContext, null, null, 1f);
	}

	public void GetCostAndStock(out float cost, out float stock)
	{
		cost = 0f;
		stock = 0f;
		// Both outputs stay 0 while no construction with costs is attached.
		if (this.Construction == null || this.Construction.ConstructibleElement.Costs == null)
		{
			return;
		}
		for (int i = 0; i < this.Construction.ConstructibleElement.Costs.Length; i++)
		{
			ICost elementCost = this.Construction.ConstructibleElement.Costs[i];
			// Stocks are read by the same index as the costs, so CurrentStocks must be in the same
			// order and at least as long.
			IStock currentStock = this.Construction.CurrentStocks[i];
			// Only costs paid over time are counted; instant costs and costs paid on completion
			// add to neither total. For example, a progressive cost with stock 50 plus an instant
			// cost with stock 10 gives stock 50 and only the progressive cost after bonus.
			if (!elementCost.Instant)
			{
				if (!elementCost.InstantOnCompletion)
				{
					cost += DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Construction.ConstructionContext, this.Construction.ConstructibleElement, elementCost, null);
					stock += currentStock.Stock;
				}
			}
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		// Small images use the technology's own element with a default small texture as fallback;
		// other sizes, or a missing element, go to the base implementation.
		if (this.guiElement != null && size == Gui.ImageSize.Small)
		{
			return Gui.GetTexture(this.guiElement, size, AgeManager.Instance.FindDynamicTexture("TechnologyDefaultSmall", false, false));
		}
		return base.GetImage(size);
	}

	public override string ToString()
	{
		return string.Format("GuiTechnology - {0}", this.Name);
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Each descriptor is re-yielded, so the definition is only queried when the caller
		// enumerates.
		foreach (SimulationDescriptor descriptor in this.TechnologyDefinition.GetDescriptors())
		{
			yield return descriptor;
		}
		yield break;
	}

	private void BuildListOfUnlockedGuiUnlocks()
	{
		// The list exists even when the definition has no unlocks, so readers never see null after
		// construction.
		this.TechnologyUnlocks = new List<GuiUnlock>();
		List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = this.TechnologyDefinition.GetUnlocksByTechnology();
		if (unlocksByTechnology == null)
		{
			return;
		}
		for (int i = 0; i < unlocksByTechnology.Count; i++)
		{
			// Hidden unlocks are left out, and unlocks that cannot be wrapped are logged and
			// skipped rather than added as null.
			if (!unlocksByTechnology[i].Hidden)
			{
				GuiUnlock guiUnlock = Gui.GuiWrapperProviderService.GetGuiUnlock(unlocksByTechnology[i].Element);
				if (guiUnlock != null)
				{
					this.TechnologyUnlocks.Add(guiUnlock);
				}
				else
				{
					Gui.LogWarning("[TechnologyUnlocks] Could not generate GuiUnlock for {0}", new object[]
					{
						unlocksByTechnology[i].GetType()
					});
				}
			}
		}
		// The comparer is created on the first build and then reused by every GuiTechnology2
		// instance.
		if (GuiTechnology2.technologyUnlockComparer == null)
		{
			GuiTechnology2.technologyUnlockComparer = new GuiTechnology2.TechnologyUnlockComparer();
		}
		this.TechnologyUnlocks.Sort(GuiTechnology2.technologyUnlockComparer);
	}

	private static GuiTechnology2.TechnologyUnlockComparer technologyUnlockComparer;

	private string title;

	private static string affinityPrerequisitePrefix = "Affinity";

	public class TechnologyUnlockComparer : IComparer<GuiUnlock>
	{
		public TechnologyUnlockComparer()
		{
			// The category sorter is looked up once per comparer. If the database has no
			// "Constructible_Category" entry, Compare orders by name alone.
			IDatabase<GuiSorter> database = Databases.GetDatabase<GuiSorter>(true);
			this.categoryGuiSortingElement = database.GetValue("Constructible_Category", null);
		}

		public int Compare(GuiUnlock x, GuiUnlock y)
		{
			if (this.categoryGuiSortingElement != null)
			{
				int categoryComparison = this.categoryGuiSortingElement.Compare(x.Category, y.Category);
				if (categoryComparison != 0)
				{
					return categoryComparison;
				}
			}
			// Name breaks ties between unlocks of the same category, or decides alone when there
			// is no sorter.
			return x.Name.CompareTo(y.Name);
		}

		private GuiSorter categoryGuiSortingElement;
	}
}
