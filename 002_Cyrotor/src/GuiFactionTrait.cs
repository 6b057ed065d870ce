/*
 * Wraps a FactionTrait for display. It picks the tooltip class and category from the trait's
 * category and type, shows the level against the highest level of related traits, colours costs by
 * sign, and finds the technology unlocks and the population definition tied to the trait's
 * subcategory or name. The highest family level is computed once, in the constructor, by scanning
 * the trait database.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiFactionTrait : GuiWrapper, IDescriptorEffectProvider, ITechnologyUnlocksProvider, IPopulationDefinitionProvider
{
	public GuiFactionTrait(FactionTrait trait) : base(trait.Name)
	{
		this.FactionTrait = trait;
		// Must run after FactionTrait is assigned, because FindHighestLevel reads it.
		this.FindHighestLevel();
	}

	public FactionTrait FactionTrait { get; private set; }

	public override string TooltipClass
	{
		get
		{
			if (this.FactionTrait.TraitCategory != null)
			{
				if (this.FactionTrait.TraitCategory.Name == GuiFactionTrait.TraitCategoryStartingTechnology)
				{
					return "FactionTraitStartingTechnology";
				}
				if (this.FactionTrait.TraitCategory.Name == GuiFactionTrait.TraitCategoryPopulation)
				{
					return "FactionTraitPopulation";
				}
			}
			return "FactionTrait";
		}
	}

	public override string Title
	{
		get
		{
			if (this.guiElement == null)
			{
				// A missing GUI element is shown as the trait name with a coloured suffix instead
				// of the base title.
				return Gui.ColorizeText(this.Name + " (missing GuiElement)", Gui.ColorFrom255Based(0xFF, 0xA0, 0xFF, 0xFF));
			}
			return base.Title;
		}
	}

	public override string Category
	{
		get
		{
			if (this.FactionTrait is FactionAffinity)
			{
				return "CategoryFactionAffinity";
			}
			return "CategoryFactionTrait";
		}
	}

	public bool ShowInCustom
	{
		get
		{
			return !this.FactionTrait.IsHidden && this.FactionTrait.IsCustom;
		}
	}

	public string FormattedLevel
	{
		get
		{
			// A level 2 trait whose family's highest level is 3 shows "2/3"; a level of 0 or below
			// shows "-".
			if (this.FactionTrait.Level > 0f)
			{
				return string.Format("{0}/{1}", this.FactionTrait.Level.ToString(0, false, false), this.maxFamilyLevel.ToString(0, false, false));
			}
			return "-";
		}
	}

	public float Cost
	{
		get
		{
			return this.FactionTrait.Cost;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return "ClassTrait";
		}
	}

	public System.Collections.Generic.List<GuiUnlock> TechnologyUnlocks
	{
		get
		{
			// The subcategory name with every "FactionTrait" occurrence removed names the
			// technology, so "FactionTraitX" looks up "X"; if no technology is found, the result
			// is null.
			GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(this.FactionTrait.TraitSubCategory.ConvertToString().Replace(GuiFactionTrait.FactionTraitSubCategoryPrefix, string.Empty), false);
			if (guiTechnology != null)
			{
				return guiTechnology.TechnologyUnlocks;
			}
			return null;
		}
	}

	GuiPopulationDefinition IPopulationDefinitionProvider.GuiPopulationDefinition
	{
		get
		{
			// Applies only to population-category traits, and TraitCategory must be non-null here;
			// "FactionTraitMinorX" resolves "AffinityX", and a found definition is cached.
			if (this.FactionTrait.TraitCategory.Name == GuiFactionTrait.TraitCategoryPopulation && this.startingMinor == null)
			{
				StaticString name = this.FactionTrait.Name.ToString().Replace("FactionTraitMinor", "Affinity");
				this.startingMinor = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(name);
			}
			return this.startingMinor;
		}
	}

	public static string FormatCost(float cost)
	{
		// A cost within float.Epsilon of zero stays uncoloured; otherwise negative costs get the
		// negative colour and positive costs the positive one.
		if (Mathf.Abs(cost) < float.Epsilon)
		{
			return cost.ToString(0, false, false);
		}
		return Gui.ColorizeText(cost.ToString(0, false, false), (cost <= 0f) ? GuiFactionTrait.NegativeCostColor : GuiFactionTrait.PositiveCostColor);
	}

	public virtual System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.FactionTrait.Descriptors;
	}

	public string GetFullTitle(bool withCost = false, bool coloredCost = false)
	{
		string fullTitle = Gui.Localize(this.Title);
		if (withCost)
		{
			// The plain ToString is used when colour is not requested.
			fullTitle += string.Format(" [{0}]", (!coloredCost) ? this.Cost.ToString() : GuiFactionTrait.FormatCost(this.Cost));
		}
		return fullTitle;
	}

	public override string ToString()
	{
		return "GuiFactionTrait  - " + this.Name;
	}

	private void FindHighestLevel()
	{
		if (this.FactionTrait.Level > 0f)
		{
			IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
			foreach (FactionTrait factionTrait in database)
			{
				// maxFamilyLevel starts at 0 and rises to the highest level among database traits
				// related to this one, including the trait itself if it is listed.
				if (FactionTrait.AreLevelRelated(this.FactionTrait, factionTrait))
				{
					this.maxFamilyLevel = Mathf.Max(this.maxFamilyLevel, factionTrait.Level);
				}
			}
		}
	}

	public static readonly string FactionTraitSubCategoryPrefix = "FactionTrait";

	public static readonly StaticString TraitCategoryStartingTechnology = "TraitCategoryStartingTechnology";

	public static readonly StaticString TraitCategoryPopulation = "TraitCategoryPopulation";

	public static readonly string NegativeCostColor = "#E06236#";

	public static readonly string PositiveCostColor = "#86D379#";

	private float maxFamilyLevel;

	private GuiPopulationDefinition startingMinor;
}
