/*
 * Shows one planet scan statistic as a title, a value and a unit. Refresh finds the base stat by
 * name in the scan window and collects each stats modifier that has an entry with the same name.
 * It then fills the value in one of three ways: a fixed string, a list of randomly weighted
 * percentages, or a random number between bounds. Random values come from the window's shared
 * Random, so each draw depends on the draws made before it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanetStatLine : GuiBehaviour
{
	public class StatDetailsComparer : IComparer<KeyValuePair<string, float>>
	{
		/// <summary>
		/// Negates the comparison to sort details by descending weight.
		/// </summary>
		public int Compare(KeyValuePair<string, float> x, KeyValuePair<string, float> y)
		{
			return -x.Value.CompareTo(y.Value);
		}
	}

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel DetailTitle;

	public AgePrimitiveLabel Value;

	public AgePrimitiveLabel Unit;

	private PlanetScanViewWindow planetScanViewWindow;

	private GuiPlanetTypeBaseStats.PlanetStat stat;

	private List<GuiPlanetStatsModifier.PlanetStatModifier> statModifiers = new List<GuiPlanetStatsModifier.PlanetStatModifier>();

	private List<KeyValuePair<string, float>> tmpStatDetails = new List<KeyValuePair<string, float>>();

	private static IComparer<KeyValuePair<string, float>> statDetailsComparer = new PlanetStatLine.StatDetailsComparer();

	public void Refresh(PlanetScanViewWindowGuiElement.PlanetStatsEntry statEntry, PlanetScanViewWindow planetScanViewWindow)
	{
		this.Title.Text = Gui.GetTitle("PlanetScanView" + statEntry.Name);
		this.planetScanViewWindow = planetScanViewWindow;
		Gui.AssertNotNull(planetScanViewWindow.GuiPlanetTypeBaseStats);
		// A missing base stats object leaves stat null, which RefreshValue shows as an empty
		// value.
		this.stat = ((planetScanViewWindow.GuiPlanetTypeBaseStats != null) ? planetScanViewWindow.GuiPlanetTypeBaseStats.GetStatByName(statEntry.Name) : null);
		this.statModifiers.Clear();
		// Modifiers are kept in the window's order; that order matters because only the first
		// override is used.
		for (int i = 0; i < planetScanViewWindow.GuiPlanetStatsModifiers.Count; i++)
		{
			GuiPlanetStatsModifier.PlanetStatModifier statModifierByName = planetScanViewWindow.GuiPlanetStatsModifiers[i].GetStatModifierByName(statEntry.Name);
			if (statModifierByName != null)
			{
				this.statModifiers.Add(statModifierByName);
			}
		}
		this.RefreshValue();
		this.RefreshUnit(statEntry);
		// The line is as tall as the taller of the title and the value, with the value's top and
		// bottom pixel offsets counted.
		base.AgeTransform.Height = Mathf.Max(this.Title.AgeTransform.Height, this.Value.AgeTransform.Height + this.Value.AgeTransform.PixelOffsetTop + this.Value.AgeTransform.PixelOffsetBottom);
	}

	/// <summary>
	/// Checked in order: no stat, fixed string, percentage details, bounded range. If the range is
	/// left at float extremes, nothing is written and the old text stays.
	/// </summary>
	public void RefreshValue()
	{
		if (this.stat == null)
		{
			this.Value.Text = string.Empty;
			return;
		}
		if (!string.IsNullOrEmpty(this.stat.Value))
		{
			this.SetSimpleStringValue();
			return;
		}
		if (this.stat.StatDetails != null && this.stat.StatDetails.Length > 0)
		{
			this.SetDetailedPercentagesValue();
			return;
		}
		if (this.stat.Min > float.MinValue && this.stat.Max < float.MaxValue)
		{
			this.SetRandomFloatValue();
		}
	}

	private void SetSimpleStringValue()
	{
		this.DetailTitle.Visible = false;
		// Only the first matching modifier's override is read; later overrides have no effect.
		if (this.statModifiers != null && this.statModifiers.Count > 0 && !string.IsNullOrEmpty(this.statModifiers[0].Override))
		{
			if (Gui.IsLocalizationKey(this.statModifiers[0].Override))
			{
				this.Value.Text = Gui.Localize(this.statModifiers[0].Override);
				return;
			}
			this.Value.Text = this.statModifiers[0].Override;
			return;
		}
		else
		{
			if (Gui.IsLocalizationKey(this.stat.Value))
			{
				this.Value.Text = Gui.Localize(this.stat.Value);
				return;
			}
			this.Value.Text = this.stat.Value;
			return;
		}
	}

	private void SetRandomFloatValue()
	{
		this.DetailTitle.Visible = false;
		float randomValue = this.ComputeRandomValue();
		// Four decimals with at least one integer digit: 0.5 becomes 0.5000.
		this.Value.Text = randomValue.ToString("########0.0000");
	}

	private void SetDetailedPercentagesValue()
	{
		this.DetailTitle.Visible = true;
		this.tmpStatDetails.Clear();
		float totalWeight = 0f;
		for (int i = 0; i < this.stat.StatDetails.Length; i++)
		{
			// Each detail gets a random weight within its own bounds; the shares are these weights
			// divided by their total.
			float weight = Mathf.Lerp(this.stat.StatDetails[i].Min, this.stat.StatDetails[i].Max, (float)this.planetScanViewWindow.Random.NextDouble());
			this.tmpStatDetails.Add(new KeyValuePair<string, float>(this.stat.StatDetails[i].Name, weight));
			totalWeight += weight;
		}
		this.DetailTitle.Text = string.Empty;
		this.Value.Text = string.Empty;
		float remainingShare = 1f;
		this.tmpStatDetails.Sort(PlanetStatLine.statDetailsComparer);
		// Shares are listed largest first. The first one under 1% ends the list, and everything
		// not yet printed goes into one entry for other components. For weights 6, 3 and 0.05 the
		// output is 66.3%, 33.1% and 0.6% for the rest.
		for (int j = 0; j < this.tmpStatDetails.Count; j++)
		{
			float share = this.tmpStatDetails[j].Value / totalWeight;
			if (share < 0.01f)
			{
				this.DetailTitle.Text += Gui.Localize("%PlanetScanViewOtherComponents");
				this.Value.Text += remainingShare.ToString("########0.0%");
				return;
			}
			this.DetailTitle.Text += this.tmpStatDetails[j].Key;
			this.DetailTitle.Text += "\n";
			this.Value.Text += share.ToString("########0.0%");
			this.Value.Text += "\n";
			remainingShare -= share;
		}
	}

	private float ComputeRandomValue()
	{
		Gui.Log("Computing for {0}", new object[]
		{
			this.stat.Name
		});
		float lerpFactor = (float)this.planetScanViewWindow.Random.NextDouble();
		Gui.Log("nextFloat = {0}", new object[]
		{
			lerpFactor
		});
		float statValue = Mathf.Lerp(this.stat.Min, this.stat.Max, lerpFactor);
		Gui.Log("value({0}, {1}) = {2}", new object[]
		{
			this.stat.Min,
			this.stat.Max,
			statValue
		});
		// All multipliers are applied before any additions: 3 with modifiers (×2, +1) and (×1, +1)
		// gives 3 × 2 × 1 + 1 + 1 = 8.
		if (this.statModifiers != null && this.statModifiers.Count > 0)
		{
			for (int i = 0; i < this.statModifiers.Count; i++)
			{
				statValue *= this.statModifiers[i].Multiply;
			}
			for (int j = 0; j < this.statModifiers.Count; j++)
			{
				statValue += this.statModifiers[j].Add;
			}
		}
		if (this.stat.Name == "OrbitalPeriod")
		{
			// The orbital period grows threefold with each orbit: orbit 2 multiplies it by 9.
			statValue *= Mathf.Pow(3f, this.planetScanViewWindow.Planet.Orbit);
		}
		return statValue;
	}

	private void RefreshUnit(PlanetScanViewWindowGuiElement.PlanetStatsEntry statEntry)
	{
		if (string.IsNullOrEmpty(statEntry.Unit))
		{
			this.Unit.Text = string.Empty;
			return;
		}
		// The Time unit uses the day key; any other unit builds its key from its name, such as
		// %PlanetScanViewMassUnit for Mass.
		if (statEntry.Unit != "Time")
		{
			this.Unit.Text = Gui.Localize("%PlanetScanView" + statEntry.Unit + "Unit");
			return;
		}
		this.Unit.Text = Gui.Localize("%PlanetScanViewDayUnit");
	}
}
