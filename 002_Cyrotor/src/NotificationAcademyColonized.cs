/*
 * Builds an information notification for a colonized academy; it accepts only
 * EventAcademyColonized events and copies no data out of them.
 */
using Cyrotor.Unity.Event;

public class NotificationAcademyColonized : NotificationOnGameNode
{
	public NotificationAcademyColonized()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		// The base binding runs first, so a type mismatch is only reported after the base has
		// accepted the event.
		if (base.Bind(gameEvent))
		{
			EventAcademyColonized eventAcademyColonized = gameEvent as EventAcademyColonized;
			if (eventAcademyColonized == null)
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
		return false;
	}
}
