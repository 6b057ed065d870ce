/*
 * Draws a flat overlay above one 3D flotilla card. It shows an icon for the flotilla's optimal
 * range and a gauge of its ships' average efficiency at that range, plus a second gauge for a
 * dragged ship. Bind attaches the overlay to a 3D card, places it over that card's anchor point
 * and subscribes to the card's ship list changes, so any change repaints it at once. Unbind
 * detaches it and removes its tutorial key. When a tutorial prefix is given, Refresh keeps a
 * per-index tutorial key registered only while the flotilla is valid.
 */
using Cyrotor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFlotillaCard2D : GuiPanel
{
	public AgePrimitiveSector EfficiencyGauge;

	public AgePrimitiveSector CurrentDraggedShipEfficiencyGauge;

	public AgeTransform RangeIconGroup;

	public AgePrimitiveImage RangeIcon;

	/// <summary>
	/// The tutorial key this panel has registered, or null when none is. Refresh and Unbind test it
	/// so a key is not added or removed twice.
	/// </summary>
	private string tutorialKey;

	public Vector2 AnchorPoint { get; set; }

	public EncounterPlayFlotillaCard3D Card3D { get; set; }

	public IEncounterFlotillaRequestedData FlotillaData { get; private set; }

	private Color Color { get; set; }

	public EncounterPlayShipItem CurrentDraggedShipItem { get; set; }

	public int Index { get; private set; }

	public string TutorialKeyPrefix { get; private set; }

	public void Bind(IEncounterFlotillaRequestedData flotillaData, EncounterPlayFlotillaCard3D card3D, Color color, int index, string tutorialKeyPrefix)
	{
		FlotillaData = flotillaData;
		Dirty = true;
		base.Visible = true;
		Color = color;
		// A rebind without Unbind first drops the handler from the card bound before.
		if (Card3D != null)
		{
			Card3D.OnShipListChanged -= EncounterPlayFlotillaCard3D_OnShipListChanged;
		}
		Card3D = card3D;
		Card3D.OnShipListChanged += EncounterPlayFlotillaCard3D_OnShipListChanged;
		AnchorPoint = Card3D.AnchorPoint;
		// Centers the panel horizontally on the anchor and puts its bottom edge on it; an anchor
		// at (400, 300) with a 120 by 80 panel gives X 340 and Y 220.
		base.AgeTransform.X = AnchorPoint.x - base.AgeTransform.Width * 0.5f;
		base.AgeTransform.Y = AnchorPoint.y - base.AgeTransform.Height;
		Index = index;
		TutorialKeyPrefix = tutorialKeyPrefix;
	}

	public void Unbind()
	{
		if (Card3D != null)
		{
			Card3D.OnShipListChanged -= EncounterPlayFlotillaCard3D_OnShipListChanged;
		}
		Card3D = null;
		FlotillaData = null;
		CurrentDraggedShipItem = null;
		if (!string.IsNullOrEmpty(tutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			// If the service is not found, tutorialKey keeps its value, so a later Refresh will
			// not add the key again.
			if (tutorialManagementService != null)
			{
				tutorialManagementService.RemoveKey(tutorialKey);
				tutorialKey = null;
			}
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// FlotillaData is read without a null check, so Refresh may only run while the panel is
		// bound.
		string optimalRangeName = FlotillaData.FlotillaDefinition.OptimalRangeName;
		RangeIcon.Image = Gui.GetTexture("FlotillaRange" + optimalRangeName, Gui.ImageSize.Large, null);
		AgeModifierSet component = RangeIcon.GetComponent<AgeModifierSet>();
		if (component != null)
		{
			Gui.OverrideTintColorRGBAtRank(component, "AgePrimitiveImage", Color.r, Color.g, Color.b, 4);
			Gui.OverrideTintColorRGBAtRank(component, "AgePrimitiveImage", Color.r, Color.g, Color.b, 5);
		}
		float averageRangeEfficiency = GuiBattleHelpers.GetAverageRangeEfficiency(FlotillaData.ShipsData, optimalRangeName);
		// Efficiency is drawn as a fraction of a full turn: 0.75 gives a 270 degree sector.
		EfficiencyGauge.MaxAngle = averageRangeEfficiency * 360f;
		EfficiencyGauge.TintColor = Color;
		if (!string.IsNullOrEmpty(TutorialKeyPrefix))
		{
			if (FlotillaData.IsFlotillaValid)
			{
				base.AgeTransform.Enable = true;
				if (string.IsNullOrEmpty(tutorialKey))
				{
					// Index is zero-based, so the first panel gets the suffix
					// EncounterPlayFlotillaCard1.
					tutorialKey = $"{TutorialKeyPrefix}_EncounterPlayFlotillaCard{Index + 1}";
					ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
					Gui.AssertNotNull(tutorialService);
					tutorialService.AddKey(tutorialKey);
				}
			}
			else
			{
				base.AgeTransform.Enable = false;
				if (!string.IsNullOrEmpty(tutorialKey))
				{
					ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
					Gui.AssertNotNull(tutorialManagementService);
					tutorialManagementService.RemoveKey(tutorialKey);
					tutorialKey = null;
				}
			}
		}
		// This reads Card3D without a check, so the panel must be bound to a 3D card.
		if (Card3D.HideIfInvalid)
		{
			base.AgeTransform.Visible = FlotillaData.IsFlotillaValid;
		}
		if (CurrentDraggedShipItem != null && FlotillaData.IsFlotillaValid)
		{
            CurrentDraggedShipEfficiencyGauge.AgeTransform.Visible = true;
			GuiShip guiShip = new GuiShip(CurrentDraggedShipItem.ShipData.Ship);
			// Takes the dragged ship's efficiency for this flotilla's optimal range. If no entry
			// matches, FirstOrDefault yields a default pair with value 0 and the gauge is drawn
			// empty.
			CurrentDraggedShipEfficiencyGauge.MaxAngle = (guiShip.GetRangeEfficiencies().FirstOrDefault((KeyValuePair<StaticString, float> kvp) => kvp.Key == optimalRangeName)).Value * 360f;
		}
		else
		{
            CurrentDraggedShipEfficiencyGauge.AgeTransform.Visible = false;
		}
		// The tooltip repeats the range title and the same average efficiency that the main gauge
		// draws.
		base.AgeTransform.AgeTooltip.Content = Gui.Localize("%AdvancedPlayFlotillaRangeAndEfficiencyDescription", Gui.GetLocalizedTitle("FlotillaRange" + optimalRangeName), averageRangeEfficiency.ToString(0, true, false));
	}

	/// <summary>
	/// Redraws immediately rather than waiting for the dirty flag, so the gauges follow ships as
	/// they move between flotillas.
	/// </summary>
	private void EncounterPlayFlotillaCard3D_OnShipListChanged(EncounterPlayShipCard3D card)
	{
		RefreshNow();
	}
}
