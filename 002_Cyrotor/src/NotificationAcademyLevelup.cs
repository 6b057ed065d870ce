/*
 * Builds an information notification for an academy level-up. Bind copies the new level from the
 * event, GetDescription inserts it into the localized text, and the level is saved as an element.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationAcademyLevelup : GuiNotification
{
	private int level;

	public NotificationAcademyLevelup()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (base.Bind(gameEvent))
		{
			EventAcademyLevelup eventAcademyLevelup = gameEvent as EventAcademyLevelup;
			if (eventAcademyLevelup == null)
			{
				Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
				{
					base.GetType().ToString(),
					gameEvent.GetType().ToString()
				});
				return false;
			}
			// The level is copied out of the event so the description still works after the event
			// is gone or the notification is reloaded.
			this.level = eventAcademyLevelup.Level;
			return true;
		}
		return false;
	}

	public override string GetDescription()
	{
		return Gui.Localize(this.guiElement.Description, new object[]
		{
			this.level
		});
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// SerializeElements both reads and writes this value, so the same line restores the level
		// on load.
		this.level = serializer.SerializeElement<int>("Level", this.level);
	}
}
