/*
 * Shows one encounter group's ships during a space battle in three flotilla columns and keeps each
 * ship item in step with damage, status, scan view and camera target. Callers set GalaxyEncounter,
 * which hooks the free camera's TargetSet event and fills Encounter. They also set EncounterGroup,
 * which hooks Refreshed to redraw the morale bonus. On show, each flotilla's ships are sorted by
 * size, grouped into rows and built into items recorded in shipItemsByGUID. The damage, status,
 * scan and camera handlers all look items up in that dictionary, which is released and cleared on
 * hide.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleStateGroupPanel : GuiPanel
{
	/// <summary>
	/// Orders ships by ascending ShipSize so that equal sizes sit next to each other for the row
	/// grouping in SetupFlotillaItem.
	/// </summary>
	public class ShipComparer : IComparer<EncounterShip>
	{
		public int Compare(EncounterShip x, EncounterShip y)
		{
			return x.ShipSize.CompareTo(y.ShipSize);
		}
	}

	/// <summary>
	/// Matches the FlotillaItems length asserted in Load and the fixed loop in OnBeginShow.
	/// </summary>
	public const int FlotillasCount = 3;

	public static readonly StaticString SpaceBattleMoraleBonusName = (StaticString)"SpaceBattleMoraleBonus";

	public static readonly StaticString MoraleBonusDescriptorName = (StaticString)"MoraleBonusDescriptor";

	public Transform ShipItemsTablePrefab;

	public Transform ShipItemPrefab;

	public AgeTransform[] FlotillaItems;

	public GuiPanel MoraleBonusPanel;

	public AgePrimitiveLabel MoraleBonusLabel;

	public AgeTooltip MoraleBonusTooltip;

	/// <summary>
	/// Width of the first flotilla item at load, later scaled by OnApplyHighDefinition; the shown
	/// panel is never narrower than this.
	/// </summary>
	private float minimumWidth;

	/// <summary>
	/// Last morale bonus drawn. It is reset to zero on each show, so the first refresh after
	/// showing redraws unless the bonus is also zero, in which case the panel stays hidden.
	/// </summary>
	private float previousMoralBonus;

	private GalaxyEncounter privateGalaxyEncounter;

	private EncounterGroup privateEncounterGroup;

	private Dictionary<GameEntityGUID, BattleStateShipItem> shipItemsByGUID = new Dictionary<GameEntityGUID, BattleStateShipItem>();

	private ShipComparer shipComparer = new ShipComparer();

	public GalaxyEncounter GalaxyEncounter
	{
		get
		{
			return privateGalaxyEncounter;
		}
		// The old camera's TargetSet handler is removed before the new one is added. The cast
		// throws if the controller is not the free-camera type. Setting null also hides the panel.
		set
		{
			if (privateGalaxyEncounter != null)
			{
				((EncounterCameraFPSController_FreeCamera)privateGalaxyEncounter.CameraFPSController).TargetSet -= EncounterCameraFPSController_TargetSet;
				Encounter = null;
			}
			privateGalaxyEncounter = value;
			if (privateGalaxyEncounter != null)
			{
				((EncounterCameraFPSController_FreeCamera)privateGalaxyEncounter.CameraFPSController).TargetSet += EncounterCameraFPSController_TargetSet;
				Encounter = privateGalaxyEncounter.Encounter;
			}
			else
			{
				Hide(true);
			}
		}
	}

	public EncounterGroup EncounterGroup
	{
		get
		{
			return privateEncounterGroup;
		}
		// The previous group is unsubscribed first, so this panel holds at most one Refreshed
		// subscription at a time.
		set
		{
			if (privateEncounterGroup != null)
			{
				privateEncounterGroup.Refreshed -= EncounterGroup_Refreshed;
			}
			privateEncounterGroup = value;
			if (privateEncounterGroup != null)
			{
				privateEncounterGroup.Refreshed += EncounterGroup_Refreshed;
			}
		}
	}

	private Encounter Encounter { get; set; }

	public void OnFlotillaStatusChanged(EncounterFlotilla encounterFlotilla)
	{
		// Only destruction starts the column's modifiers. Index picks the column, so it must be 0
		// to 2.
		if (encounterFlotilla.Status == EncounterEntityStatus.Destroyed)
		{
			FlotillaItems[encounterFlotilla.Index].StartAllModifiers();
		}
	}

	public void OnShipDamaged(EncounterShip encounterShip, float damage)
	{
		BattleStateShipItem value;
		// Ships that have no item, such as those skipped for lacking ShipData, are ignored.
		if (shipItemsByGUID.TryGetValue(encounterShip.Ship.GUID, out value))
		{
			value.Refresh();
			value.AgeTransform.AgeTooltip.Anchor = base.AgeTransform;
		}
	}

	public void OnShipStatusChanged(EncounterShip encounterShip)
	{
		BattleStateShipItem value;
		if (shipItemsByGUID.TryGetValue(encounterShip.Ship.GUID, out value))
		{
			value.Refresh();
			if (encounterShip.Status == EncounterEntityStatus.Destroyed)
			{
				value.StartDestroyAnimation();
			}
		}
	}

	public override void Load()
	{
		base.Load();
		// The layout has three fixed flotilla slots, and OnBeginShow indexes all three.
		Gui.Assert(FlotillaItems.Length == 3);
		minimumWidth = FlotillaItems[0].Width;
		MoraleBonusTooltip.Target = new GuiDescriptorEffect(SpaceBattleMoraleBonusName, MoraleBonusDescriptorName, "ClassFleet");
	}

	public override void Unload()
	{
		MoraleBonusTooltip.ReleaseData();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Starts at the minimum, and each SetupFlotillaItem call raises it to that item's width if
		// wider. With minimumWidth 200 and flotillas 180, 260 and 240 wide, the panel becomes 260
		// wide.
		float maxChildWidth = minimumWidth;
		for (int i = 0; i < 3; i++)
		{
			SetupFlotillaItem(FlotillaItems[i], EncounterGroup.Flotillas[i], ref maxChildWidth);
		}
		base.AgeTransform.Width = maxChildWidth;
		// Hidden instantly here; RefreshMoralBonus in OnEndShow decides whether it comes back.
		MoraleBonusPanel.Hide(true);
		// Subscribed only while the panel is shown and removed in OnBeginHide.
		Gui.GuiGameWindowService.ScanViewSwitched += GuiGameWindowService_ScanViewSwitched;
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		previousMoralBonus = 0f;
		RefreshMoralBonus();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		Gui.GuiGameWindowService.ScanViewSwitched -= GuiGameWindowService_ScanViewSwitched;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		foreach (KeyValuePair<GameEntityGUID, BattleStateShipItem> item in shipItemsByGUID)
		{
			// Items are released and the dictionary is cleared, so the next show rebuilds and
			// re-registers every item. A leftover entry would make Add in SetupShipItem throw on a
			// repeated GUID.
			item.Value.Release();
		}
		shipItemsByGUID.Clear();
	}

	private void SetupFlotillaItem(AgeTransform flotillaItem, EncounterFlotilla encounterFlotilla, ref float maxChildWidth)
	{
		// The item is detached and auto-sized so its width fits its rows while it is measured; the
		// attachment is restored after the width is read below.
		flotillaItem.AttachLeft = false;
		flotillaItem.AttachRight = false;
		flotillaItem.AutoResizeWidth = true;
		flotillaItem.ResetAllModifiers();
		List<EncounterShip> list = new List<EncounterShip>(encounterFlotilla.Ships);
		list.Sort(shipComparer);
		List<List<GuiBattleShip>> shipRows = new List<List<GuiBattleShip>>();
		// Starts empty so the first ship always opens a row, and a new row opens whenever Size
		// differs from the previous ship's. For sizes A, A, B this gives the rows [A, A] and [B].
		StaticString rowSize = StaticString.Empty;
		for (int i = 0; i < list.Count; i++)
		{
			GuiBattleShip guiBattleShip = new GuiBattleShip(list[i], false, true);
			if (guiBattleShip.Size != rowSize)
			{
				rowSize = guiBattleShip.Size;
				List<GuiBattleShip> row = new List<GuiBattleShip>();
				shipRows.Add(row);
			}
			// A ship without ShipData gets no item, but a row opened for it stays in shipRows.
			if (guiBattleShip != null && guiBattleShip.ShipData != null)
			{
				shipRows[shipRows.Count - 1].Add(guiBattleShip);
			}
		}
		flotillaItem.ReserveChildren(shipRows.Count, ShipItemsTablePrefab, "Item");
		flotillaItem.RefreshChildrenIList(shipRows, SetupShipItemsTable);
		flotillaItem.ArrangeChildren();
		maxChildWidth = Mathf.Max(flotillaItem.Width, maxChildWidth);
		flotillaItem.AutoResizeWidth = false;
		flotillaItem.AttachLeft = true;
		flotillaItem.AttachRight = true;
	}

	private void SetupShipItemsTable(AgeTransform tableItem, List<GuiBattleShip> battleShips, int index)
	{
		// Each row copies its flotilla item's SecondOrder.
		tableItem.SecondOrder = tableItem.Parent.SecondOrder;
		tableItem.ReserveChildren(battleShips.Count, ShipItemPrefab, "Item");
		tableItem.RefreshChildrenIList(battleShips, SetupShipItem);
		tableItem.ArrangeChildren();
	}

	private void SetupShipItem(AgeTransform tableItem, GuiBattleShip guiBattleShip, int index)
	{
		BattleStateShipItem component = tableItem.GetComponent<BattleStateShipItem>();
		if (component != null)
		{
			if (guiBattleShip != null && guiBattleShip.ShipData != null)
			{
				component.Setup(guiBattleShip);
				// Registering the item by ship GUID lets the damage, status, scan and camera
				// handlers find it later.
				shipItemsByGUID.Add(guiBattleShip.ShipData.ShipGUID, component);
			}
			else
			{
				// An item given no ship data is released and hidden rather than left showing an
				// earlier ship.
				component.Release();
				component.AgeTransform.Visible = false;
			}
		}
	}

	private void RefreshMoralBonus()
	{
		float moraleBonus = EncounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.MoraleBonus);
		// An unchanged bonus needs no redraw. The cached value is updated only after the opponent
		// check, so while every opposing flotilla is gone the display stays as it was.
		if (previousMoralBonus == moraleBonus)
		{
			return;
		}
		if (AreOpponentFlotillasDestroyed())
		{
			return;
		}
		previousMoralBonus = moraleBonus;
		if (moraleBonus > 0f)
		{
			// A bonus of exactly 1 shows only the icon; any other positive value adds a second
			// line with x and the value.
			MoraleBonusLabel.Text = "[happiness]";
			if (moraleBonus != 1f)
			{
				AgePrimitiveLabel moraleBonusLabel = MoraleBonusLabel;
				moraleBonusLabel.Text = moraleBonusLabel.Text + "\nx" + moraleBonus.ToString(1, false, false);
			}
			// Hiding instantly before Show restarts the show transition each time the value
			// changes.
			MoraleBonusPanel.Hide(true);
			MoraleBonusPanel.Show();
		}
		else
		{
			MoraleBonusPanel.Hide();
		}
	}

	private bool AreOpponentFlotillasDestroyed()
	{
		// Two groups are expected: index 0 is checked against Groups[1], and any other index
		// against Groups[0].
		EncounterGroup encounterGroup = ((EncounterGroup.Index != 0) ? GalaxyEncounter.Groups[0].EncounterGroup : GalaxyEncounter.Groups[1].EncounterGroup);
		// Returns true only when no flotilla is Alive, so a group with no flotillas also counts as
		// destroyed.
		for (int i = 0; i < encounterGroup.Flotillas.Length; i++)
		{
			if (encounterGroup.Flotillas[i].Status == EncounterEntityStatus.Alive)
			{
				return false;
			}
		}
		return true;
	}

	private void OnApplyHighDefinition(float scale)
	{
		// The result is rounded to a whole width; for example, 200 at scale 1.5 gives 300.
		minimumWidth = Mathf.Round(minimumWidth * scale);
	}

	private void EncounterGroup_Refreshed(object sender)
	{
		RefreshMoralBonus();
	}

	private void GuiGameWindowService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		foreach (KeyValuePair<GameEntityGUID, BattleStateShipItem> item in shipItemsByGUID)
		{
			item.Value.Refresh();
		}
	}

	private void EncounterCameraFPSController_TargetSet(object sender, EncounterFreeCameraTargetSetEventArgs e)
	{
		GalaxyEncounterShip galaxyEncounterShip = e.CameraTarget as GalaxyEncounterShip;
		// A target that is not a ship compares against GameEntityGUID.Zero. Only the item whose
		// GUID matches the targeted ship is toggled on, and all others are set off.
		GameEntityGUID gUID = ((!(galaxyEncounterShip != null)) ? GameEntityGUID.Zero : galaxyEncounterShip.EncounterShip.Ship.GUID);
		foreach (KeyValuePair<GameEntityGUID, BattleStateShipItem> item in shipItemsByGUID)
		{
			item.Value.SelectionToggle.State = item.Value.GuiBattleShip.GUID == gUID;
		}
	}
}
