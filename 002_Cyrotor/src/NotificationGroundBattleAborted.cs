/*
 * Notification on a game node for an aborted ground battle. Its own Bind only checks that the
 * event has the aborted-battle type and leaves all other state to the base class.
 */
using Cyrotor.Unity.Event;

public class NotificationGroundBattleAborted : NotificationOnGameNode
{
	public NotificationGroundBattleAborted()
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
		EventGroundBattleAborted eventGroundBattleAborted = gameEvent as EventGroundBattleAborted;
		if (eventGroundBattleAborted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		return true;
	}
}
