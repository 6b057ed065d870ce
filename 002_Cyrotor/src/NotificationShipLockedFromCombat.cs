/*
 * Locked-ship notice raised only when the bound ship is locked in its garrison because of damage;
 * for other ships Bind returns false.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationShipLockedFromCombat : NotificationShipLocked
{
	public NotificationShipLockedFromCombat()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnShip eventOnShip = gameEvent as EventOnShip;
		if (eventOnShip == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.Ship = eventOnShip.Ship;
		this.GameNode = eventOnShip.Ship.Garrison.GetGameNode();
		GuiShip guiShip = new GuiShip(this.Ship);
		// Acceptance rests on the GUI wrapper's damage-lock flag, read from the ship at binding
		// time.
		return guiShip.IsLockedInGarrisonFromDamage;
	}
}
