/*
 * One ring of a skill tree wedge, holding a stage's skills. Bind stores the stage, the wedge
 * angles and the ring's radii, shows the outer border when asked and registers this item with the
 * parent panel. Refresh then creates a node per skill, places each on the circle midway through
 * the ring and rebuilds SkillItemDefinitions from the bound nodes. Enable and Disable switch
 * interaction and dim the skills to a quarter opacity, and items compare by their stage's
 * RequiredLevel.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroSkillTreeStageItem : GuiBehaviour, IComparable
{
	public AgeTransform SkillTreeSkillsTable;

	public Transform SkillTreeSkillPrefab;

	public AgePrimitiveArc Border;

	private StaticString skillTreeName;

	private float minRadius;

	private float maxRadius;

	/// <summary>
	/// Mid-radius of the ring, where skill centres are placed.
	/// </summary>
	private float skillRadius;

	private float minAngle;

	private float maxAngle;

	/// <summary>
	/// Cleared and refilled by each Refresh, one entry per table item that carries a skill node.
	/// </summary>
	public List<HeroSkillDefinition> SkillItemDefinitions = new List<HeroSkillDefinition>();

	public HeroSkillTreeStage SkillTreeStage { get; set; }

	public SkillTreeBasePanel ParentWindow { get; set; }

	public GuiHero InspectedHero { get; set; }

	public void Enable()
	{
		base.AgeTransform.Enable = true;
		this.SkillTreeSkillsTable.Alpha = 1f;
	}

	public void Disable()
	{
		base.AgeTransform.Enable = false;
		this.SkillTreeSkillsTable.Alpha = 0.25f;
	}

	public void Refresh()
	{
		Gui.Assert(this.SkillTreeStage != null);
		this.SkillItemDefinitions.Clear();
		this.SkillTreeSkillsTable.ReserveChildren(this.SkillTreeStage.Skills.Length, this.SkillTreeSkillPrefab, "SkillTreeSkill");
		this.SkillTreeSkillsTable.RefreshChildrenArray<HeroSkillTreeSkill>(this.SkillTreeStage.Skills, new AgeTransform.RefreshTableItem<HeroSkillTreeSkill>(this.BindSkillTreeSkill));
	}

	public void Bind(HeroSkillTreeStage skillTreeStage, GuiHero hero, SkillTreeBasePanel parentWindow, float minAngle, float maxAngle, float minRadius, float maxRadius, StaticString skillTreeName, bool displayBorder)
	{
		this.SkillTreeStage = skillTreeStage;
		this.ParentWindow = parentWindow;
		this.InspectedHero = hero;
		this.minAngle = minAngle;
		this.maxAngle = maxAngle;
		this.minRadius = minRadius;
		this.maxRadius = maxRadius;
		this.skillTreeName = skillTreeName;
		this.Border.AgeTransform.Visible = displayBorder;
		this.Border.MinAngle = this.minAngle;
		this.Border.MaxAngle = this.maxAngle;
		this.Border.Radius = this.maxRadius;
		this.skillRadius = (this.minRadius + this.maxRadius) / 2f;
		this.ParentWindow.RegisterStageItem(this);
	}

	public void Unbind()
	{
		this.ParentWindow = null;
		this.SkillTreeStage = null;
		this.InspectedHero = null;
	}

	/// <summary>
	/// An object that is not a HeroSkillTreeStageItem becomes null here and throws when its stage
	/// is read.
	/// </summary>
	public int CompareTo(object obj)
	{
		return this.CompareTo(obj as HeroSkillTreeStageItem);
	}

	public int CompareTo(HeroSkillTreeStageItem other)
	{
		return this.SkillTreeStage.RequiredLevel.CompareTo(other.SkillTreeStage.RequiredLevel);
	}

	private void BindSkillTreeSkill(AgeTransform tableItem, HeroSkillTreeSkill skill, int index)
	{
		HeroSkillTreeSkillItemBase component = tableItem.GetComponent<HeroSkillTreeSkillItemBase>();
		if (component != null)
		{
			component.Bind(skill, this.InspectedHero, this.ParentWindow, this.skillTreeName);
			component.Refresh();
			// Skills are spread evenly without touching the wedge edges: index i of n sits at
			// fraction (i + 1) / (n + 1), so two skills in a 0..90 wedge land at 30 and 60
			// degrees.
			float skillAngle = this.minAngle + (index + 1f) / (this.SkillTreeStage.Skills.Length + 1f) * (this.maxAngle - this.minAngle);
			double skillRadians = (double)((skillAngle - 90f) / 180f) * Math.PI;
			Vector2 offset = new Vector2((float)Math.Cos(skillRadians), (float)Math.Sin(skillRadians));
			offset.Normalize();
			offset *= this.skillRadius;
			component.AgeTransform.CenterX = (offset.x + 1f) / 2f * base.AgeTransform.Width;
			component.AgeTransform.CenterY = (offset.y + 1f) / 2f * base.AgeTransform.Height;
			this.SkillItemDefinitions.Add(component.HeroSkillDefinition);
		}
	}
}
