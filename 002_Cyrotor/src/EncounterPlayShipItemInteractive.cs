/*
 * Makes a ship item that can be dragged and double-clicked, bound to an EncounterShipSetup. A drag
 * start saves the item's position and tells the card container. On drop, the interactive container
 * decides whether to accept the ship, and a refused drop puts the item back. A double-click
 * toggles the setup's flotilla lock. Lock changes from the setup refresh the item through a
 * subscribed handler.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayShipItemInteractive : EncounterPlayShipItem
{
	#region Fields
	public AgeControlDragArea DragArea;

	private bool isDragged;
	private Rect positionBeforeDragging;
	#endregion

	#region Properties
	public bool IsDragged
	{
		get
		{
			return this.isDragged;
		}
	}

	private EncounterShipSetup privateShipSetup;
	public EncounterShipSetup ShipSetup
	{
		get { return this.privateShipSetup; }
		// Moves the LockedInFlotillaChanged subscription from the old setup to the new one, so
		// assigning null in Unbind detaches the handler.
		set
		{
			if (this.privateShipSetup != value)
			{
				if (this.privateShipSetup != null)
				{
					this.privateShipSetup.LockedInFlotillaChanged -= this.ShipSetup_LockedInFlotillaChanged;
				}

				this.privateShipSetup = value;

				if (this.privateShipSetup != null)
				{
					this.privateShipSetup.LockedInFlotillaChanged += this.ShipSetup_LockedInFlotillaChanged;
				}
			}
		}
	}

	private EncounterPlayFlotillaCardContainerInteractive Container
	{
		get
		{
			if (this.Card != null && (this.Card.Container is EncounterPlayFlotillaCardContainerInteractive))
			{
				return (EncounterPlayFlotillaCardContainerInteractive)this.Card.Container;
			}
			return null;
		}
	}
	#endregion

	#region Methods
	public override void Bind(IEncounterShipRequestedData shipData, Empire otherEmpire)
	{
		// ShipSetup is assigned first, so it is already set when base.Bind runs.
		this.ShipSetup = shipData as EncounterShipSetup;
		Gui.AssertNotNull(this.ShipSetup);

		base.Bind(shipData, otherEmpire);

		return;
	}

	public override void Unbind()
	{
		this.ShipSetup = null;
		this.DragArea.OnResetInteraction();

		base.Unbind();
	}

	public override void Refresh()
	{
		if (this.ShipData == null || this.ShipSetup == null)
		{
			Gui.LogError("No ship data nor setup found when trying to refresh ship item interactive " + this.gameObject.name);
			return;
		}

		base.Refresh();

		if (this.ShipSetup.LockedInFlotilla)
		{
			// For locked ships, this replaces whatever tint base.Refresh applied.
			this.Icon.TintColor = Color.white;
			this.Glow.TintColor = Color.white;
		}
	}

	private void OnDragStartedCb(GameObject obj = null)
	{
		positionBeforeDragging = this.AgeTransform.Position;
		this.isDragged = true;

		Gui.PlaySound(951096559); // Pickup sound

		// Uses Card.Container directly, so any container type gets the message.
		this.Card.Container.SendMessage("OnShipItemDragStarted", this, SendMessageOptions.DontRequireReceiver);
	}

	private void OnDragCompletedCb(GameObject obj = null)
	{
		this.isDragged = false;

		// Only an interactive container, and only a visible item, goes through drop handling.
		if (this.Container != null)
		{
			if (this.AgeTransform.Visible)
			{
				if (!this.Container.OnDropShipItem(this))
				{
					// A refused drop restores the position saved when the drag started.
					this.AgeTransform.Position = positionBeforeDragging;
					Gui.PlaySound(0xF55E1FF2); // Drop fail sound
				}
				else
				{
					Gui.PlaySound(0xF55E1FF2); // Drop sucess sound
				}

				this.Card.Container.SendMessage("OnShipItemDragCompleted", this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void OnDragMovedCb(Vector2 offset)
	{
	}

	private void OnDoubleClickCb(GameObject obj = null)
	{
		this.ShipSetup.LockedInFlotilla = !this.ShipSetup.LockedInFlotilla;
		this.Refresh();
	}

	private void ShipSetup_LockedInFlotillaChanged(object sender, System.EventArgs args)
	{
		this.Refresh();
	}
	#endregion
}
