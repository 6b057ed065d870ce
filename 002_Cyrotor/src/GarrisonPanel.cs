/*
 * Shows the ships of one bound garrison as ShipItem rows through a GuiGarrison wrapper. The hero
 * ship is included when ShowHeroShip is set. Bind releases any previous garrison, subscribes to
 * three change events through the Garrison setter and refreshes at once. Each event only marks the
 * panel dirty, so rows are rebuilt on the next Refresh. The client object given to Bind is handed
 * to every ShipItem.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GarrisonPanel : GuiPanel
{
	public bool ShowHeroShip { get; set; }

	private GameObject client;

	private Garrison privateGarrison;

	public Transform ShipItemPrefab;

	public AgeTransform ShipTable;

	public GuiGarrison GuiGarrison { get; private set; }

	/// <summary>
	/// The setter moves the CompositionChanged, Refreshed and DescriptorCollectionChanged handlers
	/// from the old garrison to the new one. Assigning null, as Unbind does, only detaches them.
	/// </summary>
	private Garrison Garrison
	{
		get
		{
			return this.privateGarrison;
		}
		set
		{
			if (this.privateGarrison != null)
			{
				this.privateGarrison.CompositionChanged -= this.Garrison_CompositionChanged;
				this.privateGarrison.Refreshed -= this.Garrison_Refreshed;
				this.privateGarrison.DescriptorCollectionChanged -= this.Garrison_DescriptorCollectionChanged;
			}
			this.privateGarrison = value;
			if (this.privateGarrison != null)
			{
				this.privateGarrison.CompositionChanged += this.Garrison_CompositionChanged;
				this.privateGarrison.Refreshed += this.Garrison_Refreshed;
				this.privateGarrison.DescriptorCollectionChanged += this.Garrison_DescriptorCollectionChanged;
			}
		}
	}

	public void Bind(Garrison garrison, GameObject client = null)
	{
		if (this.Garrison != null)
		{
			this.Unbind();
		}
		this.Garrison = garrison;
		this.GuiGarrison = new GuiGarrison(this.Garrison);
		this.client = client;
		this.Refresh();
	}

	public virtual void Unbind()
	{
		if (this.Garrison != null)
		{
			foreach (ShipItem item in this.ShipTable.GetChildren<ShipItem>(true))
			{
				item.Unbind();
			}
			this.client = null;
			this.GuiGarrison = null;
			this.Garrison = null;
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.UnbindShipItems();
		// Rows are unbound before this check. A missing garrison, simulation object or ship list
		// therefore leaves the table with unbound rows and a warning.
		if (this.Garrison == null || this.Garrison.SimulationObject == null || this.Garrison.Ships == null)
		{
			Gui.LogWarning("Trying to refresh a GarrisonPanel with a null Garrison.");
			return;
		}
		// Materialised once so the reserved row count and the bound list agree.
		List<GuiShip> array = this.GuiGarrison.GetGuiShips(this.ShowHeroShip).ToList();
		this.ShipTable.ReserveChildren(array.Count, this.ShipItemPrefab, "ShipItem");
		this.ShipTable.RefreshChildrenIList<GuiShip>(array, this.RefreshShip);
		this.ShipTable.ArrangeChildren(false);
	}

	private void RefreshShip(AgeTransform tableitem, GuiShip guiShip, int index)
	{
		ShipItem component = tableitem.GetComponent<ShipItem>();
		if (component != null)
		{
			component.Bind(guiShip, this.client);
		}
	}

	private void UnbindShipItems()
	{
		foreach (ShipItem item in this.ShipTable.GetChildren<ShipItem>(true))
		{
			item.Unbind();
		}
	}

	private void Garrison_CompositionChanged(object sender, System.EventArgs e)
	{
		base.Dirty = true;
	}

	private void Garrison_Refreshed(object sender)
	{
		base.Dirty = true;
	}

	private void Garrison_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void Ship_Refreshed(object sender)
	{
		// Passes the refreshed ship on to the client object, when one was given, then marks the
		// panel dirty.
		if (this.client != null)
		{
			this.client.SendMessageNullable<object>("Ship_Refreshed", sender);
		}
		base.Dirty = true;
	}
}
