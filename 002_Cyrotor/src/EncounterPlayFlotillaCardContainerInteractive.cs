/*
 * Adds drag and drop of ships between flotilla cards during setup. A drop moves the ship to the
 * first card whose rect contains the dragged item's center and whose setup accepts it, after
 * removing it from its source card. While a drag is in progress, the dragged item is handed to
 * every overlay so each can show that ship's efficiency at its range; it is cleared when the drag
 * completes or the container hides.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterPlayFlotillaCardContainerInteractive : EncounterPlayFlotillaCardContainer
{
	/// <summary>
	/// The ship item being dragged, or null when no drag is in progress.
	/// </summary>
	private EncounterPlayShipItem CurrentDraggedShipItem { get; set; }

	public override void OnHide()
	{
		CurrentDraggedShipItem = null;
		base.OnHide();
	}

	public bool OnDropShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		Vector2 anchorPoint = shipItem.AgeTransform.Position.center;
		for (int i = 0; i < shipCards.Count; i++)
		{
			EncounterPlayFlotillaCard3DInteractive encounterPlayFlotillaCard3DInteractive = shipCards[i] as EncounterPlayFlotillaCard3DInteractive;
			Gui.AssertNotNull(encounterPlayFlotillaCard3DInteractive);
			// CanAddShipItem is evaluated for every card, including cards the item is not over.
			bool isOverCard = encounterPlayFlotillaCard3DInteractive.CardRect.Contains(anchorPoint);
			bool canAddShip = encounterPlayFlotillaCard3DInteractive.CanAddShipItem(shipItem);
			if (isOverCard && canAddShip)
			{
				EncounterPlayFlotillaCard3DInteractive sourceCard = shipItem.Card as EncounterPlayFlotillaCard3DInteractive;
				Gui.AssertNotNull(sourceCard);
				// Removal runs first; if the source card refuses, the drop fails and nothing is
				// added.
				if (sourceCard.RemoveShipItem(shipItem))
				{
					encounterPlayFlotillaCard3DInteractive.AddShipItem(shipItem);
					return true;
				}
				return false;
			}
		}
		return false;
	}

	protected override void BindFlotillaCard3D(EncounterPlayFlotillaCard3D flotillaCard3D, int index)
	{
		EncounterPlayFlotillaCard3DInteractive encounterPlayFlotillaCard3DInteractive = flotillaCard3D as EncounterPlayFlotillaCard3DInteractive;
		if (encounterPlayFlotillaCard3DInteractive == null)
		{
			Gui.AssertNotNull(encounterPlayFlotillaCard3DInteractive);
			return;
		}
		// Interactive cards index the setup's flotilla setups directly, so the group needs a setup
		// with more than index entries.
		encounterPlayFlotillaCard3DInteractive.EncounterFlotillaSetup = this.EncounterGroup.Setup.FlotillaSetups[index];
		base.BindFlotillaCard3D(flotillaCard3D, index);
	}

	protected override void BindFlotillaCard2D(AgeTransform tableItem, EncounterPlayShipCard3D card3D, int index)
	{
		EncounterPlayFlotillaCard2D component = tableItem.GetComponent<EncounterPlayFlotillaCard2D>();
		if (component != null && card3D is EncounterPlayFlotillaCard3D)
		{
			EncounterPlayFlotillaCard3D encounterPlayFlotillaCard3D = card3D as EncounterPlayFlotillaCard3D;
			component.Bind(encounterPlayFlotillaCard3D.FlotillaData, encounterPlayFlotillaCard3D, this.EncounterGroup.Leader.Empire.Color, index, TutorialKeyPrefix);
			// Passing the drag state on every bind lets each rebind show or hide the dragged
			// ship's gauge.
			component.CurrentDraggedShipItem = CurrentDraggedShipItem;
			component.RefreshNow();
		}
	}

	protected override bool RefreshShipCards3D()
	{
		bool refreshed = base.RefreshShipCards3D();
		if (refreshed)
		{
			// Overlays are rebuilt only when the base reports that the 3D cards were refreshed.
			RefreshFlotillaCards2D();
		}
		return refreshed;
	}

	private void OnShipItemDragStarted(EncounterPlayShipItem shipItem)
	{
		// The item is stored before the refresh so that BindFlotillaCard2D hands it to each
		// overlay.
		CurrentDraggedShipItem = shipItem;
		RefreshFlotillaCards2D();
	}

	private void OnShipItemDragCompleted()
	{
		CurrentDraggedShipItem = null;
		RefreshFlotillaCards2D();
	}
}
