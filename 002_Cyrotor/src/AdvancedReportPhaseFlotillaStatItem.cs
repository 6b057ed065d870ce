/*
 * Shows how one player flotilla fared against its enemy counterpart in one battle phase, using a
 * range icon, a damage gauge, a tint for whichever side dealt more damage, and a tooltip. Mouse
 * enter and leave events are forwarded through SendMessage to the client object passed to Refresh.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AdvancedReportPhaseFlotillaStatItem : GuiBehaviour
{
	public int PhaseItemIndex { get; private set; }

	public int VisualFlotillaIndex { get; private set; }

	public void Refresh(GameObject client, int phaseIndex, EncounterFlotilla playerFlotilla, EncounterFlotilla enemyFlotilla, int phaseItemIndex)
	{
		this.client = client;
		// An invalid player flotilla hides the item and leaves PhaseItemIndex and
		// VisualFlotillaIndex as they were.
		if (!playerFlotilla.IsFlotillaValid)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.Visible = true;
		this.PhaseItemIndex = phaseItemIndex;
		// This is the one-based number shown to the player; flotilla index 0 shows as 1.
		this.VisualFlotillaIndex = playerFlotilla.Index + 1;
		Color playerColor = (playerFlotilla.Parent as EncounterGroup).Leader.Empire.Color;
		Color enemyColor = (enemyFlotilla.Parent as EncounterGroup).Leader.Empire.Color;
		string rangeName = string.Empty;
		if (playerFlotilla.AvailableTargetingRanges != null)
		{
			// The first targeting range whose phase matches sets the icon. If none matches,
			// rangeName stays empty and the icon keeps its previous image.
			for (int i = 0; i < playerFlotilla.AvailableTargetingRanges.Length; i++)
			{
				if (playerFlotilla.AvailableTargetingRanges[i].PhaseIndex == phaseIndex)
				{
					rangeName = playerFlotilla.AvailableTargetingRanges[i].RangeName;
					this.RangeIcon.Image = Gui.GetTexture("FlotillaRange" + rangeName, Gui.ImageSize.Large, null);
					break;
				}
			}
		}
		else
		{
			Gui.LogWarning("No winning Flotilla Range for phase {0} and flotilla {1}", new object[]
			{
				phaseIndex,
				this.VisualFlotillaIndex
			});
			this.RangeIcon.Image = null;
		}
		// The damage property name is built from the one-based phase item index, so item 0 reads
		// DamageAppliedPhase1.
		float playerDamage = playerFlotilla.GetPropertyValue("DamageAppliedPhase" + (this.PhaseItemIndex + 1).ToString());
		float enemyDamage = enemyFlotilla.GetPropertyValue("DamageAppliedPhase" + (this.PhaseItemIndex + 1).ToString());
		this.PowerGauge.Refresh(playerDamage, playerColor, enemyDamage, enemyColor, 0.5f, false);
		Color white = Color.white;
		// Equal damage keeps the range icon tint white; otherwise the tint takes the color of the
		// empire that dealt more damage.
		if (playerDamage > enemyDamage)
		{
			white = playerColor;
		}
		else if (enemyDamage > playerDamage)
		{
			white = enemyColor;
		}
		Gui.OverrideTintColorRGBAtRank(this.RangeIconModifierSet, "AgePrimitiveImage", white.r, white.g, white.b, 3);
		base.AgeTransform.AgeTooltip.Content = Gui.Localize("%AdvancedReportFlotillaStatDescription", new object[]
		{
			this.VisualFlotillaIndex.ToString(),
			Gui.GetLocalizedTitle("FlotillaRange" + rangeName),
			(this.PhaseItemIndex + 1).ToString(),
			Mathf.Floor(playerDamage).ToString(),
			Mathf.Floor(enemyDamage).ToString()
		});
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnMouseEnterFlotillaStatItem", this);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnMouseLeaveFlotillaStatItem", this);
		}
	}

	public AgePrimitiveImage RangeIcon;

	public AgeModifierSet RangeIconModifierSet;

	public BattlePowerGauge PowerGauge;

	private GameObject client;
}
