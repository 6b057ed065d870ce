/*
 * Influence-capture notice for a lost system. Bind adds only a type check: it logs and returns
 * false unless the event is an EventSystemLostToInfluence.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSystemLostToInfluence : NotificationOnSystemInfluenceCapture
{
	public NotificationSystemLostToInfluence()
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
		EventSystemLostToInfluence eventSystemLostToInfluence = gameEvent as EventSystemLostToInfluence;
		if (eventSystemLostToInfluence == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		// The event carries nothing this class stores; the type check is its only job.
		return true;
	}
}
