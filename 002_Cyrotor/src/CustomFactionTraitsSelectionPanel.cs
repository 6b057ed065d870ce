/*
 * Lets the user pick the traits of a custom faction from a list built at load time. OnLoad keeps
 * the database traits that are marked for custom display and belong to the trait category, makes
 * one table entry for each, and builds one filter toggle per family. Every change runs
 * RefreshTraits: it drops selected traits whose prerequisites now fail, recomputes each entry's
 * state against this panel as its IFactionTraitsProvider, and then fills the available and
 * selected tables. The selectedTraits list is the shared state; entries read it through
 * SelectedTraitsList, and every change to it is reported to Client.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Xml;
using Cyrotor;
using UnityEngine;

public class CustomFactionTraitsSelectionPanel : CustomFactionSubPanel, IFactionTraitsProvider
{
	/// <summary>
	/// One table row per trait. Update computes its flags, and the panel's table refreshes and
	/// OnBind read them afterwards.
	/// </summary>
	internal class GuiFactionTraitEntry : GuiTable.GuiTableEntry
	{
		public GuiFactionTraitEntry(GuiFactionTrait trait) : base(trait, false)
		{
			this.GuiTrait = trait;
		}

		public GuiFactionTrait GuiTrait { get; private set; }

		public bool IsAvailable { get; private set; }

		public bool IsSelected { get; private set; }

		public string PrerequisitesFailure { get; private set; }

		public FailureInfo FailureInfo { get; private set; }

		/// <summary>
		/// A disabled row explains itself in the tooltip: FailureInfo from the downloadable content
		/// check comes first when set, otherwise the titles of the traits named in
		/// PrerequisitesFailure.
		/// </summary>
		public override void OnBind(GuiTableLine line)
		{
			base.OnBind(line);
			if (line.Tooltip != null)
			{
				line.Tooltip.Class = "Custom" + GuiTrait.TooltipClass;
				line.Tooltip.Target = GuiTrait;
				line.Tooltip.Context = null;
				// Selected rows anchor the tooltip on the right and available rows on the left.
				line.Tooltip.AnchorMode = (IsSelected ? AgeTooltipAnchorMode.Right : AgeTooltipAnchorMode.Left);
				line.Tooltip.Anchor = line.AgeTransform;
				line.Tooltip.AgeTransform.Visible = true;
				if (!Enabled)
				{
					if(FailureInfo != null)
					{
						line.Tooltip.Content = Gui.FormatFailureInfo(string.Empty, FailureInfo);
					}
					else 
					{
						line.Tooltip.Content = Gui.FormatFailure(string.Empty, FailureFlags.CannotAddFactionTrait, GetTraitsTitlesFromFailure(PrerequisitesFailure), null, null);
					}
				}
				else
				{
					line.Tooltip.Content = string.Empty;
				}
			}
		}

		/// <summary>
		/// Selected entries end up enabled and never available. An unselected entry outside the
		/// focused family ends up neither available nor enabled, and its failure fields keep their
		/// previous values.
		/// </summary>
		public void Update(IFactionTraitsProvider provider)
		{
			IsSelected = provider.SelectedTraitsList.Contains(GuiTrait.FactionTrait);
			IsAvailable = IsFiltered(provider.TraitFamilyFocus) && !IsSelected;
			Enabled = IsSelected;
			if (IsAvailable)
			{
				FactionTrait[] traitsArray = provider.SelectedTraitsList.ToArray();
				string failure = string.Empty;
				bool hasValidLevel = HasValidLevel(traitsArray);
				// Prerequisites are checked only when the level is valid, so a level failure
				// leaves failure empty.
				bool prerequisites = hasValidLevel && GuiTrait.FactionTrait.CheckPrerequisites(provider.Affinity, provider.AffinityMapping, traitsArray, ref failure);
				PrerequisitesFailure = failure;
				// A bad level always hides the trait. A prerequisite failure hides it only when
				// HiddenOnFailPrerequisites is set; otherwise it stays listed but disabled.
				IsAvailable = hasValidLevel && (prerequisites || !GuiTrait.FactionTrait.HiddenOnFailPrerequisites);
				FailureInfo failureInfo;
				bool isDownloadableContent = GuiTrait.FactionTrait.IsIncludedInDownloadableContent(out failureInfo);
				FailureInfo = failureInfo;
				Enabled = hasValidLevel && prerequisites && isDownloadableContent;
			}
		}

		/// <summary>
		/// Strips every "!", splits on commas and looks each name up, joining the resolved titles
		/// with ", " and ending with a period after the last one. For example "!A,B" gives "TitleA,
		/// TitleB." Names that don't resolve add nothing.
		/// </summary>
		private string GetTraitsTitlesFromFailure(string failure)
		{
			failure = failure.Replace("!", string.Empty);
			string[] failureArray = failure.Split(',');
			GuiFactionTrait[] failureTraitsArray = new GuiFactionTrait[failureArray.Length];
			string text = string.Empty;
			for(int cpt = 0; cpt < failureArray.Length; cpt++)
			{
				failureTraitsArray[cpt] = Gui.GuiWrapperProviderService.GetGuiFactionTrait(failureArray[cpt]);
				if(failureTraitsArray[cpt] != null)
				{
					text += failureTraitsArray[cpt].Title;
					if(cpt == failureArray.Length - 1)
					{
						text += ".";
					}
					else if(failureArray.Length > 1)
					{
						text += ", ";
					}
				}
			}
			return text;
		}

		/// <summary>
		/// A levelled trait (category, subcategory and Level above 0) is valid only if the first
		/// level-related selected trait is exactly one level below it, or if none is selected and
		/// it is level 1. For example, a level 3 candidate with a related level 2 selected passes,
		/// but with level 1 selected it fails. Traits that aren't levelled always pass.
		/// </summary>
		private bool HasValidLevel(FactionTrait[] traitsArray)
		{
			FactionTrait factionTrait = GuiTrait.FactionTrait;
			if (factionTrait.TraitCategory != null && factionTrait.TraitSubCategory != null && factionTrait.Level > 0)
			{
				for (int i = 0; i < traitsArray.Length; i++)
				{
					FactionTrait selectedTrait = traitsArray[i];
					if (FactionTrait.AreLevelRelated(factionTrait, selectedTrait))
					{
						return selectedTrait.Level == factionTrait.Level - 1;
					}
				}
				return factionTrait.Level == 1;
			}
			return true;
		}

		/// <summary>
		/// Passes when the focus is the all-families key or equals the trait's own family.
		/// </summary>
		private bool IsFiltered(StaticString family)
		{
			return family == FactionTraitAllFamilies || family == (StaticString)GuiTrait.FactionTrait.Family;
		}
	}

	/// <summary>
	/// Serves as the "no family filter" focus value and as the name of the first filter toggle's
	/// GuiElement.
	/// </summary>
	public readonly static StaticString FactionTraitAllFamilies = "FactionTraitFamilyAll";

	public GuiRadioGroup FiltersRadioGroup;

	public Transform FilterPrefab;

	public GuiTable AvailableTraits;

	public GuiTable SelectedTraits;

	public AgePrimitiveLabel FactionCostLabel;

	public AgePrimitiveLabel TraitCountLabel;

	public AgePrimitiveLabel PopulationCostLabel;

	/// <summary>
	/// Keyed by trait name and filled only in OnLoad. ResetFaction uses it to discard initial
	/// traits this panel can't show, and its Count decides whether the trait-count label appears.
	/// </summary>
	private Dictionary<StaticString, GuiFactionTrait> factionTraitsDictionary = new Dictionary<StaticString, GuiFactionTrait>();

	/// <summary>
	/// Holds the same keys as factionTraitsDictionary, one persistent entry per trait, and its
	/// state is refreshed in place.
	/// </summary>
	private Dictionary<StaticString, GuiFactionTraitEntry> traitsEntriesDictionary = new Dictionary<StaticString, GuiFactionTraitEntry>();

	/// <summary>
	/// Scratch list shared by RefreshAvailable and RefreshSelected, and cleared before each use.
	/// </summary>
	private List<GuiTable.GuiTableEntry> traitsTmpList = new List<GuiTable.GuiTableEntry>();

	/// <summary>
	/// The current selection. SelectedTraitsList returns this same instance, so entries and Client
	/// see the live list.
	/// </summary>
	private List<FactionTrait> selectedTraits = new List<FactionTrait>();

	/// <summary>
	/// The all-families element comes first, followed by the found families in sorted order; a
	/// radio selection index maps straight into this list.
	/// </summary>
	private List<GuiElement> traitFamiliesGuiElement = new List<GuiElement>();

	public StaticString TraitFamilyFocus { get; private set; }

	public FactionAffinity Affinity { get; private set; }

	public FactionAffinityMapping AffinityMapping { get; private set; }

	public List<FactionTrait> SelectedTraitsList
	{
		get
		{
			return selectedTraits;
		}
	}

	/// <summary>
	/// Restores the selection from InitialFaction, keeping only traits known to this panel. It
	/// resets the filter to all families and radio index 0, resolves the affinity references, then
	/// refreshes and notifies Client.
	/// </summary>
	public override void ResetFaction()
	{
		selectedTraits.Clear();
		for(int cpt = 0; cpt < InitialFaction.Traits.Length; cpt++)
		{
			if(factionTraitsDictionary.ContainsKey(InitialFaction.Traits[cpt].Name))
			{
				selectedTraits.Add(InitialFaction.Traits[cpt]);
			}
		}
		TraitFamilyFocus = FactionTraitAllFamilies;
		FiltersRadioGroup.CurrentSelection = 0;
		FactionAffinity affinity = null;
		affinity = XmlNamedReference.GetInstanceFromXmlReference<FactionAffinity>(InitialFaction.Affinity, ref affinity);
		Affinity = affinity;
		FactionAffinityMapping affinityMapping = null;
		affinityMapping = XmlNamedReference.GetInstanceFromXmlReference<FactionAffinityMapping>(InitialFaction.AffinityMapping, ref affinityMapping);
		AffinityMapping = affinityMapping;
		RefreshTraits();
		Client.NotifyTraitsChanged(selectedTraits);
	}

	/// <summary>
	/// Subscribes to the Client events that OnUnload removes, binds both tables, and indexes the
	/// eligible traits. Dictionary.Add throws if two eligible traits share a name.
	/// </summary>
	protected override void OnLoad()
	{
		Client.AffinityChanged += Client_OnAffinityChanged;
		Client.VisualAffinityChanged += Client_OnVisualAffinityChanged;
		Client.FactionPointsSpent += Client_OnFactionPointSpent;
		Client.PopulationPointsSpent += Client_OnPopulationPointSpent;
		AvailableTraits.Bind(base.gameObject, Gui.GetGuiElement<TableGuiElement>("AvailableFactionTraitTable"), true, false, false, false);
		SelectedTraits.Bind(base.gameObject, Gui.GetGuiElement<TableGuiElement>("SelectedFactionTraitTable"), true, false, false, false);
		List<string> family = new List<string>();
		IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
		foreach (FactionTrait cpt in database)
		{
			GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(cpt.Name);
			if (guiFactionTrait.ShowInCustom && cpt.Category == FactionTrait.CategoryTrait)
			{
				factionTraitsDictionary.Add(cpt.Name, guiFactionTrait);
				traitsEntriesDictionary.Add(cpt.Name, new GuiFactionTraitEntry(guiFactionTrait));
				if (!string.IsNullOrEmpty(cpt.Family) && !family.Contains(cpt.Family))
				{
					family.Add(cpt.Family);
				}
			}
		}
		// The default string comparer sorts the family names, and that sets the toggle order after
		// the all-families entry.
		family.Sort();
		InitializeFilters(family);
	}

	/// <summary>
	/// Undoes OnLoad: clears every collection, unbinds the tables and removes the four Client
	/// handlers.
	/// </summary>
	protected override void OnUnload()
	{
		FiltersRadioGroup.Unload();
		traitFamiliesGuiElement.Clear();
		traitsTmpList.Clear();
		SelectedTraitsList.Clear();
		factionTraitsDictionary.Clear();
		traitsEntriesDictionary.Clear();
		AvailableTraits.Unbind();
		SelectedTraits.Unbind();
		Client.PopulationPointsSpent -= Client_OnPopulationPointSpent;
		Client.FactionPointsSpent -= Client_OnFactionPointSpent;
		Client.AffinityChanged -= Client_OnAffinityChanged;
		Client.VisualAffinityChanged -= Client_OnVisualAffinityChanged;
	}

	/// <summary>
	/// Binding starts with an empty selection; ResetFaction fills it again.
	/// </summary>
	protected override void OnBind()
	{
		OnUnbind();
	}

	protected override void OnUnbind()
	{
		selectedTraits.Clear();
	}

	/// <summary>
	/// Families with no matching GuiElement are logged and skipped, so the toggle count is one plus
	/// the number of families found.
	/// </summary>
	private void InitializeFilters(List<string> filters)
	{
		GuiElement allFamilyGuiElement = Gui.GetGuiElement(FactionTraitAllFamilies);
		Gui.AssertNotNull(allFamilyGuiElement);
		traitFamiliesGuiElement.Clear();
		traitFamiliesGuiElement.Add(allFamilyGuiElement);
		for (int cpt = 0; cpt < filters.Count; cpt++)
		{
			GuiElement guiFilter = Gui.GetGuiElement(filters[cpt]);
			if (guiFilter != null)
			{
				traitFamiliesGuiElement.Add(guiFilter);
			}
			else
			{
				Gui.LogWarning("Missing GuiElement for FactionTrait Family {0}", filters[cpt]);
			}
		}
		FiltersRadioGroup.TogglesTable.ReserveChildren(traitFamiliesGuiElement.Count, FilterPrefab, "TraitFilter");
		FiltersRadioGroup.TogglesTable.RefreshChildrenIList<GuiElement>(traitFamiliesGuiElement, BindFilterToggle);
		FiltersRadioGroup.Load();
	}

	/// <summary>
	/// Pruning comes first so entries are evaluated against the valid selection, and every entry is
	/// updated before either table is rebuilt from its flags.
	/// </summary>
	private void RefreshTraits()
	{
		ClearInvalidTraits();
		foreach (KeyValuePair<StaticString, GuiFactionTraitEntry> entry in traitsEntriesDictionary)
		{
			entry.Value.Update(this);
		}
		RefreshAvailable();
		RefreshSelected();
	}

	private void RefreshAvailable()
	{
		traitsTmpList.Clear();
		foreach (KeyValuePair<StaticString, GuiFactionTraitEntry> entry in traitsEntriesDictionary)
		{
			if (entry.Value.IsAvailable)
			{
				traitsTmpList.Add(entry.Value);
			}
		}
		AvailableTraits.Refresh(traitsTmpList);
	}

	private void RefreshSelected()
	{
		traitsTmpList.Clear();
		foreach (KeyValuePair<StaticString, GuiFactionTraitEntry> entry in traitsEntriesDictionary)
		{
			if (entry.Value.IsSelected)
			{
				traitsTmpList.Add(entry.Value);
			}
		}
		SelectedTraits.Refresh(traitsTmpList);
	}

	private void BindFilterToggle(AgeTransform child, GuiElement guiElement, int index)
	{
		child.GetComponent<CustomFactionTraitsFilter>().Bind(guiElement);
	}

	/// <summary>
	/// Clicking a selected trait removes it. If its level is above 0, the highest-level related
	/// entry below it takes its place; for example, removing level 3 with related entries at levels
	/// 1 and 2 adds level 2. Clicking an unselected trait hands it to FactionTrait.IncludeTrait. A
	/// refresh and notification follow any GuiFactionTrait line, even one without an entry.
	/// </summary>
	private void OnLineSelection(GuiTableLine line)
	{
		GuiFactionTrait guiFactionTrait = line.Data as GuiFactionTrait;
		if (guiFactionTrait != null)
		{
			GuiFactionTraitEntry entry = null;
			if (traitsEntriesDictionary.TryGetValue(guiFactionTrait.Name, out entry))
			{
				if (entry.IsSelected)
				{
					selectedTraits.Remove(guiFactionTrait.FactionTrait);
					FactionTrait fallbackTrait = null;
					if (guiFactionTrait.FactionTrait.Level > 0)
					{
						foreach (KeyValuePair<StaticString, GuiFactionTraitEntry> otherEntry in traitsEntriesDictionary)
						{
							if (otherEntry.Key != guiFactionTrait.FactionTrait.Name)
							{
								FactionTrait candidateTrait = otherEntry.Value.GuiTrait.FactionTrait;
								if (FactionTrait.AreLevelRelated(candidateTrait, guiFactionTrait.FactionTrait) && candidateTrait.Level < guiFactionTrait.FactionTrait.Level && (fallbackTrait == null || fallbackTrait.Level < candidateTrait.Level))
								{
									fallbackTrait = candidateTrait;
								}
							}
						}
						if (fallbackTrait != null)
						{
							selectedTraits.Add(fallbackTrait);
						}
					}
				}
				else
				{
					FactionTrait.IncludeTrait(guiFactionTrait.FactionTrait, selectedTraits);
				}
			}
			RefreshTraits();
			Client.NotifyTraitsChanged(selectedTraits);
		}
	}

	/// <summary>
	/// Walks backwards so RemoveAt doesn't shift unvisited items. Each check uses a fresh snapshot,
	/// so a removal is seen by the traits checked after it, but traits already checked are not
	/// checked again in this pass.
	/// </summary>
	private void ClearInvalidTraits()
	{
		string value = string.Empty;
		for (int i = selectedTraits.Count - 1; i >= 0; i--)
		{
			value = string.Empty;
			if (!selectedTraits[i].CheckPrerequisites(Affinity, AffinityMapping, selectedTraits.ToArray(), ref value))
			{
				selectedTraits.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// A gameplay affinity change refreshes and notifies Client.
	/// </summary>
	private void Client_OnAffinityChanged(FactionAffinity affinity)
	{
		Affinity = affinity;
		RefreshTraits();
		Client.NotifyTraitsChanged(selectedTraits);
	}

	/// <summary>
	/// A visual affinity change only swaps the mapping and refreshes, without notifying Client.
	/// </summary>
	private void Client_OnVisualAffinityChanged(PopulationDefinition population, FactionAffinityMapping affinityMapping)
	{
		AffinityMapping = affinityMapping;
		RefreshTraits();
	}

	/// <summary>
	/// An out-of-range index falls back to all families.
	/// </summary>
	private void OnFilterSwitched(int selection)
	{
		bool isValidSelection = selection >= 0 && selection < traitFamiliesGuiElement.Count;
		TraitFamilyFocus = (isValidSelection ? traitFamiliesGuiElement[selection].Name : FactionTraitAllFamilies);
		RefreshTraits();
	}

	/// <summary>
	/// Spent points turn the negative color once they exceed the pool. The count label appears only
	/// when the maximum is below the number of listed traits and shows Max minus Remaining; for
	/// example, Max 5 and Remaining -1 show 6 in the negative color.
	/// </summary>
	private void Client_OnFactionPointSpent(int spentCount)
	{
		bool isWithinPool = Client.SpentFactionPoints <= Client.TotalFactionPointsPool;
		string variableText = Gui.ColorizeText(Client.SpentFactionPoints.ToString(), isWithinPool ? Gui.VariableColorString : GuiFactionTrait.NegativeCostColor);
		FactionCostLabel.Text = Gui.Localize("%CustomFactionTraitsPointsTitle", variableText, Client.TotalFactionPointsPool);
		TraitCountLabel.Visible = (Client.MaxFactionTraitsCount < factionTraitsDictionary.Count);
		if (TraitCountLabel.Visible)
		{
			bool isWithinCount = Client.RemainingFactionTraitsCount >= 0;
			string usedCountText = Gui.ColorizeText((Client.MaxFactionTraitsCount - Client.RemainingFactionTraitsCount).ToString(), isWithinCount ? Gui.VariableColorString : GuiFactionTrait.NegativeCostColor);
			TraitCountLabel.Text = Gui.Localize("%CustomFactionTraitsCountTitle", usedCountText, Client.MaxFactionTraitsCount);
		}
	}

	/// <summary>
	/// Same coloring rule as the faction points label, applied to population points.
	/// </summary>
	private void Client_OnPopulationPointSpent(int spentCount)
	{
		bool isWithinPool = Client.SpentPopulationPoints <= Client.TotalPopulationPointsPool;
		string variableText = Gui.ColorizeText(Client.SpentPopulationPoints.ToString(), isWithinPool ? Gui.VariableColorString : GuiFactionTrait.NegativeCostColor);
		PopulationCostLabel.Text = Gui.Localize("%CustomFactionPopulationPointsTitle", variableText, Client.TotalPopulationPointsPool);
	}
}
