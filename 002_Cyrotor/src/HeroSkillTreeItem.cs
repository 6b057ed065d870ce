/*
 * Draws one hero skill tree as a wedge of a circular diagram between minAngle and maxAngle, with
 * every radius given as a fraction of half this item's width and height. Bind must run first: it
 * stores the tree definition, hero and parent panel, resolves the tree's ExtendedGuiElement and
 * points each primitive at the wedge angles. Refresh then creates one HeroSkillTreeStageItem child
 * per stage through BindSkillTreeStage, each in its own radial band. LateRefresh animates the
 * points gauge from the parent panel's TotalPointsSpent and grows the background sector over the
 * stages whose items are enabled.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class HeroSkillTreeItem : GuiBehaviour
{
	public AgeTransform SkillTreeStagesTable;

	public Transform SkillTreeStagePrefab;

	public float IconRadius = 0.1f;

	public AgePrimitiveImage IconImage;

	public float CoreRadius = 0.17f;

	public AgePrimitiveSector CoreSector;

	public AgePrimitiveArc CoreBorder;

	/// <summary>
	/// Stage i occupies the ring from CoreRadius + i * RadiusPerStage to one RadiusPerStage further
	/// out; with the defaults, stage 0 spans 0.17 to 0.37.
	/// </summary>
	public float RadiusPerStage = 0.2f;

	public AgePrimitiveSector BackgroundSector;

	public AgePrimitiveLineRadial PointsGaugeStock;

	public AgePrimitiveLineRadial PointsGaugeBackground;

	public AgePrimitiveArc PointsGaugeExtremity;

	private float minAngle;

	private float maxAngle;

	/// <summary>
	/// Count of leading stage items that are enabled; it sets the background sector's outer radius.
	/// </summary>
	private int unlockedStagesCount;

	public ExtendedGuiElement ExtendedGuiElement { get; private set; }

	public HeroSkillTreeDefinition SkillTreeDefinition { get; set; }

	public SkillTreeBasePanel ParentWindow { get; set; }

	public GuiHero InspectedHero { get; set; }

	public void Refresh()
	{
		Gui.Assert(this.SkillTreeDefinition != null);
		Gui.Assert(this.ExtendedGuiElement != null);
		this.SkillTreeStagesTable.ReserveChildren(this.SkillTreeDefinition.Stages.Length, this.SkillTreeStagePrefab, "SkillTreeStage");
		this.SkillTreeStagesTable.RefreshChildrenArray<HeroSkillTreeStage>(this.SkillTreeDefinition.Stages, new AgeTransform.RefreshTableItem<HeroSkillTreeStage>(this.BindSkillTreeStage));
	}

	public void LateRefresh()
	{
		if (this.SkillTreeDefinition.Stages.Length > 0)
		{
			// The gauge runs from the outer edge of the first stage to the outer edge of the last,
			// so with the defaults and 4 stages it spans 0.37 to 0.97.
			float gaugeStart = this.CoreRadius + this.RadiusPerStage;
			float gaugeEnd = this.CoreRadius + this.SkillTreeDefinition.Stages.Length * this.RadiusPerStage;
			float gaugeLength = gaugeEnd - gaugeStart;
			// Progress is points spent over the last stage's RequiredLevel: 10 of 20 gives 0.5 and
			// a head at 0.67 in the 4-stage case, and the head is capped at 0.995.
			float progress = this.ParentWindow.TotalPointsSpent / (1f * this.SkillTreeDefinition.Stages[this.SkillTreeDefinition.Stages.Length - 1].RequiredLevel);
			float headRadius = Math.Min(gaugeStart + gaugeLength * progress, 0.995f);
			// The first modifier of each gauge line must target the radius it animates; the filled
			// part stops 0.005 short of the head and the empty part starts 0.005 past it.
			Gui.Assert(this.PointsGaugeStock.AgeModifierSet.ModifierItems.Length >= 1);
			Gui.Assert(this.PointsGaugeStock.AgeModifierSet.ModifierItems[0].TargetPropertyName == "MaxRadius");
			AgeModifierItem ageModifierItem = this.PointsGaugeStock.AgeModifierSet.ModifierItems[0];
			ageModifierItem.SetValue(0, this.PointsGaugeStock.MaxRadius);
			ageModifierItem.SetValue(1, headRadius - 0.005f);
			ageModifierItem.StartAnimation();
			Gui.Assert(this.PointsGaugeBackground.AgeModifierSet.ModifierItems.Length >= 1);
			Gui.Assert(this.PointsGaugeBackground.AgeModifierSet.ModifierItems[0].TargetPropertyName == "MinRadius");
			ageModifierItem = this.PointsGaugeBackground.AgeModifierSet.ModifierItems[0];
			ageModifierItem.SetValue(0, this.PointsGaugeBackground.MinRadius);
			ageModifierItem.SetValue(1, headRadius + 0.005f);
			ageModifierItem.StartAnimation();
			// The end cap appears only once the head passes 0.992, just under the cap, and its
			// animation starts only on the change from hidden to visible.
			bool visible = this.PointsGaugeExtremity.AgeTransform.Visible;
			this.PointsGaugeExtremity.AgeTransform.Visible = (headRadius > 0.992f);
			if (this.PointsGaugeExtremity.AgeTransform.Visible && !visible)
			{
				Gui.Assert(this.PointsGaugeExtremity.AgeModifierSet.ModifierItems.Length > 0);
				this.PointsGaugeExtremity.AgeModifierSet.ModifierItems[0].StartAnimation();
			}
		}
		// The first disabled item in child order ends the unlocked run: for enabled, enabled,
		// disabled the count is 2. The background animation restarts only when that count changes,
		// but on every call when all items are enabled.
		HeroSkillTreeStageItem[] stageItems = base.GetComponentsInChildren<HeroSkillTreeStageItem>();
		bool allStagesEnabled = true;
		for (int i = 0; i < stageItems.Length; i++)
		{
			HeroSkillTreeStageItem heroSkillTreeStageItem = stageItems[i];
			if (!heroSkillTreeStageItem.AgeTransform.Enable)
			{
				allStagesEnabled = false;
				if (i != this.unlockedStagesCount)
				{
					this.unlockedStagesCount = i;
					this.UpdateBackgroundRadius();
				}
				break;
			}
		}
		if (allStagesEnabled)
		{
			this.unlockedStagesCount = stageItems.Length;
			this.UpdateBackgroundRadius();
		}
	}

	public void Bind(HeroSkillTreeDefinition skillTree, GuiHero hero, float minAngle, float maxAngle, SkillTreeBasePanel parentWindow)
	{
		this.SkillTreeDefinition = skillTree;
		this.ParentWindow = parentWindow;
		this.InspectedHero = hero;
		this.ExtendedGuiElement = Gui.GetExtendedGuiElement(this.SkillTreeDefinition.Name);
		this.minAngle = minAngle;
		this.maxAngle = maxAngle;
		this.IconImage.Image = Gui.GetTexture(this.ExtendedGuiElement, Gui.ImageSize.Small, null);
		this.IconImage.TintColor = this.ExtendedGuiElement.Color;
		this.IconImage.AgeTransform.AgeTooltip.Content = this.ExtendedGuiElement.Description;
		// The icon sits on the wedge's middle angle, shifted by -90 degrees, then mapped from
		// -1..1 to 0..size: angles 0 and 90 give -45 degrees, (0.707, -0.707) * 0.1 and a centre
		// at about 0.535 of the width and 0.465 of the height.
		float midAngle = (this.maxAngle + this.minAngle) / 2f;
		double midAngleRadians = (double)((midAngle - 90f) / 180f) * 3.1415926535897931;
		Vector2 iconDirection = new Vector2((float)Math.Cos(midAngleRadians), (float)Math.Sin(midAngleRadians));
		iconDirection.Normalize();
		iconDirection *= this.IconRadius;
		this.IconImage.AgeTransform.CenterX = (iconDirection.x + 1f) * 0.5f * base.AgeTransform.Width;
		this.IconImage.AgeTransform.CenterY = (iconDirection.y + 1f) * 0.5f * base.AgeTransform.Height;
		this.CoreSector.MinAngle = this.minAngle;
		this.CoreSector.MaxAngle = this.maxAngle;
		this.CoreSector.MaxRadius = this.CoreRadius;
		this.CoreBorder.MinAngle = this.minAngle;
		this.CoreBorder.MaxAngle = this.maxAngle;
		this.CoreBorder.Radius = this.CoreRadius;
		this.BackgroundSector.MinAngle = this.minAngle;
		this.BackgroundSector.MaxAngle = this.maxAngle;
		this.PointsGaugeExtremity.MinAngle = this.maxAngle - 1f;
		this.PointsGaugeExtremity.MaxAngle = this.maxAngle + 1f;
		this.PointsGaugeStock.Angle = this.maxAngle;
		this.PointsGaugeBackground.Angle = this.maxAngle;
	}

	public void Unbind()
	{
		this.ParentWindow = null;
		this.SkillTreeDefinition = null;
		this.InspectedHero = null;
	}

	/// <summary>
	/// Binds and refreshes the stage item for the band matching its index, e.g. index 1 spans 0.37
	/// to 0.57 with the defaults; every stage but the last shows its outer border.
	/// </summary>
	private void BindSkillTreeStage(AgeTransform tableItem, HeroSkillTreeStage stage, int index)
	{
		HeroSkillTreeStageItem component = tableItem.GetComponent<HeroSkillTreeStageItem>();
		if (component != null)
		{
			float stageMinRadius = this.CoreRadius + index * this.RadiusPerStage;
			component.Bind(stage, this.InspectedHero, this.ParentWindow, this.minAngle, this.maxAngle, stageMinRadius, stageMinRadius + this.RadiusPerStage, this.SkillTreeDefinition.Name, this.SkillTreeDefinition.Stages.Length - 1 != index);
			component.Refresh();
		}
	}

	/// <summary>
	/// Animates the background's outer radius from its current value to the end of the unlocked
	/// stages; its first modifier must target MaxRadius.
	/// </summary>
	private void UpdateBackgroundRadius()
	{
		float backgroundRadius = this.CoreRadius + this.unlockedStagesCount * this.RadiusPerStage;
		Gui.Assert(this.BackgroundSector.AgeModifierSet.ModifierItems.Length >= 1);
		Gui.Assert(this.BackgroundSector.AgeModifierSet.ModifierItems[0].TargetPropertyName == "MaxRadius");
		AgeModifierItem ageModifierItem = this.BackgroundSector.AgeModifierSet.ModifierItems[0];
		ageModifierItem.SetValue(0, this.BackgroundSector.MaxRadius);
		ageModifierItem.SetValue(1, backgroundRadius);
		ageModifierItem.StartAnimation();
	}
}
