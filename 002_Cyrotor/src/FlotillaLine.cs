/*
 * Fills one flotilla row: Bind writes the flotilla index, builds one BattleShipItem per battle
 * ship through the table's reserve, refresh and arrange sequence, then sizes the row to its
 * content or collapses it when there are no ships. The other empire passed to Bind is kept so each
 * ship item can be bound against it. Unbind unbinds every ship item and drops that reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FlotillaLine : GuiBehaviour
{
	public void Bind(GuiFlotilla guiFlotilla, Empire otherEmpire)
	{
		this.OtherEmpire = otherEmpire;
		this.FlotillaIndexLabel.Text = guiFlotilla.VisualFlotillaIndex.ToString();
		List<GuiBattleShip> list = guiFlotilla.GetGuiBattleShips().ToList<GuiBattleShip>();
		// Enough children are reserved for the ships first, and each child is then bound through
		// BindBattleShipItem.
		this.BattleShipItemsTable.ReserveChildren(list.Count, this.BattleShipItemPrefab, "BattleShipItem");
		this.BattleShipItemsTable.RefreshChildrenIList<GuiBattleShip>(list, new AgeTransform.RefreshTableItem<GuiBattleShip>(this.BindBattleShipItem));
		this.BattleShipItemsTable.ArrangeChildren(false);
		// An empty flotilla shows the empty label, is disabled and gets the fixed MinimumSize
		// height of 36 instead of fitting to its children.
		if (list.Count == 0)
		{
			this.EmptyLabel.Visible = true;
			base.AgeTransform.Enable = false;
			base.AgeTransform.Height = MinimumSize;
		}
		else
		{
			this.EmptyLabel.Visible = false;
			base.AgeTransform.Enable = true;
			base.AgeTransform.FitToLastVisibleChildVertically();
		}
	}

	public void Unbind()
	{
		foreach (BattleShipItem battleShipItem in this.BattleShipItemsTable.GetChildren<BattleShipItem>(true))
		{
			battleShipItem.Unbind();
		}
		this.OtherEmpire = null;
	}

	private void BindBattleShipItem(AgeTransform tableitem, GuiBattleShip guiBattleShip, int index)
	{
		BattleShipItem component = tableitem.GetComponent<BattleShipItem>();
		if (component != null)
		{
			component.Bind(guiBattleShip, this.OtherEmpire);
		}
	}

	private Empire OtherEmpire { get; set; }

	private static readonly int MinimumSize = 36;

	public Transform BattleShipItemPrefab;

	public AgeTransform BattleShipItemsTable;

	public AgePrimitiveLabel FlotillaIndexLabel;

	public AgePrimitiveLabel EmptyLabel;
}
