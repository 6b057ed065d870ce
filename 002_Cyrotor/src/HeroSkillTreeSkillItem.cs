/*
 * Skill node for the skill tree edition panel, adding a tree-coloured icon, one arc per skill
 * level and arcs that mark owned or selectable skills to the base binding. Bind requires the
 * parent to be a SkillTreeEditionPanel, builds the GuiHeroSkill used as tooltip target, and
 * registers the node with the panel when the skill has required skills. Refresh asks the panel for
 * pending and total levels. It disables the node when a required skill is missing or the hero
 * already has the last level, and colours each level arc. A click flips the toggle and forwards
 * the skill definition to the panel's OnSkillCb handler.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroSkillTreeSkillItem : HeroSkillTreeSkillItemBase
{
	public AgeTooltip Tooltip;

	public AgeControlToggle Toggle;

	public AgePrimitiveImage Icon;

	public AgePrimitiveArc OwnershipArc;

	public AgePrimitiveArc SelectionArc;

	public Transform LevelArcPrefab;

	public AgeTransform LevelArcContainer;

	public Color DisabledLevelArcColor;

	public Color PendingLevelArcColor;

	public Color BackgroundColor;

	private const float LevelAngleSpread = 40f;

	private const float LevelAngleJitter = 5f;

	public ExtendedGuiElement ExtendedGuiElement { get; set; }

	public Texture2D SkillTreeIcon { get; private set; }

	public StaticString SkillTreeCategoryLabel { get; private set; }

	public SkillTreeEditionPanel ParentWindow { get; private set; }

	public GuiHeroSkill GuiHeroSkill { get; private set; }

	public string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return string.Empty;
	}

	public Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.ExtendedGuiElement, size, null);
	}

	public override void Bind(HeroSkillTreeSkill heroSkillTreeSkill, GuiHero hero, SkillTreeBasePanel parentWindow, StaticString skillTreeName)
	{
		base.Bind(heroSkillTreeSkill, hero, parentWindow, skillTreeName);
		this.Background.TintColor = this.BackgroundColor;
		this.ParentWindow = (parentWindow as SkillTreeEditionPanel);
		Gui.AssertNotNull(this.ParentWindow);
		this.GuiHeroSkill = new GuiHeroSkill(base.HeroSkillDefinition, skillTreeName, this.ParentWindow, false);
		this.SkillTreeCategoryLabel = Gui.GetTitle(skillTreeName);
		this.SkillTreeIcon = Gui.GetTexture(skillTreeName, Gui.ImageSize.Small, null);
		this.ExtendedGuiElement = Gui.GetExtendedGuiElement(base.HeroSkillDefinition.Name);
		Gui.Assert(this.ExtendedGuiElement != null);
		int levelCount = base.HeroSkillDefinition.SkillLevels.Length;
		this.LevelArcContainer.Visible = (levelCount > 1);
		if (this.LevelArcContainer.Visible)
		{
			this.LevelArcContainer.ReserveChildren(levelCount, this.LevelArcPrefab, "LevelArc");
			// Arcs are 40 degrees wide and start 45 apart from -0.5 * (45 * count - 1); for 3
			// levels they span -67..-27, -22..18 and 23..63.
			float arcStart = -0.5f * (40f * levelCount + 5f * levelCount - 1f);
			for (int i = 0; i < levelCount; i++)
			{
				AgePrimitiveArc component = this.LevelArcContainer.Children[i].GetComponent<AgePrimitiveArc>();
				component.MinAngle = arcStart;
				component.MaxAngle = arcStart + 40f;
				arcStart += 45f;
			}
		}
		this.Icon.TintColor = Gui.GetColor(skillTreeName, false);
		this.Icon.Image = Gui.GetTexture(this.ExtendedGuiElement, Gui.ImageSize.Small, null);
		if (base.HeroSkillTreeSkill.RequiredSkills != null && base.HeroSkillTreeSkill.RequiredSkills.Length > 0)
		{
			this.ParentWindow.RegisterRequiringSkillItem(this);
		}
		this.OwnershipArc.TintColor = this.Icon.TintColor;
	}

	public override void Unbind()
	{
		base.Unbind();
		this.GuiHeroSkill = null;
		this.ParentWindow = null;
		this.Tooltip.ReleaseData();
		this.ExtendedGuiElement = null;
	}

	public override void Refresh()
	{
		Gui.Assert(this.ParentWindow != null);
		Gui.Assert(base.InspectedHero != null);
		Gui.Assert(base.HeroSkillTreeSkill != null);
		this.Tooltip.Anchor = this.ParentWindow.TooltipAnchor;
		if (base.HeroSkillTreeSkill.RequiredSkills != null && base.HeroSkillTreeSkill.RequiredSkills.Length > 0)
		{
			List<ExtendedGuiElement> missingSkills = new List<ExtendedGuiElement>();
			for (int i = 0; i < base.HeroSkillTreeSkill.RequiredSkills.Length; i++)
			{
				// A required skill counts as missing when the panel reports its total level below
				// zero.
				if (this.ParentWindow.GetTotalSkillLevel(base.HeroSkillTreeSkill.RequiredSkills[i]) < 0)
				{
					missingSkills.Add(Gui.GetExtendedGuiElement(base.HeroSkillTreeSkill.RequiredSkills[i].Name));
				}
			}
			if (missingSkills.Count > 0)
			{
				base.AgeTransform.Enable = false;
				string tooltipText = Gui.Localize("%NeedTheseSkills");
				for (int j = 0; j < missingSkills.Count; j++)
				{
					tooltipText = tooltipText + "\n\r - " + Gui.Localize(missingSkills[j].Title);
				}
				this.Tooltip.Content = tooltipText;
				// A node whose prerequisites are missing also has its levels removed from the
				// panel, which is marked dirty when that call returns true.
				if (this.ParentWindow.UnlevelSkillDefinition(base.HeroSkillDefinition))
				{
					this.ParentWindow.Dirty = true;
				}
			}
			else
			{
				base.AgeTransform.Enable = true;
				this.Tooltip.Content = string.Empty;
			}
		}
		else
		{
			base.AgeTransform.Enable = true;
			this.Tooltip.Content = string.Empty;
		}
		int heroSkillLevel = this.ParentWindow.GuiHero.GetHeroSkillLevel(base.HeroSkillDefinition);
		int totalSkillLevel = this.ParentWindow.GetTotalSkillLevel(base.HeroSkillDefinition);
		int levelCount = base.HeroSkillDefinition.SkillLevels.Length;
		this.Toggle.State = (this.ParentWindow.GetPendingLevels(base.HeroSkillDefinition) > 0);
		// Levels are zero-based, so with 3 levels a hero at level 2 is maxed: the ownership arc
		// replaces the selection arc and the node is disabled, on top of any prerequisite check.
		this.SelectionArc.AgeTransform.Visible = (heroSkillLevel < levelCount - 1);
		this.OwnershipArc.AgeTransform.Visible = !this.SelectionArc.AgeTransform.Visible;
		base.AgeTransform.Enable = base.AgeTransform.Enable && this.SelectionArc.AgeTransform.Visible;
		// Arcs up to the hero's level take the tree colour, those up to the total with pending
		// levels the pending colour, the rest the disabled colour; hero level 0 and total 1 with 3
		// levels gives tree, pending, disabled.
		for (int k = 0; k < levelCount; k++)
		{
			AgePrimitiveArc component = this.LevelArcContainer.Children[k].GetComponent<AgePrimitiveArc>();
			if (heroSkillLevel >= k)
			{
				component.TintColor = Gui.GetColor(this.SkillTreeName, false);
			}
			else if (totalSkillLevel >= k)
			{
				component.TintColor = this.PendingLevelArcColor;
			}
			else
			{
				component.TintColor = this.DisabledLevelArcColor;
			}
		}
		// These run after both branches above, so the tooltip content ends as the skill name
		// whatever those branches wrote.
		this.Tooltip.Content = this.GuiHeroSkill.Name;
		this.Tooltip.Class = this.GuiHeroSkill.TooltipClass;
		this.Tooltip.Target = this.GuiHeroSkill;
	}

	/// <summary>
	/// The toggle is flipped before the panel handles the click; SendMessage reaches OnSkillCb by
	/// name on the panel's GameObject.
	/// </summary>
	private void OnCb()
	{
		this.Toggle.State = !this.Toggle.State;
		this.ParentWindow.SendMessage("OnSkillCb", this.HeroSkillDefinition);
	}
}
