/*
 * Fills the information panel for an inspected empire. It shows how that empire stands with other
 * known major empires, its faction description and affinity, its active traits and, for AI
 * empires, its personalities. Both Bind overloads set the title and then call
 * BindToInspectedEmpire, which rebuilds every section and then re-arranges the content so the
 * scroll view matches the new layout.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class NegotiationEmpireInfoPanel : GuiPanel
{
	/// <summary>
	/// One row of the relations table: the empire the list is built for, a third empire, and the
	/// inspected empire's relation state with that third empire.
	/// </summary>
	private class EmpireAndRelationStateData
	{
		public EmpireAndRelationStateData(GuiEmpire watchingGuiEmpire, GuiEmpire otherGuiEmpire, DiplomaticRelationState diplomaticRelationState)
		{
			WatchingGuiEmpire = watchingGuiEmpire;
			OtherGuiEmpire = otherGuiEmpire;
			DiplomaticRelationState = diplomaticRelationState;
		}

		public GuiEmpire WatchingGuiEmpire { get; private set; }

		public GuiEmpire OtherGuiEmpire { get; private set; }

		public DiplomaticRelationState DiplomaticRelationState { get; private set; }
	}

	public Transform FactionTraitItemPrefab;

	public Transform PersonalityLinePrefab;

	public Transform DiplomaticRelationStateLinePrefab;

	public AgeTransform ContentTable;

	public AgeControlScrollView ContentScrollView;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform RelationsGroup;

	public AgeTransform RelationsTable;

	public AgeTransform RelationsSeparator;

	public AgePrimitiveLabel EmpireDescriptionLabel;

	public AgeTransform AffinityGroup;

	public AgePrimitiveLabel AffinityNameLabel;

	public AgePrimitiveLabel AffinityDescriptionLabel;

	public AgeTransform TraitsGroupTable;

	public AgeTransform TraitsTable;

	public AgeTransform PersonalitiesGroupSeparator;

	public AgeTransform PersonalitiesGroup;

	public AgeTransform PersonalitiesTable;

	private List<EmpireAndRelationStateData> empireAndRelationStateDatas = new List<EmpireAndRelationStateData>();

	public GuiEmpire WatchingGuiEmpire { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	/// <summary>
	/// The title is phrased relative to the watching empire, and setting one enables the relations
	/// section.
	/// </summary>
	public void Bind(GuiEmpire inspectedGuiEmpire, GuiEmpire watchingGuiEmpire)
	{
		WatchingGuiEmpire = watchingGuiEmpire;
		Gui.AssertNotNull(WatchingGuiEmpire);
		InspectedGuiEmpire = inspectedGuiEmpire;
		Gui.AssertNotNull(InspectedGuiEmpire);
		TitleLabel.Text = inspectedGuiEmpire.GetLeaderAndFaction(watchingGuiEmpire.Empire, false, true);
		BindToInspectedEmpire();
	}

	/// <summary>
	/// This overload does not assign WatchingGuiEmpire. The relations section depends on the value
	/// it already holds, which is null after Unbind. The title is phrased relative to the player's
	/// empire.
	/// </summary>
	public void Bind(GuiEmpire inspectedGuiEmpire)
	{
		InspectedGuiEmpire = inspectedGuiEmpire;
		Gui.AssertNotNull(InspectedGuiEmpire);
		TitleLabel.Text = inspectedGuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true);
		BindToInspectedEmpire();
	}

	public void Unbind()
	{
		WatchingGuiEmpire = null;
		InspectedGuiEmpire = null;
	}

	private void BindToInspectedEmpire()
	{
		Gui.AssertNotNull(InspectedGuiEmpire);
		// The relations section exists only if both the group and separator are assigned. It is
		// hidden first and shown only when at least one row is built.
		if (RelationsGroup != null && RelationsSeparator != null)
		{
			RelationsGroup.Visible = false;
			RelationsSeparator.Visible = false;
			if (WatchingGuiEmpire != null)
			{
				BuildEmpireAndRelationStateDatas();
				if (empireAndRelationStateDatas.Count > 0)
				{
					RelationsGroup.Visible = true;
					RelationsSeparator.Visible = true;
					RelationsTable.ReserveChildren(empireAndRelationStateDatas.Count, DiplomaticRelationStateLinePrefab, "RelationStateLine");
					RelationsTable.RefreshChildrenIList(empireAndRelationStateDatas, RefreshRelationLine);
					RelationsTable.ArrangeChildren();
					RelationsGroup.ArrangeChildren();
				}
			}
		}
		EmpireDescriptionLabel.Text = InspectedGuiEmpire.GuiFaction.Description;
		AffinityNameLabel.Text = Gui.GetLocalizedTitle(InspectedGuiEmpire.GuiFaction.Faction.Affinity.Name);
		AffinityDescriptionLabel.Text = Gui.GetLocalizedDescription(InspectedGuiEmpire.GuiFaction.Faction.Affinity.Name);
		AffinityGroup.ArrangeChildren();
		List<GuiFactionTrait> activeTraits = InspectedGuiEmpire.GetActiveTraits();
		TraitsTable.ReserveChildren(activeTraits.Count, FactionTraitItemPrefab, "TraitItem");
		TraitsTable.RefreshChildrenIList(activeTraits, RefreshFactionTraitItem);
		TraitsTable.ArrangeChildren();
		TraitsGroupTable.ArrangeChildren();
		// Personalities are listed only for AI-controlled empires. For other empires, the group
		// and its separator are hidden.
		if (InspectedGuiEmpire.Empire.IsControlledByAI)
		{
			PersonalitiesGroupSeparator.Visible = true;
			PersonalitiesGroup.Visible = true;
			PersonalitiesTable.ReserveChildren(InspectedGuiEmpire.Empire.Personalities.Count, PersonalityLinePrefab, "PersonalityLine");
			PersonalitiesTable.RefreshChildrenIList(InspectedGuiEmpire.Empire.Personalities, RefreshPersonalityLine);
			PersonalitiesTable.ArrangeChildren();
			PersonalitiesGroup.ArrangeChildren();
		}
		else
		{
			PersonalitiesGroupSeparator.Visible = false;
			PersonalitiesGroup.Visible = false;
		}
		// Content is arranged after every section has its final size. The scroll view is then told
		// to recompute its position from the new layout.
		ContentTable.ArrangeChildren();
		((AgeControl)(object)ContentScrollView).OnPositionRecomputed();
	}

	/// <summary>
	/// Lists every major empire other than the watching and inspected ones. An empire is listed
	/// only if the player's own relation with it exists and is not Unknown. Each row records the
	/// inspected empire's relation state with it.
	/// </summary>
	private void BuildEmpireAndRelationStateDatas()
	{
		empireAndRelationStateDatas.Clear();
		using (IEnumerator<MajorEmpire> majorEmpireEnumerator = Gui.Game.EnumerableMajorEmpires.GetEnumerator())
		{
			while (majorEmpireEnumerator.MoveNext())
			{
				Empire empire = majorEmpireEnumerator.Current;
				if (empire.Index == WatchingGuiEmpire.Index || empire.Index == InspectedGuiEmpire.Index)
				{
					continue;
				}
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
				// The filter uses the player's knowledge, not the watching empire's, to decide
				// which third empires are listed.
				DiplomaticRelationState relationStateWith = Gui.PlayerGuiEmpire.GetRelationStateWith(guiEmpire);
				if (relationStateWith == null || relationStateWith.Name == DiplomaticRelationState.Names.Major.Unknown)
				{
					continue;
				}
				DiplomaticRelationState inspectedRelationState = InspectedGuiEmpire.GetRelationStateWith(guiEmpire);
				empireAndRelationStateDatas.Add(new EmpireAndRelationStateData(WatchingGuiEmpire, guiEmpire, inspectedRelationState));
			}
		}
	}

	private void RefreshRelationLine(AgeTransform tableItem, EmpireAndRelationStateData empireAndRelationStateData, int index)
	{
		DiplomaticRelationStateLine component = tableItem.GetComponent<DiplomaticRelationStateLine>();
		if (component != null)
		{
			component.Refresh(empireAndRelationStateData.WatchingGuiEmpire, empireAndRelationStateData.OtherGuiEmpire, empireAndRelationStateData.DiplomaticRelationState);
		}
	}

	private void RefreshFactionTraitItem(AgeTransform tableItem, GuiFactionTrait factionTrait, int index)
	{
		GuiFaction.CommonRefreshFactionTrait(tableItem, factionTrait, index, base.AgeTransform);
	}

	/// <summary>
	/// The localization key is "Personality" followed by the personality string, so "X" becomes
	/// "PersonalityX". The key supplies both the title and the tooltip description.
	/// </summary>
	private void RefreshPersonalityLine(AgeTransform tableItem, string personality, int index)
	{
		ValueDuplet component = tableItem.GetComponent<ValueDuplet>();
		if (component != null)
		{
			string personalityKey = "Personality" + personality;
			component.Value.Text = Gui.GetLocalizedTitle(personalityKey);
			// The tooltip is filled only when the row has one.
			if (tableItem.AgeTooltip != null)
			{
				tableItem.AgeTooltip.Content = Gui.GetLocalizedDescription(personalityKey);
			}
		}
	}
}
