/*
 * Lets the player move ships into and out of a flotilla during setup. The flotilla setup is
 * changed first, and the card's ship lists change only when the setup accepts the move. Hidden
 * cards refuse every move, and each successful move raises OnShipListChanged so attached overlays
 * repaint.
 */
using Cyrotor;

public class EncounterPlayFlotillaCard3DInteractive : EncounterPlayFlotillaCard3D
{
	public EncounterFlotillaSetup EncounterFlotillaSetup { get; set; }

	public bool CanAddShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		if (hiddenCard)
		{
			return false;
		}
		Gui.AssertNotNull(EncounterFlotillaSetup);
		return EncounterFlotillaSetup.CanAddShip(shipItem.ShipSetup);
	}

	public bool AddShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		if (hiddenCard)
		{
			return false;
		}
		if (!EncounterFlotillaSetup.CanAddShip(shipItem.ShipSetup))
		{
			return false;
		}
		// The item joins the card only after the setup has accepted the ship, keeping card and
		// setup in step.
		if (EncounterFlotillaSetup.AddShip(shipItem.ShipSetup, true))
		{
			AddShipItem_Internal(shipItem);
			if (OnShipListChanged != null)
			{
				OnShipListChanged(this);
			}
			return true;
		}
		return false;
	}

	public bool RemoveShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		if (hiddenCard)
		{
			return false;
		}
		CheckShipLists();
		// Short-circuits in order: the setup must allow and perform the removal before the item is
		// taken out of the ship list for its size, and only then is its card link cleared.
		if (EncounterFlotillaSetup.CanRemoveShip(shipItem.ShipSetup) && EncounterFlotillaSetup.RemoveShip(shipItem.ShipSetup) && GetShipListFromSize(shipItem.Size).Remove(shipItem))
		{
			shipItem.Card = null;
			dirtyShipPositions = true;
			if (OnShipListChanged != null)
			{
				OnShipListChanged(this);
			}
			return true;
		}
		return false;
	}
}
