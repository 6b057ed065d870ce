/*
 * Base card for a senator slot, showing a politics entry and, when there is one, its
 * representative hero. Bind stores the politics, wraps the senator's representative hero in a
 * GuiHero, and lays out experience markers. Refresh then fills the labels, tooltips, experience
 * gauges and portrait, preferring a loaded animated model and falling back to a static image. Two
 * static helpers place marker segments as percent spans: one from law experience thresholds, one
 * from the senate screen's support thresholds. Unbind releases the animated portrait and clears
 * the bound data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SenatorBaseCard : GuiBehaviour
{
	public AgePrimitiveImage SenatorImage;

	public AgeTooltip PortraitTooltip;

	public AgeTooltip PoliticsTooltip;

	public AgeTooltip ExperienceTooltip;

	public AgePrimitiveLabel PoliticsNameLabel;

	public AgePrimitiveLabel PoliticsExperienceLabel;

	public AgeTransform PoliticsExperienceGaugeBackground;

	public AgeTransform PoliticsExperienceGauge;

	public AgeTransform ExperienceMarkersGroup;

	public Transform ExperienceMarkerPrefab;

	public AgeTransform HeroExperienceGroup;

	public ProgressCircularGauge ExperienceGauge;

	public AgePrimitiveLabel LevelLabel;

	public AnimatedPortraitDisplay AnimatedPortraitDisplay;

	public GuiPolitics GuiPolitics { get; private set; }

	public AnimatedPortrait AnimatedPortrait { get; set; }

	public GuiHero RepresentativeGuiHero { get; private set; }

	/// <summary>
	/// Collects each distinct law experience threshold, sorts them, and makes one marker per gap,
	/// each spanning from one threshold to the next as a percent of the highest. For example, [0,
	/// 10, 40] gives markers at 0–25% and 25–100%. At least one law definition is needed, because
	/// Last throws on an empty list.
	/// </summary>
	public static void FormatExperienceMarkers(GuiPolitics politics, AgeTransform group, Transform markerPrefab)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < politics.PoliticsDefinition.LawDefinitions.Length; i++)
		{
			int item = politics.PoliticsDefinition.LawDefinitions[i].FindPoliticsExperienceScoreRequired();
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}
		list.Sort();
		float highestThreshold = list.Last<int>();
		// Children are reserved before the visibility check. The group is hidden when there are
		// fewer than two distinct thresholds, or when the highest is not above zero, which would
		// make the division meaningless.
		group.ReserveChildren(list.Count - 1, markerPrefab, "PoliticsExperienceMarker");
		group.Visible = (list.Count > 1 && highestThreshold > 0f);
		if (group.Visible)
		{
			for (int j = 0; j < list.Count - 1; j++)
			{
				AgeTransform ageTransform = group.Children[j];
				float markerStart = list[j];
				float markerEnd = list[j + 1];
				ageTransform.PercentLeft = markerStart / highestThreshold * 100f;
				ageTransform.PercentRight = markerEnd / highestThreshold * 100f;
			}
		}
	}

	/// <summary>
	/// Marker i spans from threshold i - 1 to threshold i, and the first one starts at 0. The
	/// thresholds are used directly as percents, so [30, 60, 100] gives 0–30, 30–60 and 60–100. The
	/// assert requires exactly one marker per threshold.
	/// </summary>
	public static void FormatSupportMarkers(AgeTransform[] supportMarkers)
	{
		SenateScreen window = Gui.GuiService.GetWindow<SenateScreen>(true);
		float[] supportThresholds = window.SupportThresholds;
		Gui.Assert(supportThresholds != null);
		Gui.Assert(supportThresholds.Length == supportMarkers.Length);
		for (int i = 0; i < supportThresholds.Length; i++)
		{
			if (i > 0)
			{
				supportMarkers[i].PercentLeft = supportThresholds[i - 1];
			}
			else
			{
				supportMarkers[i].PercentLeft = 0f;
			}
			supportMarkers[i].PercentRight = supportThresholds[i];
		}
	}

	/// <summary>
	/// The hero is reset on every bind, so a politics without a representative hero never keeps a
	/// previous card's hero.
	/// </summary>
	public void Bind(GuiPolitics guiPolitics)
	{
		this.GuiPolitics = guiPolitics;
		this.RepresentativeGuiHero = null;
		if (this.GuiPolitics != null && this.GuiPolitics.Senator != null && this.GuiPolitics.Senator.RepresentativeHero != null)
		{
			this.RepresentativeGuiHero = new GuiHero(this.GuiPolitics.Senator.RepresentativeHero);
		}
		if (this.GuiPolitics != null && this.ExperienceMarkersGroup != null && this.ExperienceMarkerPrefab != null)
		{
			SenatorBaseCard.FormatExperienceMarkers(this.GuiPolitics, this.ExperienceMarkersGroup, this.ExperienceMarkerPrefab);
		}
	}

	public virtual void Unbind()
	{
		this.UnbindAnimatedPortraitFromRenderer();
		this.RepresentativeGuiHero = null;
		this.GuiPolitics = null;
	}

	/// <summary>
	/// The optional labels and tooltips are checked for null, but the portrait, tooltip and hero
	/// experience fields in the branches below are used directly.
	/// </summary>
	public virtual void Refresh()
	{
		if (this.GuiPolitics != null)
		{
			if (this.ExperienceTooltip != null)
			{
				this.ExperienceTooltip.Content = Gui.Localize("%SenatePoliticsExperienceDescription");
			}
			this.RefreshPoliticsExperience();
			if (this.PoliticsNameLabel != null)
			{
				this.PoliticsNameLabel.Text = this.GuiPolitics.Title;
			}
			if (this.PoliticsTooltip != null)
			{
				this.PoliticsTooltip.Class = this.GuiPolitics.TooltipClass;
				this.PoliticsTooltip.Content = this.GuiPolitics.Name;
				this.PoliticsTooltip.Target = this.GuiPolitics;
			}
			if (this.RepresentativeGuiHero != null)
			{
				// When a model loads, the animated display draws the portrait, so the static image
				// is hidden. Otherwise the hero's medium image is shown.
				if (this.ShowSenatorPortrait())
				{
					this.SenatorImage.Visible = false;
				}
				else
				{
					this.SenatorImage.Image = this.RepresentativeGuiHero.GetImage(Gui.ImageSize.Medium);
					this.SenatorImage.Visible = true;
				}
				this.PortraitTooltip.Class = this.RepresentativeGuiHero.TooltipClass;
				this.PortraitTooltip.Content = this.RepresentativeGuiHero.Name;
				this.PortraitTooltip.Target = this.RepresentativeGuiHero;
				this.HeroExperienceGroup.Visible = true;
				float experience = this.RepresentativeGuiHero.Experience;
				float nextLevelRequestedExperience = this.RepresentativeGuiHero.NextLevelRequestedExperience;
				this.ExperienceGauge.Refresh(experience, nextLevelRequestedExperience);
				this.LevelLabel.Text = this.RepresentativeGuiHero.Level.ToString();
			}
			else
			{
				this.HeroExperienceGroup.Visible = false;
				// Without a hero, the portrait tooltip copies the politics tooltip and the
				// politics' large image is the fallback.
				this.PortraitTooltip.Copy(this.PoliticsTooltip);
				if (this.ShowPoliticsPortrait())
				{
					this.SenatorImage.Visible = false;
				}
				else
				{
					this.SenatorImage.Image = this.GuiPolitics.GetImage(Gui.ImageSize.Large);
					this.SenatorImage.Visible = true;
				}
			}
		}
	}

	private void RefreshPoliticsExperience()
	{
		if (this.GuiPolitics != null)
		{
			float currentExperience = 0f;
			float maximumExperience = 0f;
			string title = string.Empty;
			this.GuiPolitics.FindExperienceInformation(out currentExperience, out maximumExperience, out title);
			if (this.PoliticsExperienceLabel != null)
			{
				this.PoliticsExperienceLabel.Text = Gui.Localize(title);
			}
			if (this.PoliticsExperienceGauge != null && this.PoliticsExperienceGaugeBackground != null)
			{
				this.PoliticsExperienceGauge.Visible = true;
				this.PoliticsExperienceGaugeBackground.Visible = true;
				// The ratio is capped at 1, and a maximum of zero or less shows an empty gauge
				// instead of the division result. For example, 30 of 40 fills 75%.
				float experienceRatio = Mathf.Min(currentExperience / maximumExperience, 1f);
				this.PoliticsExperienceGauge.PercentRight = ((maximumExperience <= 0f) ? 0f : (experienceRatio * 100f));
			}
		}
	}

	/// <summary>
	/// Binds the animated display to the hero's model and reports whether a model was available.
	/// </summary>
	private bool ShowSenatorPortrait()
	{
		GameObject gameObject = this.RepresentativeGuiHero.LoadModel();
		if (gameObject != null)
		{
			this.AnimatedPortraitDisplay.Bind(gameObject, this.RepresentativeGuiHero.Hero, true, true, null, null, null);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same as ShowSenatorPortrait, but it passes no hero to the display.
	/// </summary>
	private bool ShowPoliticsPortrait()
	{
		GameObject gameObject = this.GuiPolitics.LoadModel();
		if (gameObject != null)
		{
			this.AnimatedPortraitDisplay.Bind(gameObject, null, true, true, null, null, null);
			return true;
		}
		return false;
	}

	private void UnbindAnimatedPortraitFromRenderer()
	{
		if (this.AnimatedPortraitDisplay != null)
		{
			this.AnimatedPortraitDisplay.Unbind();
		}
	}
}
