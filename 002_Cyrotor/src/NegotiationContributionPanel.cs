/*
 * Builds the contribution view of a diplomatic negotiation: one shared table for terms that apply
 * to both empires, and one table for each empire's own contributions. When no contextual term is
 * selected, the tables are filled from the contract's selected option. When one is selected, the
 * shared table shows only that term and the side tables show the dynamic effects already chosen in
 * SelectedDynamicContexts. Effects not yet chosen can appear as placeholder lines beneath each
 * side. Refresh rebuilds every table in a fixed order, stacks them vertically and sizes the scroll
 * view's virtual area to the tallest column.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class NegotiationContributionPanel : GuiPanel
{
	public Transform ContributionTermLinePrefab;

	public AgeControlScrollView TermsScrollView;

	public AgeTransform SymmetricalTermsTable;

	public AgeTransform MyTermsTable;

	public AgeTransform HisTermsTable;

	/// <summary>
	/// When false, Refresh never touches the placeholder tables, and the scroll height is measured
	/// from the terms tables only.
	/// </summary>
	public bool DisplayPlaceholders;

	public Transform PlaceholderTermLinePrefab;

	public AgeTransform MyPlaceholderTermsTable;

	public AgeTransform HisPlaceholderTermsTable;

	private GameObject client;

	private IGameEntity contextEntity;

	/// <summary>
	/// Rebuilt on every Refresh by UpdateContextualInfos. It stays empty unless the selected
	/// contextual term requires dynamic contexts, so the loops over it never read
	/// SelectedDynamicContexts in other cases.
	/// </summary>
	private List<ContextualDiplomaticTermDynamicEffect> availableDynamicEffects = new List<ContextualDiplomaticTermDynamicEffect>();

	private List<ContextualDiplomaticTermDynamicEffectContext> availableDynamicContextCache = new List<ContextualDiplomaticTermDynamicEffectContext>();

	private List<GuiElement> myPlaceholderCache = new List<GuiElement>();

	private List<GuiElement> hisPlaceholderCache = new List<GuiElement>();

	public GuiEmpire MyGuiEmpire { get; private set; }

	public GuiEmpire HisGuiEmpire { get; private set; }

	public DiplomaticContract DiplomaticContract { get; private set; }

	public GuiContextualDiplomaticTerm SelectedGuiContextualDiplomaticTerm { get; set; }

	/// <summary>
	/// Keyed by dynamic effect name. An effect with an entry is shown as a chosen term; an effect
	/// without one can only appear as a placeholder. It must be non-null whenever the selected
	/// contextual term requires dynamic contexts, because the lookups here do not check for null.
	/// </summary>
	public Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> SelectedDynamicContexts { get; set; }

	public bool IsInteractive { get; set; }

	/// <summary>
	/// Any previous contextual selection is cleared, so a fresh bind starts from the contract's own
	/// terms.
	/// </summary>
	public void Bind(GameObject client, GuiEmpire myGuiEmpire, GuiEmpire hisGuiEmpire, DiplomaticContract diplomaticContract, bool interactive = true)
	{
		this.client = client;
		MyGuiEmpire = myGuiEmpire;
		HisGuiEmpire = hisGuiEmpire;
		DiplomaticContract = diplomaticContract;
		IsInteractive = interactive;
		SelectedGuiContextualDiplomaticTerm = null;
		Show();
	}

	/// <summary>
	/// Every TermLine anywhere under the panel is unbound before hiding, not only those in one
	/// table.
	/// </summary>
	public void Unbind()
	{
		SelectedGuiContextualDiplomaticTerm = null;
		DiplomaticContract = null;
		MyGuiEmpire = null;
		HisGuiEmpire = null;
		TermLine[] termLines = GetComponentsInChildren<TermLine>();
		foreach (TermLine termLine in termLines)
		{
			termLine.Unbind();
		}
		Hide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (DiplomaticContract == null)
		{
			return;
		}
		// UpdateContextualInfos must run first because the table builders read the effects and
		// context entity it sets. The shared table must be rebuilt before the side tables, which
		// position themselves under its new height.
		UpdateContextualInfos();
		RefreshBilateralTermsTable();
		RefreshUnilateralTermsTable(MyTermsTable, MyGuiEmpire.Empire, DiplomaticTerm.ApplicationMethod.ProviderOnly, displayContextualTerm: true);
		RefreshUnilateralTermsTable(HisTermsTable, HisGuiEmpire.Empire, DiplomaticTerm.ApplicationMethod.ReceiverOnly, displayContextualTerm: false);
		if (DisplayPlaceholders)
		{
			if (SelectedGuiContextualDiplomaticTerm != null && SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.RequiresDynamicContexts)
			{
				myPlaceholderCache.Clear();
				hisPlaceholderCache.Clear();
				// Effects that already have a chosen context are skipped. The rest are split by
				// side, and effects with any other application method get no placeholder.
				for (int i = 0; i < availableDynamicEffects.Count; i++)
				{
					ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = availableDynamicEffects[i];
					if (contextualDiplomaticTermDynamicEffect == null || SelectedDynamicContexts.ContainsKey(contextualDiplomaticTermDynamicEffect.Name))
					{
						continue;
					}
					if (contextualDiplomaticTermDynamicEffect.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ProviderOnly)
					{
						myPlaceholderCache.Add(Gui.GetGuiElement(contextualDiplomaticTermDynamicEffect.Name));
					}
					else if (contextualDiplomaticTermDynamicEffect.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ReceiverOnly)
					{
						hisPlaceholderCache.Add(Gui.GetGuiElement(contextualDiplomaticTermDynamicEffect.Name));
					}
				}
				RefreshPlaceholderTable(MyPlaceholderTermsTable, myPlaceholderCache, MyTermsTable);
				RefreshPlaceholderTable(HisPlaceholderTermsTable, hisPlaceholderCache, HisTermsTable);
			}
			else
			{
				// Collapsing both tables to zero height and hiding them makes the bottom
				// calculation below fall back to the terms tables.
				MyPlaceholderTermsTable.Height = 0f;
				MyPlaceholderTermsTable.Visible = false;
				HisPlaceholderTermsTable.Height = 0f;
				HisPlaceholderTermsTable.Visible = false;
			}
		}
		// Each column ends at its placeholder table when that table is shown, otherwise at its
		// terms table. Example: shared height 120; my terms at Y 130 with height 80 give 210; his
		// placeholders at Y 100 with height 50 give 150; the virtual height is 210.
		float myTermsBottom = ((!DisplayPlaceholders || !MyPlaceholderTermsTable.Visible) ? (MyTermsTable.Y + MyTermsTable.Height) : (MyPlaceholderTermsTable.Y + MyPlaceholderTermsTable.Height));
		float hisTermsBottom = ((!DisplayPlaceholders || !HisPlaceholderTermsTable.Visible) ? (HisTermsTable.Y + HisTermsTable.Height) : (HisPlaceholderTermsTable.Y + HisPlaceholderTermsTable.Height));
		TermsScrollView.VirtualArea.Height = Mathf.Max(SymmetricalTermsTable.Height, myTermsBottom, hisTermsBottom);
	}

	/// <summary>
	/// contextEntity is reset and the effect list cleared on each call, so nothing from a previous
	/// selection carries over.
	/// </summary>
	private void UpdateContextualInfos()
	{
		contextEntity = null;
		availableDynamicEffects.Clear();
		if (SelectedGuiContextualDiplomaticTerm == null || !SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.RequiresDynamicContexts)
		{
			return;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Gui.AssertNotNull(gameEntityRepositoryService);
		// An invalid GUID leaves contextEntity null without logging. A valid GUID that is not
		// found logs an error and continues with a null entity.
		if (SelectedGuiContextualDiplomaticTerm.ContextGUID.IsValid && !gameEntityRepositoryService.TryGetValue(SelectedGuiContextualDiplomaticTerm.ContextGUID, out contextEntity))
		{
			Gui.LogError("Could not retrieve entity #{0}", SelectedGuiContextualDiplomaticTerm.ContextGUID);
		}
		// Dynamic effects are gathered from every choice, in choice order and then effect order.
		// Effects that are not dynamic are skipped.
		for (int i = 0; i < SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.Choices.Length; i++)
		{
			ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.Choices[i];
			for (int j = 0; j < contextualDiplomaticTermChoice.Effects.Length; j++)
			{
				ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = contextualDiplomaticTermChoice.Effects[j] as ContextualDiplomaticTermDynamicEffect;
				if (contextualDiplomaticTermDynamicEffect != null)
				{
					availableDynamicEffects.Add(contextualDiplomaticTermDynamicEffect);
				}
			}
		}
	}

	private void RefreshBilateralTermsTable()
	{
		// Existing lines are unbound first, so the rows reused by ReserveChildren are rebound
		// cleanly by RefreshChildrenIList.
		for (int lineIndex = 0; lineIndex < SymmetricalTermsTable.Children.Count; lineIndex++)
		{
            SymmetricalTermsTable.Children[lineIndex].GetComponent<TermLine>().Unbind();
		}
		List<IGuiDiplomaticTerm> symmetricalTerms = new List<IGuiDiplomaticTerm>();
		// A selected contextual term replaces all of the contract's symmetrical terms in this
		// table.
		if (SelectedGuiContextualDiplomaticTerm != null)
		{
			symmetricalTerms.Add(SelectedGuiContextualDiplomaticTerm);
		}
		else
		{
			for (int i = 0; i < DiplomaticContract.Options[DiplomaticContract.SelectedOptionIndex].Terms.Count; i++)
			{
				DiplomaticTerm diplomaticTerm = DiplomaticContract.Options[DiplomaticContract.SelectedOptionIndex].Terms[i];
				if (diplomaticTerm.Definition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical)
				{
					symmetricalTerms.Add(new GuiDiplomaticTerm(diplomaticTerm));
				}
			}
		}
		// The height is reset before arranging. The side tables and placeholder tables read a
		// height of 0 as meaning the shared table is empty.
		SymmetricalTermsTable.Height = 0f;
		SymmetricalTermsTable.ReserveChildren(symmetricalTerms.Count, ContributionTermLinePrefab, "ContributionTermLine");
		SymmetricalTermsTable.RefreshChildrenIList(symmetricalTerms, RefreshTermLine);
		SymmetricalTermsTable.ArrangeChildren();
	}

	private void RefreshUnilateralTermsTable(AgeTransform termsTable, Empire empireWhichProvides, DiplomaticTerm.ApplicationMethod applicationMethod, bool displayContextualTerm = false)
	{
		for (int lineIndex = 0; lineIndex < termsTable.Children.Count; lineIndex++)
		{
            termsTable.Children[lineIndex].GetComponent<TermLine>().Unbind();
		}
		List<IGuiDiplomaticTerm> contributionTerms = new List<IGuiDiplomaticTerm>();
		if (SelectedGuiContextualDiplomaticTerm == null)
		{
			for (int i = 0; i < DiplomaticContract.Options[DiplomaticContract.SelectedOptionIndex].Terms.Count; i++)
			{
				DiplomaticTerm diplomaticTerm = DiplomaticContract.Options[DiplomaticContract.SelectedOptionIndex].Terms[i];
				// Without a selection, terms are split by providing empire. applicationMethod is
				// not consulted here; it filters only the contextual path below.
				if (diplomaticTerm.Definition.ApplicationMethod != DiplomaticTerm.ApplicationMethod.Symmetrical && diplomaticTerm.EmpireWhichProvides == empireWhichProvides)
				{
					contributionTerms.Add(new GuiDiplomaticTerm(diplomaticTerm));
				}
			}
		}
		else
		{
			for (int j = 0; j < availableDynamicEffects.Count; j++)
			{
				ContextualDiplomaticTermDynamicEffect contextualDiplomaticTermDynamicEffect = availableDynamicEffects[j];
				// An effect is shown only if it has a chosen context and applies to this side.
				if (contextualDiplomaticTermDynamicEffect == null || !SelectedDynamicContexts.ContainsKey(contextualDiplomaticTermDynamicEffect.Name) || contextualDiplomaticTermDynamicEffect.ApplicationMethod != applicationMethod)
				{
					continue;
				}
				// The cache is cleared so each effect fills it from empty.
				availableDynamicContextCache.Clear();
				ContextualDiplomaticTermDynamicEffectContext contextualDiplomaticTermDynamicEffectContext = SelectedDynamicContexts[contextualDiplomaticTermDynamicEffect.Name];
				contextualDiplomaticTermDynamicEffect.FillAvailableDynamicContexts(MyGuiEmpire.Empire, HisGuiEmpire.Empire, HisGuiEmpire.Index == Gui.PlayerEmpire.Index, availableDynamicContextCache);
				// The effect variant shown is the one at the chosen context's EffectIndex.
				GuiContextualDynamicTerm item = new GuiContextualDynamicTerm(contextualDiplomaticTermDynamicEffect.Effects[contextualDiplomaticTermDynamicEffectContext.EffectIndex], contextualDiplomaticTermDynamicEffect, MyGuiEmpire.Empire, HisGuiEmpire.Empire, contextualDiplomaticTermDynamicEffectContext, contextEntity);
				// When the chosen context carries a DiplomaticTerm, the line is built from that
				// term, with the dynamic term attached. Otherwise the dynamic term is listed
				// alone.
				if (contextualDiplomaticTermDynamicEffectContext.Parameter is DiplomaticTerm)
				{
					contributionTerms.Add(new GuiDiplomaticTerm((DiplomaticTerm)contextualDiplomaticTermDynamicEffectContext.Parameter, item));
				}
				else
				{
					contributionTerms.Add(item);
				}
			}
		}
		termsTable.Height = 0f;
		termsTable.ReserveChildren(contributionTerms.Count, ContributionTermLinePrefab, "ContributionTermLine");
		termsTable.RefreshChildrenIList(contributionTerms, RefreshTermLine);
		termsTable.ArrangeChildren();
		// With an empty shared table, this column starts at the top. Otherwise it starts below the
		// shared table, plus its own top offset.
		if (SymmetricalTermsTable.Height == 0f)
		{
			termsTable.Y = 0f;
		}
		else
		{
			termsTable.Y = SymmetricalTermsTable.Height + termsTable.PixelOffsetTop;
		}
	}

	private void RefreshPlaceholderTable(AgeTransform table, List<GuiElement> list, AgeTransform associateTermsTable)
	{
		table.Visible = true;
		table.Height = 0f;
		table.ReserveChildren(list.Count, PlaceholderTermLinePrefab, "PlaceholderTermLine");
		table.RefreshChildrenIList(list, RefreshPlaceholderTermLine);
		table.ArrangeChildren();
		// If the matching terms table is empty, the placeholders sit directly under the shared
		// table instead.
		if (associateTermsTable.Height == 0f)
		{
			table.Y = SymmetricalTermsTable.Y + SymmetricalTermsTable.Height + table.PixelOffsetTop;
		}
		else
		{
			table.Y = associateTermsTable.Y + associateTermsTable.Height + table.PixelOffsetTop;
		}
	}

	private void RefreshTermLine(AgeTransform tableItem, IGuiDiplomaticTerm guiDiplomaticTerm, int index)
	{
		TermLine component = tableItem.GetComponent<TermLine>();
		if (component != null)
		{
            // The row's object is renamed after the term, so reused rows carry their current
            // term's name.
            tableItem.gameObject.name = "ContributionTermLine_" + guiDiplomaticTerm.Name;
			component.Bind(client, guiDiplomaticTerm, HisGuiEmpire.Empire.IsControlledByAI);
			// Hidden terms still get a bound line, but it is disabled.
			component.AgeTransform.Enable = !guiDiplomaticTerm.Hidden;
		}
	}

	private void RefreshPlaceholderTermLine(AgeTransform tableItem, GuiElement placeholderGuiElement, int index)
	{
		PlaceholderTermLine component = tableItem.GetComponent<PlaceholderTermLine>();
		if (component != null)
		{
            tableItem.gameObject.name = "PlaceholderTermLine_" + Gui.GetLocalizedTitle(placeholderGuiElement.Name);
			component.Bind(client, placeholderGuiElement);
		}
	}
}
