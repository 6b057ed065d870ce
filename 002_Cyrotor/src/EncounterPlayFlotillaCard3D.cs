/*
 * A 3D card for a single flotilla: it lists that flotilla's ships and binds its numbered marker.
 * It disables itself when the flotilla is invalid, and also hides itself when HideIfInvalid is
 * set. When ShowCommandPoints is set, it prints minimum command points or unlock conditions. It
 * also exposes a camera-space anchor, taken from a child transform, where the matching 2D overlay
 * card is placed. FlotillaData must be set before the card's ships or info are read.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFlotillaCard3D : EncounterPlayShipCard3D
{
	public delegate void FlotillaCardCallback(EncounterPlayFlotillaCard3D card);

	public AgeTransform AnchorFor2DCard;

	public EncounterPlayFlotillaIndex3D FlotillaIndex;

	public AgeTransform FlotillaDominanceStar;

	public AgePrimitiveLabel CommandPointsLabel;

	public Vector2 AnchorPoint
	{
		get
		{
			// Extents are recomputed first so the global position reflects the latest layout
			// before it is converted to camera space.
			AnchorFor2DCard.ComputeExtents(0f, 0f);
			return AnchorFor2DCard.Screen.LocalToCameraPoint(AnchorFor2DCard.GetGlobalPosition().position);
		}
	}

	public IEncounterFlotillaRequestedData FlotillaData { get; set; }

	public string OpposingFlotillaRange { get; set; }

	public int VisualFlotillaIndex { get; set; }

	public bool ShowCommandPoints { get; set; }

	public bool HideIfInvalid { get; set; }

	public override IEnumerable<IEncounterShipRequestedData> ShipsData
	{
		get
		{
			foreach (IEncounterShipRequestedData shipsDatum in FlotillaData.ShipsData)
			{
				yield return shipsDatum;
			}
		}
	}

	public override bool Refresh(bool forceRefresh = false)
	{
		// A hidden or unbound card reports that nothing was refreshed.
		if (hiddenCard || FlotillaData == null)
		{
			return false;
		}
		bool result = base.Refresh();
		// Invalid flotillas stay on screen but disabled, unless HideIfInvalid also hides them.
		base.AgeTransform.Enable = FlotillaData.IsFlotillaValid;
		if (HideIfInvalid)
		{
			base.AgeTransform.Visible = FlotillaData.IsFlotillaValid;
		}
		return result;
	}

	protected override void RefreshFighterBomberData(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup)
	{
		fighterBomberCard.Refresh(FlotillaData, useSetup);
	}

	protected override void RefreshInfo()
	{
		base.RefreshInfo();
		FlotillaIndex.Bind(VisualFlotillaIndex, Color, FlotillaData.IsFlotillaValid);
		// Both are cleared first, so text from an earlier binding never remains when no branch
		// below sets it.
		FlotillaDominanceStar.Visible = false;
		CommandPointsLabel.Visible = false;
		if (!ShowCommandPoints)
		{
			return;
		}
		// Valid flotillas show their minimum command points. Invalid ones show what unlocks them:
		// the combined message when both thresholds are positive, otherwise whichever one is
		// positive, otherwise nothing. For example, 4 command points and 0 ships gives the
		// command-point-only message.
		if (FlotillaData.IsFlotillaValid && FlotillaData.FlotillaDefinition.CommandPointsMin > 0)
		{
			CommandPointsLabel.Visible = true;
			CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaCPTitle", FlotillaData.FlotillaDefinition.CommandPointsMin);
		}
		else if (!FlotillaData.IsFlotillaValid)
		{
			int uICommandPointsMinForUnlock = FlotillaData.FlotillaDefinition.UICommandPointsMinForUnlock;
			int uIShipsMinForUnlock = FlotillaData.FlotillaDefinition.UIShipsMinForUnlock;
			if (uICommandPointsMinForUnlock > 0 && uIShipsMinForUnlock > 0)
			{
				CommandPointsLabel.Visible = true;
				CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaUnlockCPAndShipsTitle", uICommandPointsMinForUnlock, uIShipsMinForUnlock);
			}
			else if (uICommandPointsMinForUnlock > 0)
			{
				CommandPointsLabel.Visible = true;
				CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaUnlockCPTitle", uICommandPointsMinForUnlock);
			}
			else if (uIShipsMinForUnlock > 0)
			{
				CommandPointsLabel.Visible = true;
				CommandPointsLabel.Text = Gui.Localize("%AdvancedPlayFlotillaUnlockShipsTitle", uIShipsMinForUnlock);
			}
		}
	}

	protected override void RecomputeCardRects(float cardHeight)
	{
		base.RecomputeCardRects(cardHeight);
		if (AnchorFor2DCard != null)
		{
			// Keeps the 2D anchor at the vertical middle of the card rect after each layout pass.
			AnchorFor2DCard.Y = localCardRect.y + 0.5f * localCardRect.height;
		}
	}
}
