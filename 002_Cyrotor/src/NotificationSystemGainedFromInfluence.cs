/*
 * Influence-capture notice for a gained system. Bind adds only a type check: it logs and returns
 * false unless the event is an EventSystemGainedFromInfluence.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSystemGainedFromInfluence : NotificationOnSystemInfluenceCapture
{
	public NotificationSystemGainedFromInfluence()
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
		EventSystemGainedFromInfluence eventSystemGainedFromInfluence = gameEvent as EventSystemGainedFromInfluence;
		if (eventSystemGainedFromInfluence == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// Nothing is read from the event here.
		return true;
	}
}
