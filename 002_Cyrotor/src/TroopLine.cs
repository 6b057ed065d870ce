/*
 * Shows a troop's icon, its unit count in a chosen format and a health bar tinted with its
 * empire's colour. Health is the ratio of final to initial units clamped to 0..1, and the bar can
 * fill from either side. Subclasses can override both Refresh and RefreshTroopCount.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class TroopLine : GuiBehaviour
{
	protected float Health { get; set; }

	public virtual void Refresh(Empire lookingEmpire, GuiTroop guiTroop, float initialUnitCount, float finalUnitCount, TroopLine.TroopCountFormat format, bool inverted = false)
	{
		// A zero or negative initial count gives 0 instead of a division by zero. Example: initial
		// 8 and final 6 give 0.75; a final count above the initial one is clamped to 1.
		this.Health = Mathf.Clamp01((initialUnitCount > 0f) ? (finalUnitCount / initialUnitCount) : 0f);
		this.RefreshTroopCount(lookingEmpire, guiTroop, initialUnitCount, finalUnitCount, format);
		if (base.AgeTransform.AgeTooltip != null)
		{
			base.AgeTransform.AgeTooltip.Target = guiTroop;
			base.AgeTransform.AgeTooltip.Context = guiTroop.Empire;
		}
		this.TroopIcon.Image = guiTroop.GetCommonImage(Gui.ImageSize.Medium);
		if (this.TroopLifeBackgroundBar != null)
		{
			this.TroopLifeBackgroundBar.TintColor = guiTroop.Empire.DefaultColor;
		}
		if (this.TroopLifeRemainingBar != null)
		{
			this.TroopLifeRemainingBar.GetComponent<AgePrimitiveImage>().TintColor = guiTroop.Empire.DefaultColor;
			// The bar is hidden when there were no units or none remain. Example at 0.75: normal
			// spans 0% to 75%, inverted spans 25% to 100%, so it fills from the right.
			this.TroopLifeRemainingBar.Visible = (initialUnitCount > 0f && this.Health > 0f);
			this.TroopLifeRemainingBar.PercentLeft = (inverted ? ((1f - this.Health) * 100f) : 0f);
			this.TroopLifeRemainingBar.PercentRight = (inverted ? 100f : (this.Health * 100f));
		}
	}

	protected virtual void RefreshTroopCount(Empire lookingEmpire, GuiTroop guiTroop, float initialUnitCount, float finalUnitCount, TroopLine.TroopCountFormat format)
	{
		// Locked troop types show "-" whatever format was asked for.
		if (!guiTroop.IsUnlocked())
		{
			this.TroopCount.Text = "-";
			this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupLockedTroopTypeDescription";
			return;
		}
		switch (format)
		{
		case TroopLine.TroopCountFormat.Setup:
			if (initialUnitCount != finalUnitCount)
			{
				// When counts differ, the left side shows a bonus and the other side a range.
				// Example: 8 to 10 gives "8 (+2)" on the left and "8 - 10" otherwise.
				if (guiTroop.IsOnLeft)
				{
					float unitBonus = finalUnitCount - initialUnitCount;
					this.TroopCount.Text = string.Format("{0} (+{1})", initialUnitCount, unitBonus);
					this.TroopCountTooltip.Content = Gui.Localize("%NotificationGroundBattleSetupTroopUnitCountWithBonusDescription", new object[]
					{
						unitBonus
					});
					return;
				}
				this.TroopCount.Text = string.Format("{0} - {1}", initialUnitCount, finalUnitCount);
				this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountWithRangeDescription";
				return;
			}
			else
			{
				this.TroopCount.Text = initialUnitCount.ToString();
				this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountDescription";
			}
			break;
		case TroopLine.TroopCountFormat.Report:
			// Example: 6 remaining of 8 gives "6/8".
			this.TroopCount.Text = string.Format("{0}/{1}", finalUnitCount, initialUnitCount);
			this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountRemainingDescription";
			break;
		case TroopLine.TroopCountFormat.HealthPercent:
			this.TroopCount.Text = this.Health.ToString(0, true, false);
			this.TroopCountTooltip.ReleaseData();
			break;
		// Normal, like any value not listed, reaches this branch and throws, so callers have to
		// pass Setup, Report or HealthPercent.
		default:
			throw new NotImplementedException();
		}
	}

	public AgePrimitiveImage TroopIcon;

	public AgePrimitiveLabel TroopCount;

	public AgeTooltip TroopCountTooltip;

	public AgePrimitiveImage TroopLifeBackgroundBar;

	public AgeTransform TroopLifeRemainingBar;

	[Serializable]
	public enum TroopCountFormat
	{
		Normal,
		Setup,
		Report,
		HealthPercent
	}
}
