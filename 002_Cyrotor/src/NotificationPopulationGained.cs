/// <summary>
/// Population change notification for EventPopulationGained that skips star systems with a
/// population count of one or less. For example, a count of 1 returns false, while a count of 2
/// goes on to the shared binding. Other event types are rejected.
/// </summary>
public class NotificationPopulationGained : NotificationPopulationChange
{
	#region Serialization

	public NotificationPopulationGained()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationChangeNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (gameEvent is EventPopulationGained)
		{
			EventPopulationGained eventPopulationGained = (EventPopulationGained)gameEvent;
			if (eventPopulationGained.ColonizedStarSystem.PopulationCount <= 1)
			{
				return false;
			}
			return base.Bind(gameEvent);
		}
		return false;
	}

	#endregion
}
