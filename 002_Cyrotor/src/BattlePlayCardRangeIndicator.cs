/*
 * Draws the range bar of a play card for one flotilla: a row of dashes where the optimal range's
 * dash is swapped for a marker tinted in the empire's color. The player's side is laid out left to
 * right, and any other empire's side is mirrored. The tooltip names the range found at the same
 * index in the Long, Medium, Short list.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class BattlePlayCardRangeIndicator : GuiBehaviour
{
	public AgeTransform Dashes;
	public AgeTransform Dot;

	public AgeTransform OptimalRangeDash;
	public AgePrimitiveImage OptimalRangeDashPreIcon;
	public AgePrimitiveImage OptimalRangeDashShipIcon;
	public AgePrimitiveImage OptimalRangeDashPostIcon;

	string[] rangeNames = new string[] { GuiShip.ShipEfficiencyRange.Long.ToString(), GuiShip.ShipEfficiencyRange.Medium.ToString(), GuiShip.ShipEfficiencyRange.Short.ToString() };

	public void Refresh(int optimalRangeIndex, Empire empire, EncounterFlotillaSetup flotillaSetup)
	{
		// An index outside the dash list hides the whole indicator and logs a warning.
		if (optimalRangeIndex >= Dashes.Children.Count || optimalRangeIndex < 0)
		{
			AgeTransform.Visible = false;
			Gui.LogWarning("No dash for range indexed : " + optimalRangeIndex);
			return;
		}
		AgeTransform.Visible = true;
		for (int i = 0; i < Dashes.Children.Count; i++)
		{
			Dashes.Children[i].Visible = true;
		}
		// Table layout is on only while arranging, then switched off so the dash positions stay
		// fixed while the marker is placed.
		Dashes.IsTable = true;
		if (empire.Index == Gui.PlayerEmpire.Index)
		{
			AgeTransform.X = AgeTransform.PixelMarginLeft;
			Dashes.X = 0f;
			Dashes.FirstOrder = AgeTableSortOrder.Ascending;
			Dashes.ArrangeChildren(false);
			OptimalRangeDash.TiltAngle = 0f;
			Dot.AttachRight = true;
			Dot.AttachLeft = false;
			AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BottomLeft;
		}
		else
		{
			AgeTransform.X = AgeTransform.PixelMarginLeft * -1f;
			Dashes.X = Dashes.PixelMarginLeft;
			Dashes.FirstOrder = AgeTableSortOrder.Descending;
			Dashes.ArrangeChildren(false);
			OptimalRangeDash.TiltAngle = 180f;
			Dot.AttachRight = false;
			Dot.AttachLeft = true;
			AgeTransform.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.BottomRight;
		}
		Dashes.IsTable = false;
		AgePrimitiveImage component = Dashes.Children[optimalRangeIndex].GetComponent<AgePrimitiveImage>();
		// Centers the marker on the chosen dash: Dashes.X 0, dash X 40 and width 20, and marker
		// width 30 give X 35.
		OptimalRangeDash.X = Dashes.X + component.AgeTransform.X + component.AgeTransform.Width * 0.5f - OptimalRangeDash.Width * 0.5f;
		OptimalRangeDashPreIcon.TintColor =
		OptimalRangeDashShipIcon.TintColor =
		OptimalRangeDashPostIcon.TintColor = empire.Color;
		// The chosen dash is hidden so the marker takes its place.
		component.Visible = false;

		AgeTransform.AgeTooltip.Content = Gui.Localize("%AdvancedPlayFlotillaOptimalRangeTitle", Gui.GetLocalizedTitle(rangeNames[optimalRangeIndex]));
		// The indicator is disabled only when a setup is given and reports the flotilla as
		// invalid.
		AgeTransform.Enable = flotillaSetup == null || flotillaSetup.IsFlotillaValid;
	}
}
