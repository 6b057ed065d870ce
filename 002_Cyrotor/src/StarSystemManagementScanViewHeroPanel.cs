/*
 * Drives the hero part of a star-system management scan view. It shows a portrait, a ring for how
 * many of the assigned hero's system skills currently apply, and a pie of the hero's bonus outputs
 * to the system. The owning window must call Load(client) once, because Load asserts a client. It
 * then calls Bind for each colonized system that has a hero, and Unbind before reuse. Bind clears
 * earlier state, computes the ring and the pie from the hero and the system, recenters the panel,
 * then attaches either an animated model or a static image.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using System;
using System.Linq;

public class StarSystemManagementScanViewHeroPanel : GuiPanel
{
	/// <summary>
	/// The order here fixes which sector, color and label line each bonus gets, and the length
	/// sizes the three per-bonus arrays below.
	/// </summary>
	public static readonly StaticString[] BonusHeroFidsiProperties = new StaticString[]
	{
		SimulationProperties.StarSystem.BonusHeroSystemFood,
		SimulationProperties.StarSystem.BonusHeroSystemIndustry,
		SimulationProperties.StarSystem.BonusHeroSystemDust,
		SimulationProperties.StarSystem.BonusHeroSystemScience,
		SimulationProperties.StarSystem.BonusHeroSystemPrestige,
	};

	public AgePrimitiveImage			PortraitImage;
	public AnimatedPortraitDisplay		PortraitDisplay;

	public AgeTransform					EfficiencyGroup;
	public AgePrimitiveSector			EfficiencySector;
	public AgePrimitiveSector			EmptySector;
	public AgePrimitiveImage			HeroEfficiencyIcon;
	public AgeTransform					OutputGroup;
	public AgeTransform					OutputGroupNoneLabel;
	public AgeTransform					OutputSectorGroup;
	/// <summary>
	/// Template that Load clones into one pie sector per bonus property.
	/// </summary>
	public Transform					OuputPrefab;
	/// <summary>
	/// A sector whose midpoint falls at 180 degrees or more gets its line on the left label; the
	/// others go to the right label.
	/// </summary>
	public AgePrimitiveLabel			LeftFidsiLabel;
	public AgePrimitiveLabel			RightFidsiLabel;

	private StarSystemManagementScanViewWindow		client;
	private GuiColonizedStarSystem					guiColonizedStarSystem;
	private GuiHero									guiHero;

	/// <summary>
	/// Load replaces this with the sectors found under OutputSectorGroup, and index i must line up
	/// with BonusHeroFidsiProperties[i].
	/// </summary>
	private StarSystemManagementScanViewFidsiSector[] fidsiSectors = new StarSystemManagementScanViewFidsiSector[BonusHeroFidsiProperties.Length];
	private ExtendedGuiElement[] fidsiGuiElements = new ExtendedGuiElement[BonusHeroFidsiProperties.Length];
	/// <summary>
	/// Scratch buffer that holds each bonus value between the summing pass and the drawing pass of
	/// RefreshFidsiBonus.
	/// </summary>
	private float[] fidsiTmpValues = new float[BonusHeroFidsiProperties.Length];

	/// <summary>
	/// The client must be set before the override runs, because that Load asserts it and reads its
	/// scan-view element.
	/// </summary>
	public void Load(StarSystemManagementScanViewWindow client)
	{
		this.client = client;
		this.Load();
	}

	public override void Load()
	{
		Gui.Assert(this.client != null);
		base.Load();

		// Makes sure enough sector children exist, then collects them; the loop below indexes the
		// result by property, so it relies on the children coming back in the same order.
		this.OutputSectorGroup.ReserveChildren(BonusHeroFidsiProperties.Length, this.OuputPrefab, "Item");
		this.fidsiSectors = this.OutputSectorGroup.GetComponentsInChildren<StarSystemManagementScanViewFidsiSector>();

		for (int i = 0; i < BonusHeroFidsiProperties.Length; i++)
		{
			ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement(BonusHeroFidsiProperties[i]);
			StarSystemManagementScanViewFidsiSector fidsiSector = this.fidsiSectors[i];

			this.fidsiGuiElements[i] = guiElement;
			// A bonus without a GUI element still gets a gray sector, so the pie stays complete.
			fidsiSector.Color = guiElement != null ? guiElement.Color : Color.gray;
			fidsiSector.MinRadius = 0f;
			fidsiSector.AgeTransform.Visible = false;
		}

		// A missing "Hero" group or "SkillSynergy" item leaves the efficiency icon with no image
		// instead of failing.
		ScanViewCaptionItemGuiElement efficiencyIconScanElement = this.client.ScanViewGuiElement?.FindGroup("Hero")?.FindItem("SkillSynergy");
		this.HeroEfficiencyIcon.Image = efficiencyIconScanElement != null ? Gui.GetTexture(efficiencyIconScanElement, Gui.ImageSize.Small, null) : null;
	}
	
	public override void Unload()
	{
		this.client = null;
		base.Unload();
	}

	public void Bind(GuiColonizedStarSystem guiColonizedStarSystem)
	{
		// Clearing first means a system that fails the hero check leaves no stale hero or portrait
		// behind.
		this.Unbind();

		if (guiColonizedStarSystem.ColonizedStarSystem.AssignedHero == null)
		{
			Gui.Assert(false, "[StarSystemMgmtScanView] Invalid AssignedHero on ColonizedStarSystem");
			this.Hide(true);
			return;
		}

		this.guiColonizedStarSystem = guiColonizedStarSystem;
		// Only the hero is checked, so guiColonizedStarSystem itself must not be null.
		this.guiHero = new GuiHero(guiColonizedStarSystem.ColonizedStarSystem.AssignedHero);

		// Both refreshes read guiHero and guiColonizedStarSystem, so they must run after the two
		// assignments above.
		this.RefreshEfficiency();
		this.RefreshFidsiBonus();

		// trick to center the panel
		this.AgeTransform.FitToLastVisibleChildHorizontally();
		this.AgeTransform.CenterOnParentHorizontally();

		// The portrait is attached after the layout is fitted and centered.
		this.BindPortrait();
	}

	public void Unbind()
	{
		this.UnbindPortrait();

		this.guiColonizedStarSystem = null;
		this.guiHero = null;
	}

	private void BindPortrait()
	{
		this.UnbindPortrait();

		// A loaded model wins, and the large static image is only the fallback; the two displays
		// are toggled so that only one shows.
		GameObject prefab = this.guiHero.LoadModel();
		if (prefab != null)
		{
			this.PortraitDisplay.AgeTransform.Visible = true;
			this.PortraitImage.AgeTransform.Visible = false;

			this.PortraitDisplay.Bind(prefab, this.guiHero.Hero, true, true, null, null, null);
		}
		else
		{
			this.PortraitDisplay.AgeTransform.Visible = false;
			this.PortraitImage.AgeTransform.Visible = true;
			this.PortraitImage.Image = this.guiHero.GetImage(Gui.ImageSize.Large);
		}
	}
	
	private void UnbindPortrait()
	{
		this.PortraitDisplay.Unbind();
	}

	/// <summary>
	/// Counts the potential skills: unlocked skills tagged for colonized star systems whose
	/// current-level hero descriptors carry at least one visible modifier. Of those, a skill is
	/// valid when every visible modifier's path is valid for the hero's simulation object. The
	/// valid-to-potential ratio becomes the ring angle.
	/// </summary>
	private void RefreshEfficiency()
	{
		int potentialSkillCount = 0;
		int validSkillCount = 0;

		Hero hero = this.guiHero.Hero;
		var unlockedSkills = hero.UnlockedSkills;

		for (int i = 0; i < unlockedSkills.Count; i++)
		{
			HeroSkill heroSkill = unlockedSkills[i];

			if (!heroSkill.Definition.Tags.Contains(HeroSkillDefinition.TagColonizedStarSystem))
			{
				continue;
			}

			bool allInvalid = true;
			bool allPossible = true;

			HeroSkillDefinition.HeroSkillLevelDefinition levelDefinition = heroSkill.Definition.SkillLevels[heroSkill.Level];
			SimulationDescriptor[] heroDescriptors = levelDefinition.HeroDescriptors;
			for (int j = 0; j < heroDescriptors.Length; j++)
			{
				// localInvalid stays true when a descriptor has no modifiers or only
				// tooltip-hidden ones, so such a descriptor neither counts nor blocks the skill.
				bool localPossible = true;
				bool localInvalid = true;
				SimulationDescriptor simulationDescriptor = heroDescriptors[j];
				if (simulationDescriptor.SimulationModifierDescriptors != null)
				{
					// Stops at the first visible modifier whose path fails on the hero, or whose
					// count path fails for a count modifier.
					for (int k = 0; localPossible && k < simulationDescriptor.SimulationModifierDescriptors.Length; k++)
					{
						SimulationModifierDescriptor simulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[k];
						if (simulationModifierDescriptor.TooltipHidden)
						{
							continue;
						}

						localInvalid = false;

						if (simulationModifierDescriptor.Path.IsSimulationObjectValid(hero.SimulationObject))
						{
							CountSimulationModifierDescriptor countSimulationModifierDescriptor = simulationModifierDescriptor as CountSimulationModifierDescriptor;
							localPossible = countSimulationModifierDescriptor == null || countSimulationModifierDescriptor.CountPath.IsSimulationObjectValid(hero.SimulationObject);
						}
						else
						{
							localPossible = false;
						}
					}
				}

				// A descriptor blocks the skill only if it has a visible modifier that failed; a
				// skill is skipped entirely when all its descriptors are invalid.
				allPossible &= localInvalid || localPossible;
				allInvalid &= localInvalid;
			}

			if (allInvalid)
			{
				continue;
			}

			potentialSkillCount++;
			if (allPossible)
			{
				validSkillCount++;
			}
		}

		// For example, 3 potential skills with 2 valid give 2/3*360 = 240 degrees, where the
		// filled sector ends and the empty one starts; with no potential skills both sit at 0.
		float efficiencyAngle = potentialSkillCount > 0 ? validSkillCount / (float)potentialSkillCount * 360f : 0f;
		this.EfficiencySector.MaxAngle = efficiencyAngle;
		this.EmptySector.MinAngle = efficiencyAngle;
	}

	private void RefreshFidsiBonus()
	{
		Array.Clear(this.fidsiTmpValues, 0, this.fidsiTmpValues.Length);

		int nonNullCount = 0;
		float sum = 0f;

		// First pass: read and total every bonus, so the second pass can turn each value into its
		// share of the circle.
		for (int i = 0; i < this.fidsiTmpValues.Length; i++)
		{
			float value = this.guiColonizedStarSystem.ColonizedStarSystem.GetPropertyValue(BonusHeroFidsiProperties[i]);
			this.fidsiTmpValues[i] = value;
			sum += value;

			if (value > float.Epsilon)
			{
				nonNullCount++;
			}
		}

		// A total at or below float.Epsilon shows the "none" label instead of the pie, and the
		// return below skips the sector update.
		this.OutputGroup.Visible = (sum > float.Epsilon);
		this.OutputGroupNoneLabel.Visible = !this.OutputGroup.Visible;

		if (!this.OutputGroup.Visible)
		{
			return;
		}

		this.LeftFidsiLabel.Text = string.Empty;
		this.RightFidsiLabel.Text = string.Empty;

		float maxAngle = 0f;
		for (int i = 0; i < BonusHeroFidsiProperties.Length; i++)
		{
			var fidsiSector = this.fidsiSectors[i];

			// Sectors are laid end to end. Values 10, 0, 30, 0, 0 give a total of 40 and the spans
			// 0–90, 90–90 and 90–360, then two empty spans at 360.
			float minAngle = maxAngle;
			maxAngle += 360f * (this.fidsiTmpValues[i] / sum);

			fidsiSector.Refresh(minAngle, maxAngle);

			// Visibility is read after Refresh, so only the sectors that Refresh left visible get
			// a label line.
			if (fidsiSector.AgeTransform.Visible)
			{
				float angle = (minAngle + maxAngle) * 0.5f;
				string fidsiValueText = this.fidsiTmpValues[i].ToString(0, false, false) + " " + Gui.GetSymbolString(this.fidsiGuiElements[i], true);
				// Right-half lines are appended, so they read top to bottom in sector order.
				if (angle < 180f)
				{
					if (!string.IsNullOrEmpty(this.RightFidsiLabel.Text))
					{
						this.RightFidsiLabel.Text += "\n";
					}
					this.RightFidsiLabel.Text += fidsiValueText;
				}
				else
				{
					if (!string.IsNullOrEmpty(LeftFidsiLabel.Text))
					{
						fidsiValueText += "\n";
					}
					// Left-half lines are prepended, so a later sector's line sits above an
					// earlier one's.
					this.LeftFidsiLabel.Text = fidsiValueText + this.LeftFidsiLabel.Text;
				}
			}
		}
	}
}
