/// <summary>
/// Population change notification limited to EventPopulationAlmostLost. Any other event is rejected
/// before the shared binding records the star system and affinity.
/// </summary>
public class NotificationPopulationAlmostLost : NotificationPopulationChange
{
	#region Serialization

	public NotificationPopulationAlmostLost()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationChangeNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (gameEvent is EventPopulationAlmostLost)
		{
			return base.Bind(gameEvent);
		}
		return false;
	}

	#endregion
}
