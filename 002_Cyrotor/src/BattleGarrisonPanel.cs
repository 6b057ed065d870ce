/*
 * Lists every ship of one or more garrisons in a table, with a combined title and a command-point
 * total. Either Bind overload appends garrisons and stores the client object and the opposing
 * empire. Refresh rebuilds the flat ship list from all garrisons each time and binds one table
 * item per ship. Unbind detaches the items and clears all bound state, and it is the only place
 * the garrison list is emptied.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleGarrisonPanel : GuiPanel
{
	public Transform BattleShipItemPrefab;

	public AgeTransform BattleShipItemsTable;

	public AgePrimitiveLabel GarrisonTitle;

	public AgePrimitiveLabel CommandPointsLabel;

	protected GameObject client;

	protected List<GuiBattleGarrison> privateGuiBattleGarrisons = new List<GuiBattleGarrison>();

	/// <summary>
	/// Rebuilt from scratch on every Refresh, so it only reflects the garrisons bound at that
	/// moment.
	/// </summary>
	protected List<GuiBattleShip> guiBattleShips = new List<GuiBattleShip>();

	public bool ShowHeroShip { get; set; }

	public List<GuiBattleGarrison> GuiBattleGarrisons => privateGuiBattleGarrisons;

	private Empire OtherEmpire { get; set; }

	public virtual void Bind(GuiBattleGarrison guiBattleGarrison, GameObject client, Empire otherEmpire)
	{
		// Appends to any garrisons already bound. Callers rebinding the panel must call Unbind
		// first.
		privateGuiBattleGarrisons.Add(guiBattleGarrison);
		this.client = client;
		OtherEmpire = otherEmpire;
	}

	public virtual void Bind(List<GuiBattleGarrison> guiBattleGarrisons, GameObject client, Empire otherEmpire)
	{
		for (int i = 0; i < guiBattleGarrisons.Count; i++)
		{
			privateGuiBattleGarrisons.Add(guiBattleGarrisons[i]);
		}
		OtherEmpire = otherEmpire;
		this.client = client;
	}

	public virtual void Unbind()
	{
		foreach (BattleShipItem item in BattleShipItemsTable.GetChildren<BattleShipItem>())
		{
			item.Unbind();
		}
		privateGuiBattleGarrisons.Clear();
		guiBattleShips.Clear();
		client = null;
		OtherEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		RefreshNow();
	}

	protected override void Refresh()
	{
		base.Refresh();
		guiBattleShips.Clear();
		int totalCommandPoints = 0;
		// One pass collects both values. For example, garrisons worth 3 and 5 command points with
		// 2 and 4 ships give a label of "8" and 6 table items, ordered garrison by garrison.
		for (int i = 0; i < privateGuiBattleGarrisons.Count; i++)
		{
			totalCommandPoints += privateGuiBattleGarrisons[i].CommandPoints;
			foreach (GuiBattleShip guiBattleShip in privateGuiBattleGarrisons[i].GetGuiBattleShips(true))
			{
				guiBattleShips.Add(guiBattleShip);
			}
		}
		CommandPointsLabel.Text = totalCommandPoints.ToString();
		if (privateGuiBattleGarrisons.Count > 0)
		{
			GarrisonTitle.Text = privateGuiBattleGarrisons[0].Title;
			if (privateGuiBattleGarrisons.Count > 1)
			{
				AgePrimitiveLabel garrisonTitle = GarrisonTitle;
				garrisonTitle.Text = garrisonTitle.Text + " (" + Gui.Localize("%NotificationBattleSetupMergedFleetsTitle") + ")";
			}
		}
		else
		{
			GarrisonTitle.Text = string.Empty;
		}
		BattleShipItemsTable.ReserveChildren(guiBattleShips.Count, BattleShipItemPrefab, "BattleShipItem");
		BattleShipItemsTable.RefreshChildrenIList(guiBattleShips, BindBattleShipItem);
		BattleShipItemsTable.ArrangeChildren();
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	private void BindBattleShipItem(AgeTransform tableitem, GuiBattleShip guiBattleShip, int index)
	{
		BattleShipItem component = tableitem.GetComponent<BattleShipItem>();
		// Table children without a BattleShipItem component are left unbound.
		if (component != null)
		{
			component.Bind(guiBattleShip, OtherEmpire);
		}
	}

	private void UnbindBattleShipItems()
	{
		foreach (BattleShipItem item in BattleShipItemsTable.GetChildren<BattleShipItem>())
		{
			item.Unbind();
		}
	}
}
