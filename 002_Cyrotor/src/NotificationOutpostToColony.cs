/*
 * Node notification for an outpost turning into a colony. It uses its own outpost-to-colony window
 * and accepts only EventOutpostTurnedToColony.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationOutpostToColony : NotificationOnGameNode
{
	public NotificationOutpostToColony()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<OutpostToColonyNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOutpostTurnedToColony eventOutpostToColony = gameEvent as EventOutpostTurnedToColony;
		if (eventOutpostToColony == null)
		{
			Game.LogError("The event must be an 'Outpost To Colony' event.");
			return false;
		}
		return true;
	}
}
