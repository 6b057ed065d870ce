/*
 * Shows a hero's skill trees as a ring of tree items and keeps it in step with the bound GuiHero.
 * Bind stores the hero, subscribes to its SkillsUpdated event and marks the panel dirty, and any
 * later skill change marks it dirty again. Refresh clears the stage list, rebuilds one child per
 * tree, enables or disables stages by spent points, runs a late pass over the same trees, then
 * sizes the highlight rings. Load must run before Refresh, because the late pass uses the label
 * modifier that Load finds, and Bind must run before Refresh because every step reads GuiHero.
 */
#define ENABLE_DIAGNOSTICS
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class SkillTreeBasePanel : GuiPanel
{
	public static readonly StaticString SkillTreePanelTitleLocalization = new StaticString("%HeroInspectionSkillTreeTitle");

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform SkillPointsGroup;

	public AgePrimitiveLabel SkillPointsLabel;

	public AgeTransform SkillTreesTable;

	public Transform SkillTreePrefab;

	[HideInInspector]
	public List<HeroSkillTreeStageItem> SortedStageItems = new List<HeroSkillTreeStageItem>();

	public bool AllowsChanges { get; private set; }

	public GuiHero GuiHero { get; private set; }

	public int TotalPointsSpent { get; protected set; }

	/// <summary>
	/// Each entry is sized in Refresh to a stage border whose radius is larger than that of every
	/// earlier stage in the list; registered entries are unregistered in Unbind.
	/// </summary>
	public GuiHighlightBaseTarget[] StageHighlights;

	/// <summary>
	/// Stays null if no modifier set on the label starts with an Append item.
	/// </summary>
	private AgeModifierSet skillPointsLabelModifier;

	public override void Load()
	{
		base.Load();
		AgeModifierSet[] ageModifierSets = SkillPointsLabel.AgeTransform.AgeModifierSets;
		foreach (AgeModifierSet ageModifierSet in ageModifierSets)
		{
			// The first set whose first item appends is kept; later matches are ignored.
			if (ageModifierSet.ModifierItems != null && ageModifierSet.ModifierItems.Length > 0 && ageModifierSet.ModifierItems[0].ModifierMode == AgeModifierMode.Append)
			{
				skillPointsLabelModifier = ageModifierSet;
				break;
			}
		}
	}

	/// <summary>
	/// guiHero must not be null, but its Hero may be, in which case no event is subscribed. With
	/// allowChanges false the tree table is disabled, the points group is hidden and a read-only
	/// suffix is added to the title.
	/// </summary>
	public virtual void Bind(GuiHero guiHero, bool allowChanges = true)
	{
		GuiHero = guiHero;
		if (GuiHero.Hero != null)
		{
			GuiHero.Hero.SkillsUpdated += Hero_OnSkillsUpdated;
		}
		AllowsChanges = allowChanges;
		SkillTreesTable.Enable = allowChanges;
		SkillPointsGroup.Visible = allowChanges;
		TitleLabel.Text = Gui.Localize(SkillTreePanelTitleLocalization);
		if (!AllowsChanges)
		{
			TitleLabel.Text += " (" + Gui.Localize(ShipDesignModalWindow.ReadOnlyLocalization) + ")";
		}
		base.Dirty = true;
	}

	/// <summary>
	/// Removes the handler Bind added so that a later Bind does not subscribe twice; highlights are
	/// unregistered even when no hero was bound.
	/// </summary>
	public virtual void Unbind()
	{
		if (GuiHero != null)
		{
			if (GuiHero.Hero != null)
			{
				GuiHero.Hero.SkillsUpdated -= Hero_OnSkillsUpdated;
			}
			GuiHero = null;
		}
		if (StageHighlights == null)
		{
			return;
		}
		for (int i = 0; i < StageHighlights.Length; i++)
		{
			if (StageHighlights[i] != null && StageHighlights[i].IsRegistered)
			{
				StageHighlights[i].Unregister();
			}
		}
	}

	public void RegisterStageItem(HeroSkillTreeStageItem stageItem)
	{
		SortedStageItems.Add(stageItem);
	}

	public virtual int GetTotalSkillLevel(HeroSkillDefinition definition)
	{
		return GuiHero.GetHeroSkillLevel(definition);
	}

	public virtual int GetAvailableSkillPointsCount()
	{
		return GuiHero.AvailableSkillPoints;
	}

	protected override void Refresh()
	{
		base.Refresh();
		RefreshSkillTrees();
		CountPointsAndEnableStages();
		LateRefreshSkillTrees();
		if (StageHighlights == null)
		{
			return;
		}
		// Example with radii 1.0, 1.0, 1.5, 2.0 and two highlights: highlight 0 takes stage 0
		// (1.0), stage 1 is skipped as not larger, highlight 1 takes stage 2 (1.5), and the loop
		// stops once the highlights run out.
		float largestRadius = float.MinValue;
		int highlightIndex = 0;
		int stageIndex = 0;
		while (stageIndex < SortedStageItems.Count && highlightIndex < StageHighlights.Length)
		{
			HeroSkillTreeStageItem heroSkillTreeStageItem = SortedStageItems[stageIndex];
			if (heroSkillTreeStageItem.Border.Radius > largestRadius)
			{
				largestRadius = heroSkillTreeStageItem.Border.Radius;
				GuiHighlightBaseTarget guiHighlightBaseTarget = StageHighlights[highlightIndex];
				// The radius scales the border's own size, so the highlight grows with its ring.
				guiHighlightBaseTarget.AgeTransform.Width = largestRadius * heroSkillTreeStageItem.Border.AgeTransform.Width;
				guiHighlightBaseTarget.AgeTransform.Height = largestRadius * heroSkillTreeStageItem.Border.AgeTransform.Height;
				guiHighlightBaseTarget.AgeTransform.CenterOnParentHorizontally();
				guiHighlightBaseTarget.AgeTransform.CenterOnParentVertically();
				highlightIndex++;
			}
			stageIndex++;
		}
	}

	protected virtual void RefreshSkillTrees()
	{
		SortedStageItems.Clear();
		// Children are reserved first so the table holds one item per tree before each is bound.
		SkillTreesTable.ReserveChildren(GuiHero.GetSkillTrees().Length, SkillTreePrefab, "SkillTreeItem");
		SkillTreesTable.RefreshChildrenArray(GuiHero.GetSkillTrees(), BindSkillTree);
	}

	/// <summary>
	/// A stage is enabled when its RequiredLevel is at most the spent points; with 5 spent, a stage
	/// requiring 6 is disabled.
	/// </summary>
	protected virtual void CountPointsAndEnableStages()
	{
		int spentSkillPoints = GuiHero.SpentSkillPoints;
		for (int i = 0; i < SortedStageItems.Count; i++)
		{
			HeroSkillTreeStageItem heroSkillTreeStageItem = SortedStageItems[i];
			if (heroSkillTreeStageItem.SkillTreeStage.RequiredLevel > spentSkillPoints)
			{
				heroSkillTreeStageItem.Disable();
			}
			else
			{
				heroSkillTreeStageItem.Enable();
			}
		}
		TotalPointsSpent = spentSkillPoints;
	}

	protected virtual void Hero_OnSkillsUpdated(object sender, CollectionChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void LateRefreshSkillTrees()
	{
		int availableSkillPointsCount = GetAvailableSkillPointsCount();
		SkillPointsLabel.Text = availableSkillPointsCount.ToString();
		if (availableSkillPointsCount > 0)
		{
			skillPointsLabelModifier.StartModifiers(true);
		}
		else
		{
			skillPointsLabelModifier.ResetModifiers(false, true);
		}
		SkillTreesTable.RefreshChildrenArray(GuiHero.GetSkillTrees(), LateRefreshSkillTree);
	}

	private void BindSkillTree(AgeTransform tableItem, HeroSkillTreeDefinition skillTree, int index)
	{
		HeroSkillTreeItem component = tableItem.GetComponent<HeroSkillTreeItem>();
		if (component != null)
		{
			int treeCount = GuiHero.GetSkillTrees().Length;
			// With 4 trees each slice is 90°, so tree 0 spans -45° to 45° and tree 1 spans 45° to
			// 135°, each slice centred on index times the slice.
			float sliceAngle = 360f / treeCount;
			float startAngle = (index - 0.5f) * sliceAngle;
			component.Bind(skillTree, GuiHero, startAngle, startAngle + sliceAngle, this);
			component.Refresh();
		}
	}

	/// <summary>
	/// A second pass over the same children that runs after stages have been enabled or disabled.
	/// </summary>
	private void LateRefreshSkillTree(AgeTransform tableItem, HeroSkillTreeDefinition skillTree, int index)
	{
		HeroSkillTreeItem component = tableItem.GetComponent<HeroSkillTreeItem>();
		if (component != null)
		{
			component.LateRefresh();
		}
	}
}
