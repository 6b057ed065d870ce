/*
 * Wraps a Faction for display and resolves its title, description, symbol and image through a
 * chain of fallbacks: the faction's own extended GUI element first, then its major population
 * definition, then its affinity visual element. Outside a game, a random faction shows the shared
 * random-faction element instead. The affinity element, population definition, affinity trait and
 * displayed hulls are looked up on first use and then cached. EnumerateTraits passes its tooltip
 * anchor to RefreshTrait through a field that is set only while the table refreshes. The nested
 * Comparer places non-custom factions, ordered by priority, before custom ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class GuiFaction : GuiWrapper
{
	public GuiFaction(Faction faction) : base(faction.Name)
	{
		this.Faction = faction;
		// The `as` cast leaves this null when the base element is missing or is not an
		// ExtendedGuiElement, and that null triggers the fallbacks below.
		this.extGuiElement = (this.guiElement as ExtendedGuiElement);
		// Fetched here so that random factions can show it outside a game (see GetImage and
		// GetSymbolString).
		this.randomFactionGuiElement = Gui.GetExtendedGuiElement(global::Faction.RandomFaction);
		// Random is checked first, so a faction flagged both random and custom sorts as Random.
		if (faction.IsRandom)
		{
			this.SortOrder = GuiFaction.SortOrderEnum.Random;
		}
		else if (faction.IsCustom)
		{
			this.SortOrder = GuiFaction.SortOrderEnum.Custom;
		}
		else
		{
			this.SortOrder = GuiFaction.SortOrderEnum.Standard;
		}
	}

	public override string Title
	{
		get
		{
			// With no GUI element for the faction name, the faction's own localized text is used.
			if (this.guiElement != null)
			{
				return base.Title;
			}
			return this.Faction.LocalizedName;
		}
	}

	public override string Description
	{
		get
		{
			if (this.guiElement != null)
			{
				return base.Description;
			}
			return this.Faction.LocalizedDescription;
		}
	}

	public override string SymbolString
	{
		get
		{
			// Fallback order: extended element, then the major population symbol, then the
			// affinity visual element, whose getter asserts when it is missing.
			if (this.extGuiElement != null)
			{
				return this.extGuiElement.SymbolString;
			}
			if (this.MajorGuiPopulation != null)
			{
				return this.MajorGuiPopulation.SymbolString;
			}
			return Gui.GetSymbolString(this.AffinityVisualGuiElement, false);
		}
	}

	public Faction Faction { get; private set; }

	public AffinityGuiElement AffinityVisualGuiElement
	{
		get
		{
			// Only a non-null result stays cached; a failed lookup leaves the field null, so the
			// lookup and assert repeat on every access.
			if (this.affinityGuiElement == null)
			{
				this.affinityGuiElement = Gui.GetGuiElement<AffinityGuiElement>(GuiFaction.FactionToGuiElementName(this.Faction));
				Gui.Assert(!(this.affinityGuiElement == null), "No AffinityGuiElement for {0}", new object[]
				{
					GuiFaction.FactionToGuiElementName(this.Faction)
				});
			}
			return this.affinityGuiElement;
		}
	}

	public GuiPopulationDefinition MajorGuiPopulation
	{
		get
		{
			// Factions without a major population affinity get null on every call; a found
			// definition is cached.
			if (this.guiPopulation == null && this.Faction.MajorPopulationAffinity != null)
			{
				this.guiPopulation = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.Faction.MajorPopulationAffinity.Affinity);
			}
			return this.guiPopulation;
		}
	}

	public GuiFactionTrait AffinityGameplayTrait
	{
		get
		{
			if (this.affinityGameplayTrait == null)
			{
				// Keyed by the faction's Affinity, not by its name.
				this.affinityGameplayTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(this.Faction.Affinity);
				Gui.Assert(!(this.affinityGameplayTrait == null), "No GuiFactionTrait for {0}", new object[]
				{
					this.Faction.Affinity
				});
			}
			return this.affinityGameplayTrait;
		}
	}

	public bool IsMajor
	{
		get
		{
			return this.Faction is MajorFaction;
		}
	}

	public bool IsHidden
	{
		get
		{
			return this.Faction.IsHidden;
		}
	}

	public bool IsStandard
	{
		get
		{
			return this.Faction.IsStandard;
		}
	}

	public bool IsCustom
	{
		get
		{
			return this.Faction.IsCustom;
		}
	}

	public bool IsRandom
	{
		get
		{
			return this.Faction.IsRandom;
		}
	}

	public string LocalizedName
	{
		get
		{
			return this.Faction.LocalizedName;
		}
	}

	public string AffinityNameSimple
	{
		get
		{
			// Every occurrence of the prefix is removed, so a mapping named "AffinityMappingFoo"
			// gives "Foo".
			return this.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty);
		}
	}

	public static void CommonRefreshFactionTrait(AgeTransform tableItem, GuiFactionTrait guiFactionTrait, int index, AgeTransform tooltipAnchor)
	{
		// Static so it can fill any trait row; the row must carry a ValueDuplet component.
		ValueDuplet component = tableItem.GetComponent<ValueDuplet>();
		GuiElement guiElement = Gui.GetGuiElement(guiFactionTrait.Name);
		tableItem.AgeTooltip.Class = guiFactionTrait.TooltipClass;
		tableItem.AgeTooltip.Target = guiFactionTrait;
		// Content and context are cleared so that values left from an earlier use of the row do
		// not carry over; the tooltip then builds from Class and Target.
		tableItem.AgeTooltip.Content = string.Empty;
		tableItem.AgeTooltip.Context = null;
		if (guiElement != null)
		{
			component.Symbol.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
			component.Value.Text = guiElement.Title;
		}
		else
		{
			// Without a GUI element the row shows the raw trait name and its symbol image is not
			// changed.
			component.Value.Text = guiFactionTrait.Name;
		}
		tableItem.AgeTooltip.Anchor = tooltipAnchor;
	}

	public override Texture2D GetImage(StaticString size)
	{
		// Uses the same out-of-game random-faction rule as GetSymbolString.
		if (!Gui.IsInGame && this.Faction.IsRandom)
		{
			return Gui.GetTexture(this.randomFactionGuiElement, size, null);
		}
		return this.GetKnownImage(size);
	}

	public Texture2D GetKnownImage(StaticString size)
	{
		// The white texture marks "not found yet"; each later source is tried only while the
		// result is still white, and if every source fails the white texture is returned.
		Texture2D result = Texture2D.whiteTexture;
		if (this.extGuiElement != null)
		{
			result = Gui.GetTexture(this.extGuiElement, size, null);
		}
		if (result == Texture2D.whiteTexture && this.MajorGuiPopulation != null)
		{
			result = this.MajorGuiPopulation.GetImage(size);
		}
		if (result == Texture2D.whiteTexture && this.AffinityVisualGuiElement != null)
		{
			result = Gui.GetTexture(this.AffinityVisualGuiElement, size, null);
		}
		return result;
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return this.Title;
	}

	public override string ToString()
	{
		return "GuiFaction  - " + this.Name;
	}

	public string GetSymbolString(bool colorized)
	{
		if (!Gui.IsInGame && this.Faction.IsRandom)
		{
			return Gui.GetSymbolString(this.randomFactionGuiElement, colorized);
		}
		return this.SymbolString;
	}

	public void EnumerateTraits(AgeTransform table, Transform itemPrefab, AgeTransform anchor)
	{
		// Null entries, hidden traits and the affinity trait itself are left out.
		List<FactionTrait> visibleTraits = new List<FactionTrait>();
		foreach (FactionTrait factionTrait in this.Faction.Traits)
		{
			if (factionTrait != null)
			{
				if (!factionTrait.IsHidden && !(factionTrait is FactionAffinity))
				{
					visibleTraits.Add(factionTrait);
				}
			}
		}
		// RefreshTrait reads this anchor during the RefreshChildrenIList callbacks, so it is set
		// just before the refresh and cleared straight after.
		this.traitTooltipAnchor = anchor;
		table.ReserveChildren(visibleTraits.Count, itemPrefab, "FactionTraitItem");
		table.RefreshChildrenIList(visibleTraits, new AgeTransform.RefreshTableItem<FactionTrait>(this.RefreshTrait));
		this.traitTooltipAnchor = null;
	}

	public void FindDisplayedHull(List<HullDefinition> hulls)
	{
		// The caller's list is cleared on every call; on the first call it also serves as the
		// working buffer from which the cache is built.
		hulls.Clear();
		if (this.displayedHulls == null)
		{
			IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
			FactionAffinityMapping factionAffinityMapping = null;
			factionAffinityMapping = XmlNamedReference.GetInstanceFromXmlReference<FactionAffinityMapping>(this.Faction.AffinityMapping, ref factionAffinityMapping);
			IEnumerable<FactionTrait> enumerable = this.Faction.EnumerableTraits();
			// OrderBy on a bool puts false first and is stable, so all other traits keep their
			// order and the FactionAffinity trait is processed last; this fixes the order of hulls
			// in the result.
			enumerable = Enumerable.OrderBy<FactionTrait, bool>(enumerable, (FactionTrait trait) => trait.GetType() == typeof(FactionAffinity));
			foreach (FactionTrait factionTrait in enumerable)
			{
				if (factionTrait.UnlockedAbstractShipDesigns != null)
				{
					for (int i = 0; i < factionTrait.UnlockedAbstractShipDesigns.Length; i++)
					{
						string shipDesignDefinitionName = null;
						// Abstract designs with no mapping entry, or whose mapped name is not in
						// the database, are skipped.
						if (factionAffinityMapping.AbstractToShipDesignDictionary.TryGetValue(factionTrait.UnlockedAbstractShipDesigns[i], out shipDesignDefinitionName))
						{
							ShipDesignDefinition shipDesignDefinition = null;
							if (database.TryGetValue(shipDesignDefinitionName, out shipDesignDefinition))
							{
								HullDefinition hullDefinition = shipDesignDefinition.GetHullDefinition();
								// A hull shared by several designs is added once, at the position
								// where it is first seen.
								if (!hulls.Contains(shipDesignDefinition.GetHullDefinition()))
								{
									hulls.Add(hullDefinition);
								}
							}
						}
					}
				}
			}
			// Later calls copy this cached array and do not read the databases again.
			this.displayedHulls = hulls.ToArray();
			if (this.displayedHulls == null)
			{
				this.displayedHulls = new HullDefinition[0];
			}
		}
		else
		{
			hulls.AddRange(this.displayedHulls);
		}
	}

	public GameObject LoadModel(bool eliminated = false)
	{
		return this.AffinityVisualGuiElement.LoadModel();
	}

	public GameObject LoadUnkownModel()
	{
		// Always loads the model for the unknown affinity mapping, whatever this faction is.
		AffinityGuiElement guiElement = Gui.GetGuiElement<AffinityGuiElement>(GuiFaction.AffinityMappingUnknown);
		Game.AssertNotNull(guiElement);
		return guiElement.LoadModel();
	}

	public string GetMovie(StaticString type)
	{
		return this.AffinityVisualGuiElement.Movies[type];
	}

	private static string FactionToGuiElementName(Faction faction)
	{
		// A balancing or random faction named X maps to "AffinityX", the pirate faction maps to a
		// fixed name, and every other faction uses its affinity mapping string.
		if (faction.Name == global::Faction.BalancingFaction || faction.IsRandom)
		{
			return "Affinity" + faction.Name;
		}
		if (faction.Name == global::Faction.PirateFaction)
		{
			return "AffinityMappingMinorFactionPirates";
		}
		return (string)faction.AffinityMapping;
	}

	private void RefreshTrait(AgeTransform tableItem, FactionTrait factionTrait, int index)
	{
		// The trait wrapper is looked up by trait name, and the anchor comes from the field that
		// EnumerateTraits sets.
		GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(factionTrait.Name);
		GuiFaction.CommonRefreshFactionTrait(tableItem, guiFactionTrait, index, this.traitTooltipAnchor);
	}

	public static readonly StaticString AffinityMappingUnknown = "AffinityMappingUnknown";

	public GuiFaction.SortOrderEnum SortOrder;

	private AffinityGuiElement affinityGuiElement;

	private GuiPopulationDefinition guiPopulation;

	private GuiFactionTrait affinityGameplayTrait;

	private HullDefinition[] displayedHulls;

	private ExtendedGuiElement extGuiElement;

	private ExtendedGuiElement randomFactionGuiElement;

	private AgeTransform traitTooltipAnchor;

	public enum SortOrderEnum
	{
		Standard,
		Random,
		Custom
	}

	public class Comparer : System.Collections.Generic.Comparer<GuiFaction>
	{
		public Comparer() : base()
		{
		}

		/// <summary>
		/// Both custom: valid factions come first and are ordered by name; if both are invalid,
		/// they fall through to priority. Only one custom: that one sorts after. Neither custom:
		/// lower priority value first, so priorities 2 and 5 give -1.
		/// </summary>
		public override int Compare(GuiFaction x, GuiFaction y)
		{
			bool isXCustom = x.IsCustom;
			bool isYCustom = y.IsCustom;
			if (isXCustom && isYCustom)
			{
				bool isXValid = x.Faction.IsFullyValidCustomFaction(true);
				bool isYValid = y.Faction.IsFullyValidCustomFaction(true);
				if (isXValid && isYValid)
				{
					return x.Faction.Name.CompareTo(y.Faction.Name);
				}
				if (isXValid)
				{
					return -1;
				}
				if (isYValid)
				{
					return 1;
				}
			}
			else
			{
				if (isXCustom)
				{
					return 1;
				}
				if (isYCustom)
				{
					return -1;
				}
			}
			return x.Faction.Priority.CompareTo(y.Faction.Priority);
		}
	}
}
