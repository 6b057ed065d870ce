/*
 * Fills one row of a module's effects with a localized title and a formatted value, and hides the
 * row when no value text results. Weapon range penalties and the ship probe property go through
 * ExceptionUpdate first. Other values are read from the provider and kept only if the item's
 * interval contains them. A kept value gets the item's format, decimal count and percentage flag,
 * plus an optional localized unit. Visible rows take one of two heights depending on whether the
 * title wraps.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class PanelFeatureModuleEffectsItem : GuiBehaviour
{
	private float RealBaseHeight
	{
		get
		{
			return this.BaseHeight * AgeUtils.CurrentUpscaleFactor();
		}
	}

	private float RealMaxHeight
	{
		get
		{
			return this.MaxHeight * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public void Refresh(PanelFeatureModuleEffectsDefinition.Item item, IModuleEffectsProvider moduleEffectsProvider)
	{
		this.DescriptionLabel.Text = Gui.Localize(item.Title);
		// Cleared first, so an empty label after the branches means nothing qualified and the row
		// is hidden.
		this.ValueLabel.Text = string.Empty;
		if (!this.ExceptionUpdate(item, moduleEffectsProvider))
		{
			float effectValue = moduleEffectsProvider.GetPropertyValue(item.Name);
			if (item.Interval.Contains(effectValue))
			{
				string valueText = string.Format(item.Format, effectValue.ToString(item.DecimalCount, item.IsPercentage, false));
				if (!string.IsNullOrEmpty(item.UnitLocalizationKey))
				{
					valueText += Gui.Localize(item.UnitLocalizationKey);
				}
				this.ValueLabel.Text = valueText;
			}
		}
		base.AgeTransform.Visible = !string.IsNullOrEmpty(this.ValueLabel.Text);
		if (base.AgeTransform.Visible)
		{
			base.AgeTransform.ArrangeChildren(false);
			// Text is computed before TextLines is read, so the line count matches the current
			// title. One line gives BaseHeight times the upscale factor, e.g. 20 × 1.5 = 30; more
			// lines give MaxHeight, e.g. 30 × 1.5 = 45.
			this.DescriptionLabel.ComputeText();
			this.ValueLabel.ComputeText();
			base.AgeTransform.Height = ((this.DescriptionLabel.TextLines.Count <= 1) ? this.RealBaseHeight : this.RealMaxHeight);
		}
	}

	/// <summary>
	/// Returns true when the property was handled here and Refresh must skip its default
	/// formatting. A range penalty always returns true: below 1 it is shown as a rating plus the
	/// share kept, and at 1 or more the label stays empty so the row hides. A positive probe value
	/// is inverted, e.g. 4 gives 0.25, and returns true only when the interval contains the
	/// inverse; otherwise the default path formats the raw value.
	/// </summary>
	private bool ExceptionUpdate(PanelFeatureModuleEffectsDefinition.Item item, IModuleEffectsProvider moduleEffectsProvider)
	{
		float effectValue = moduleEffectsProvider.GetPropertyValue(item.Name);
		if (SimulationProperties.ShipModule_Weapon.LongRangePenalty == item.Name || SimulationProperties.ShipModule_Weapon.MediumRangePenalty == item.Name || SimulationProperties.ShipModule_Weapon.ShortRangePenalty == item.Name)
		{
			if (effectValue < 1f)
			{
				string rangeText;
				// Ratings by penalty: 0 or below is optimal, up to 0.25 effective, up to 0.5
				// average, and above that inadequate. For example, 0.3 reads as average with (1 −
				// 0.3) × 100 = 70%.
				if (effectValue <= 0f)
				{
					rangeText = PanelFeatureModuleEffectsItem.RangeOptimalKey;
				}
				else if (effectValue <= 0.25)
				{
					rangeText = PanelFeatureModuleEffectsItem.RangeEffectiveKey;
				}
				else if (effectValue <= 0.5)
				{
					rangeText = PanelFeatureModuleEffectsItem.RangeAverageKey;
				}
				else
				{
					rangeText = PanelFeatureModuleEffectsItem.RangeInadequateKey;
				}
				rangeText = Gui.Localize(rangeText);
				this.ValueLabel.Text = string.Format("{0} ({1}%)", rangeText, Mathf.RoundToInt((1f - effectValue) * 100f));
			}
			return true;
		}
		if (SimulationProperties.ShipModule_Support.NetShipProbe == item.Name && effectValue > 0f)
		{
			float invertedProbe = 1f / effectValue;
			if (item.Interval.Contains(invertedProbe))
			{
				this.ValueLabel.Text = string.Format(item.Format, invertedProbe.ToString());
				return true;
			}
		}
		return false;
	}

	private static readonly StaticString RangeInadequateKey = new StaticString("%PanelFeatureModuleEffectsWeaponRangeValueInadequate");

	private static readonly StaticString RangeAverageKey = new StaticString("%PanelFeatureModuleEffectsWeaponRangeValueAverage");

	private static readonly StaticString RangeEffectiveKey = new StaticString("%PanelFeatureModuleEffectsWeaponRangeValueEffective");

	private static readonly StaticString RangeOptimalKey = new StaticString("%PanelFeatureModuleEffectsWeaponRangeValueOptimal");

	private static readonly StaticString WeaponNatureKey = new StaticString("%PanelFeatureModuleEffectsWeaponTypeTitle");

	public AgePrimitiveLabel DescriptionLabel;

	public AgePrimitiveLabel ValueLabel;

	public float BaseHeight = 20f;

	public float MaxHeight = 30f;
}
