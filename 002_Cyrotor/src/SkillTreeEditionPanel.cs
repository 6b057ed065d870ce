/*
 * Turns the skill-tree panel into an editor that queues skill level-ups before they are committed.
 * Each click adds one entry per level to leveledUpSkillDefinitions. Those entries count as pending
 * levels on top of the hero's own levels, are subtracted from the available points and are shown
 * on a preview copy of the hero, whose effects fill the effects table. ApplySkills posts one
 * unlock order per distinct queued skill. Refresh also draws the lines between skills and the
 * skills they require, the stage level labels and the assignment. Stage gating is overridden so
 * that a stage opens only with enough points from lower stages, and queued levels in locked stages
 * are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SkillTreeEditionPanel : SkillTreeBasePanel
{
	public AgePrimitiveLabel[] StageLevelLabels;

	public AgeTransform SkillEffectsTable;

	public Transform SkillEffectPrefab;

	public AgeTransform TreeCompletionLinesTable;

	public Transform TreeCompletionLinePrefab;

	public AgeTransform RequiredSkillLinesTable;

	public Transform RequiredSkillLinePrefab;

	public AgeTransform StartingSkillItemsTable;

	public Transform StartingSkillItemPrefab;

	public AgeTransform TooltipAnchor;

	public HeroMasteryPanel HeroMasteryPanel;

	public AgePrimitiveLabel AssignmentLabel;

	public AgePrimitiveImage AssignmentIcon;

	public AgeTooltip AssignmentTooltip;

	/// <summary>
	/// Set when queued levels are removed or the hero is rebound, so Refresh rebuilds the preview
	/// from scratch; adding a level updates the preview directly in OnSkillCb instead.
	/// </summary>
	private bool heroPreviewDirty;

	/// <summary>
	/// Holds one entry per queued level, so duplicates mean several levels: [A, A, B] gives A two
	/// pending levels and B one, and takes 3 from the available points.
	/// </summary>
	private List<HeroSkillDefinition> leveledUpSkillDefinitions = new List<HeroSkillDefinition>();

	/// <summary>
	/// Refilled through RegisterRequiringSkillItem while base.Refresh rebinds the trees.
	/// </summary>
	private List<HeroSkillTreeSkillItem> skillItemWithRequiredSkills = new List<HeroSkillTreeSkillItem>();

	/// <summary>
	/// A scratch Hero that RefreshHeroSkillsPreview resets from the bound hero before applying the
	/// queue.
	/// </summary>
	private Hero heroPreview = new Hero();

	public bool IsSkillsModified
	{
		get
		{
			return Enumerable.Count(leveledUpSkillDefinitions) > 0;
		}
	}

	public event EventHandler OnSkillsModified;

	public override void Bind(GuiHero guiHero, bool allowChanges = true)
	{
		// Queued levels belong to the previously bound hero, so they are cleared here.
		base.Bind(guiHero, allowChanges);
		heroPreviewDirty = true;
		leveledUpSkillDefinitions.Clear();
		HeroMasteryPanel.Bind(guiHero);
		HeroMasteryPanel.Refresh();
	}

	public override void Unbind()
	{
		HeroMasteryPanel.Unbind();
		base.Unbind();
	}

	/// <summary>
	/// Posts one order per distinct skill, with its total level (own plus pending) as the target.
	/// The queue is not cleared here; Hero_OnSkillsUpdated removes a skill's entries when the hero
	/// reports a change for it.
	/// </summary>
	public void ApplySkills()
	{
		foreach (HeroSkillDefinition item in Enumerable.Distinct(leveledUpSkillDefinitions))
		{
			Gui.AssertNotNull(GuiHero.Hero);
			Hero hero = GuiHero.Hero;
			OrderUnlockHeroSkill orderUnlockHeroSkill = new OrderUnlockHeroSkill(hero.Empire.Index, hero, item, GetTotalSkillLevel(item), GodGalaxyCursor.IsGuiInGodMode(), false);
			Gui.GetActivePlayerController().PostOrder(orderUnlockHeroSkill);
		}
	}

	public void ResetSkills()
	{
		leveledUpSkillDefinitions.Clear();
		heroPreviewDirty = true;
		base.Dirty = true;
	}

	public void RegisterRequiringSkillItem(HeroSkillTreeSkillItem skillItem)
	{
		skillItemWithRequiredSkills.Add(skillItem);
	}

	/// <summary>
	/// Levels are indices into SkillLevels, with -1 meaning not unlocked: own level -1 plus 2
	/// pending gives 1.
	/// </summary>
	public override int GetTotalSkillLevel(HeroSkillDefinition definition)
	{
		return GuiHero.GetHeroSkillLevel(definition) + GetPendingLevels(definition);
	}

	/// <summary>
	/// The Contains check skips the counting scan for skills with nothing queued.
	/// </summary>
	public int GetPendingLevels(HeroSkillDefinition definition)
	{
		int pendingLevels = 0;
		if (leveledUpSkillDefinitions.Contains(definition))
		{
			for (int i = 0; i < leveledUpSkillDefinitions.Count; i++)
			{
				if (leveledUpSkillDefinitions[i] == definition)
				{
					pendingLevels++;
				}
			}
		}
		return pendingLevels;
	}

	public override int GetAvailableSkillPointsCount()
	{
		// 5 available points with 3 queued entries leaves 2.
		return base.GetAvailableSkillPointsCount() - leveledUpSkillDefinitions.Count;
	}

	public HeroSkillDefinition.HeroSkillLevelDefinition GetCurrentSkillLevelFromDefinition(HeroSkillDefinition definition)
	{
		int totalSkillLevel = GetTotalSkillLevel(definition);
		if (totalSkillLevel == -1)
		{
			return null;
		}
		Game.Assert(totalSkillLevel < definition.SkillLevels.Length);
		return definition.SkillLevels[totalSkillLevel];
	}

	/// <summary>
	/// With 3 levels and a total of 2, the next index is 3, so null is returned and the skill is
	/// treated as maxed.
	/// </summary>
	public HeroSkillDefinition.HeroSkillLevelDefinition GetNextSkillLevelFromDefinition(HeroSkillDefinition definition)
	{
		int nextLevel = GetTotalSkillLevel(definition) + 1;
		if (nextLevel >= definition.SkillLevels.Length)
		{
			return null;
		}
		return definition.SkillLevels[nextLevel];
	}

	/// <summary>
	/// Removes every queued level of the skill, not just one, and raises OnSkillsModified only if
	/// something was removed.
	/// </summary>
	public bool UnlevelSkillDefinition(HeroSkillDefinition definition)
	{
		bool result = false;
		while (leveledUpSkillDefinitions.Contains(definition))
		{
			leveledUpSkillDefinitions.Remove(definition);
			result = true;
		}
		if (result && this.OnSkillsModified != null)
		{
			this.OnSkillsModified(this, new EventArgs());
		}
		return result;
	}

	protected override void OnBeginShow(bool instant)
	{
		// Starting skills are rebuilt only when the panel is shown, not on every Refresh.
		base.OnBeginShow(instant);
		base.Dirty = true;
		RefreshStartingSkills();
	}

	protected override void Refresh()
	{
		// Cleared before base.Refresh because binding the trees registers the requiring items
		// again.
		skillItemWithRequiredSkills.Clear();
		base.Refresh();
		RefreshLevelLabels();
		RefreshRequiredSkills();
		if (heroPreviewDirty)
		{
			RefreshHeroSkillsPreview();
			heroPreviewDirty = false;
		}
		RefreshAssignment();
		RefreshEffects();
	}

	/// <summary>
	/// Groups are runs of adjacent sorted stages with equal RequiredLevel. A stage opens only if
	/// the points from earlier groups reach its requirement. A skill is worth its total level + 1,
	/// so a locked skill (-1) adds 0 and each skill counts once across stages. Example: two stages
	/// requiring 0 hold skills at levels 0 and 1, giving 1 + 2 = 3 points, so a stage requiring 3
	/// opens; with only 2 points it fails. After a failure, that stage and every later one are
	/// disabled, and queued levels of their skills not already counted are dropped.
	/// </summary>
	protected override void CountPointsAndEnableStages()
	{
		SortedStageItems.Sort();
		List<HeroSkillDefinition> countedSkills = new List<HeroSkillDefinition>();
		List<HeroSkillDefinition> currentGroupSkills = new List<HeroSkillDefinition>();
		int currentRequiredLevel = 0;
		int pointsFromEarlierGroups = 0;
		int currentGroupPoints = 0;
		bool stageFailed = false;
		for (int i = 0; i < SortedStageItems.Count; i++)
		{
			HeroSkillTreeStageItem heroSkillTreeStageItem = SortedStageItems[i];
			int requiredLevel = heroSkillTreeStageItem.SkillTreeStage.RequiredLevel;
			if (stageFailed)
			{
				heroSkillTreeStageItem.Disable();
				for (int j = 0; j < leveledUpSkillDefinitions.Count; j++)
				{
					HeroSkillDefinition heroSkillDefinition = leveledUpSkillDefinitions[j];
					if (heroSkillTreeStageItem.SkillItemDefinitions.Contains(heroSkillDefinition) && !countedSkills.Contains(heroSkillDefinition))
					{
						UnlevelSkillDefinition(heroSkillDefinition);
						base.Dirty = true;
					}
				}
				continue;
			}
			if (requiredLevel != currentRequiredLevel)
			{
				pointsFromEarlierGroups += currentGroupPoints;
				currentGroupPoints = 0;
				countedSkills.AddRange(currentGroupSkills);
				currentGroupSkills.Clear();
				currentRequiredLevel = requiredLevel;
			}
			// Points from the stage's own group do not count toward its own requirement.
			if (pointsFromEarlierGroups < heroSkillTreeStageItem.SkillTreeStage.RequiredLevel)
			{
				stageFailed = true;
				heroSkillTreeStageItem.Disable();
				for (int k = 0; k < leveledUpSkillDefinitions.Count; k++)
				{
					HeroSkillDefinition queuedSkillDefinition = leveledUpSkillDefinitions[k];
					if (heroSkillTreeStageItem.SkillItemDefinitions.Contains(queuedSkillDefinition) && !countedSkills.Contains(queuedSkillDefinition))
					{
						UnlevelSkillDefinition(queuedSkillDefinition);
						base.Dirty = true;
					}
				}
				continue;
			}
			heroSkillTreeStageItem.Enable();
			for (int l = 0; l < heroSkillTreeStageItem.SkillItemDefinitions.Count; l++)
			{
				HeroSkillDefinition stageSkillDefinition = heroSkillTreeStageItem.SkillItemDefinitions[l];
				// A skill that appears in several stages is counted only once.
				if (!countedSkills.Contains(stageSkillDefinition) && !currentGroupSkills.Contains(stageSkillDefinition))
				{
					currentGroupSkills.Add(stageSkillDefinition);
					currentGroupPoints += GetTotalSkillLevel(stageSkillDefinition) + 1;
				}
			}
		}
		TotalPointsSpent = pointsFromEarlierGroups + currentGroupPoints;
	}

	protected override void RefreshSkillTrees()
	{
		base.RefreshSkillTrees();
		TreeCompletionLinesTable.ReserveChildren(GuiHero.GetSkillTrees().Length, TreeCompletionLinePrefab, "SkillTreeCompletionLine");
		TreeCompletionLinesTable.RefreshChildrenArray(GuiHero.GetSkillTrees(), BindCompletionLine);
	}

	/// <summary>
	/// The event carries the changed HeroSkill. Its queued levels are dropped because the hero's
	/// own level now includes them, so keeping them would count them twice.
	/// </summary>
	protected override void Hero_OnSkillsUpdated(object sender, CollectionChangeEventArgs e)
	{
		base.Hero_OnSkillsUpdated(sender, e);
		HeroSkill heroSkill = e.Element as HeroSkill;
		UnlevelSkillDefinition(heroSkill.Definition);
	}

	/// <summary>
	/// One line is reserved per requirement across all registered items. The lines are walked in
	/// order, and the loop moves to the next item once the current item's requirements are used up.
	/// </summary>
	private void RefreshRequiredSkills()
	{
		int lineCount = 0;
		for (int i = 0; i < skillItemWithRequiredSkills.Count; i++)
		{
			lineCount += skillItemWithRequiredSkills[i].HeroSkillTreeSkill.RequiredSkills.Length;
		}
		RequiredSkillLinesTable.ReserveChildren(lineCount, RequiredSkillLinePrefab, "RequiredSkillLine");
		if (lineCount <= 0)
		{
			return;
		}
		HeroSkillTreeSkillItem[] skillItems = GetComponentsInChildren<HeroSkillTreeSkillItem>();
		HeroSkillTreeSkillItem heroSkillTreeSkillItem = skillItemWithRequiredSkills[0];
		int itemIndex = 0;
		int requirementIndex = 0;
		GuiLine[] lines = RequiredSkillLinesTable.GetComponentsInChildren<GuiLine>();
		for (int j = 0; j < lines.Length; j++)
		{
			if (requirementIndex >= heroSkillTreeSkillItem.HeroSkillTreeSkill.RequiredSkills.Length)
			{
				itemIndex++;
				heroSkillTreeSkillItem = skillItemWithRequiredSkills[itemIndex];
				requirementIndex = 0;
			}
			HeroSkillDefinition requiredSkillDefinition = heroSkillTreeSkillItem.HeroSkillTreeSkill.RequiredSkills[requirementIndex];
			// The target item is matched by skill name among every skill item in the panel, and
			// the line is hidden if none matches.
			HeroSkillTreeSkillItem requiredSkillItem = Enumerable.FirstOrDefault(skillItems, (HeroSkillTreeSkillItem match) => match.HeroSkillDefinition.Name == requiredSkillDefinition.Name);
			GuiLine requiredSkillLine = lines[j];
			if (requiredSkillItem != null)
			{
				requiredSkillLine.Link(heroSkillTreeSkillItem.AgeTransform, requiredSkillItem.AgeTransform, 0f, 0f);
				requiredSkillLine.AgeTransform.Visible = true;
				requiredSkillLine.Refresh();
				// The toggle is on when the required skill is unlocked or has a level queued.
				requiredSkillLine.GetComponent<AgeControlToggle>().State = GetTotalSkillLevel(requiredSkillDefinition) > -1;
			}
			else
			{
				requiredSkillLine.AgeTransform.Visible = false;
			}
			requirementIndex++;
		}
	}

	/// <summary>
	/// Every label uses the stage requirements of the first tree; with 3 stages and 4 labels, the
	/// fourth label is hidden.
	/// </summary>
	private void RefreshLevelLabels()
	{
		HeroSkillTreeDefinition[] skillTrees = GuiHero.GetSkillTrees();
		if (skillTrees != null && skillTrees.Length > 0)
		{
			for (int i = 0; i < StageLevelLabels.Length; i++)
			{
				if (skillTrees[0].Stages.Length > i)
				{
					StageLevelLabels[i].Visible = true;
					StageLevelLabels[i].Text = Gui.Localize("%SkillTreeStageLevelTitle") + skillTrees[0].Stages[i].RequiredLevel;
				}
				else
				{
					StageLevelLabels[i].Visible = false;
				}
			}
		}
	}

	private void RefreshAssignment()
	{
		AssignmentLabel.Text = GuiHero.AssignmentName;
		GuiElement assignmentGuiElement = GuiHero.AssignmentGuiElement;
		if (assignmentGuiElement != null)
		{
			AssignmentIcon.Image = Gui.GetTexture(assignmentGuiElement, Gui.ImageSize.Small, null);
			if (AssignmentTooltip != null)
			{
				AssignmentTooltip.Content = assignmentGuiElement.Description;
			}
		}
	}

	private void RefreshEffects()
	{
		// Effects come from the preview hero, so they include queued levels.
		List<DescriptorEffectSet> descriptorSet = heroPreview.GetDescriptorSet(PanelFeatureEffectsSets.EffectSet.Hero);
		SkillEffectsTable.ReserveChildren(descriptorSet.Count, SkillEffectPrefab, "SkillEffectItem");
		SkillEffectsTable.RefreshChildrenArray(descriptorSet.ToArray(), BindEffectSets);
		SkillEffectsTable.ArrangeChildren(false);
	}

	private void RefreshStartingSkills()
	{
		List<HeroSkillDefinition> defaultUnlockedSkills = GuiHero.HeroDefinition.GetDefaultUnlockedSkills();
		StartingSkillItemsTable.ReserveChildren(defaultUnlockedSkills.Count, StartingSkillItemPrefab, "StartingSkillItem");
		StartingSkillItemsTable.RefreshChildrenIList(defaultUnlockedSkills, RefreshStartingSkillItem);
		StartingSkillItemsTable.ArrangeChildren(false);
	}

	private void BindEffectSets(AgeTransform tableItem, DescriptorEffectSet effectProvider, int index)
	{
		PanelFeatureEffectsSetsItem component = tableItem.GetComponent<PanelFeatureEffectsSetsItem>();
		if (component != null)
		{
			component.Bind(effectProvider);
		}
	}

	private void BindCompletionLine(AgeTransform tableItem, HeroSkillTreeDefinition skillTree, int index)
	{
		SkillTreeCompletionLine component = tableItem.GetComponent<SkillTreeCompletionLine>();
		if (component != null)
		{
			component.Refresh(GuiHero, skillTree);
		}
	}

	private void RefreshHeroSkillsPreview()
	{
		// Resets the preview to a copy of the hero, then unlocks each distinct queued skill at its
		// total level.
		GuiHero.InitializeCopy(heroPreview);
		IEnumerable<HeroSkillDefinition> enumerable = Enumerable.Distinct(leveledUpSkillDefinitions);
		foreach (HeroSkillDefinition item in enumerable)
		{
			heroPreview.UnlockSkill(item, GetTotalSkillLevel(item), false, false);
		}
	}

	private void RefreshStartingSkillItem(AgeTransform tableItem, HeroSkillDefinition skillDefinition, int index)
	{
		HeroSkillStartingSkillItem component = tableItem.GetComponent<HeroSkillStartingSkillItem>();
		if (component != null)
		{
			component.Bind(new GuiHeroSkill(skillDefinition, "HeroSkillTreeGeneric", this, true));
		}
	}

	/// <summary>
	/// If the skill has a next level and points remain, or god mode is on, one more level is queued
	/// and unlocked on the preview. Otherwise every queued level of the skill is removed and the
	/// preview is marked for a rebuild, so clicking a maxed skill clears its queue.
	/// OnSkillsModified is raised in both cases.
	/// </summary>
	private void OnSkillCb(HeroSkillDefinition definition)
	{
		if (GetNextSkillLevelFromDefinition(definition) != null && (GetAvailableSkillPointsCount() > 0 || GodGalaxyCursor.IsGuiInGodMode()))
		{
			leveledUpSkillDefinitions.Add(definition);
			heroPreview.UnlockSkill(definition, GetTotalSkillLevel(definition), true, false);
			Gui.PlaySound(1723907021u);
		}
		else
		{
			UnlevelSkillDefinition(definition);
			heroPreviewDirty = true;
			Gui.PlaySound(1698284942u);
		}
		base.Dirty = true;
		if (this.OnSkillsModified != null)
		{
			this.OnSkillsModified(this, new EventArgs());
		}
	}
}
