/*
 * Shows the player's and the enemy's military power as two ring sectors whose angles split a full
 * circle by each side's share. The group overload computes both powers and colors, then calls the
 * value overload with the default thickness ratio.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattlePowerGauge : GuiBehaviour
{
	public AgePrimitiveSector LeftPowerGauge;
	public AgePrimitiveSector RightPowerGauge;

	public float MinThickness = 0.05f;
	public float MaxThickness = 0.15f;

	public void Refresh(EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, bool useSetup, bool animated = false)
	{
		float militaryPower = GuiBattleHelpers.GetMilitaryPower(playerEncounterGroup, useSetup, true);
		Color empireColor = playerEncounterGroup.Leader.Empire.Color;
		float enemyMilitaryPower = GuiBattleHelpers.GetMilitaryPower(enemyEncounterGroup, useSetup, true);
		// The enemy color comes from the leader's displayed empire, while the player color comes
		// from its actual empire.
		Color enemyEmpireColor = enemyEncounterGroup.Leader.DisplayedEmpire.Color;
		this.Refresh(militaryPower, empireColor, enemyMilitaryPower, enemyEmpireColor, 0.5f, animated);
	}

	public void Refresh(float leftValue, Color leftColor, float rightValue, Color rightColor, float thicknessRatio = 0.5f, bool animated = false)
	{
		float sectorTotal = leftValue + rightValue;

		// Shares of the total: 75 and 25 give 0.75 and 0.25. A total of zero makes both shares
		// zero, which hides both sectors.
		leftValue = sectorTotal > 0 ? leftValue / sectorTotal : 0;
		rightValue = sectorTotal > 0 ? rightValue / sectorTotal : 0;

		// A thickness ratio of 0.5 with the default bounds gives 0.1, so the rings span radius
		// 0.95 to 1.05.
		float thickness = Mathf.Lerp(MinThickness, MaxThickness, thicknessRatio);
		this.LeftPowerGauge.AgeTransform.Visible = leftValue > 0f;
		this.LeftPowerGauge.TintColor = leftColor;
		this.LeftPowerGauge.MinRadius = 1f - thickness * 0.5f;
		this.LeftPowerGauge.MaxRadius = 1f + thickness * 0.5f;
		this.RightPowerGauge.AgeTransform.Visible = rightValue > 0f;
		this.RightPowerGauge.TintColor = rightColor;
		this.RightPowerGauge.MinRadius = 1f - thickness * 0.5f;
		this.RightPowerGauge.MaxRadius = 1f + thickness * 0.5f;
		AgeModifierSet leftModifierSet = this.LeftPowerGauge.GetComponent<AgeModifierSet>();
		AgeModifierSet rightModifierSet = this.RightPowerGauge.GetComponent<AgeModifierSet>();
		// Sectors run from 1° to share × 360 − 1°, e.g. a share of 0.75 reaches 269°.
		this.LeftPowerGauge.MinAngle = 1f;
		this.RightPowerGauge.MinAngle = 1f;
		// Animation needs modifier sets on both sectors; otherwise the angles are set at once.
		// Animated sectors start collapsed at 1° and grow to their target.
		if (animated && leftModifierSet != null && rightModifierSet != null)
		{
			this.LeftPowerGauge.MaxAngle = 1f;
			leftModifierSet.AnimateTo("AgePrimitiveSector", "MaxAngle", leftValue * 360f - 1f);
			this.RightPowerGauge.MaxAngle = 1f;
			rightModifierSet.AnimateTo("AgePrimitiveSector", "MaxAngle", rightValue * 360f - 1f);
			return;
		}
		this.LeftPowerGauge.MaxAngle = leftValue * 360f - 1f;
		this.RightPowerGauge.MaxAngle = rightValue * 360f - 1f;
	}
}
