/*
 * Node notification for a locked outpost. It shows in the information window and accepts only
 * EventOutpostLocked; text comes from the base.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationOutpostLocked : NotificationOnGameNode
{
	public NotificationOutpostLocked()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOutpostLocked eventOutpostLocked = gameEvent as EventOutpostLocked;
		if (eventOutpostLocked == null)
		{
			Game.LogError("The event must be an 'Oupost Locked' event.");
			return false;
		}
		return true;
	}
}
