/// <summary>
/// Population change notification that accepts only EventPopulationLost. Matching events go to the
/// shared binding, which records the star system and affinity.
/// </summary>
public class NotificationPopulationLost : NotificationPopulationChange
{
	#region Serialization

	public NotificationPopulationLost()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationChangeNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (gameEvent is EventPopulationLost)
		{
			return base.Bind(gameEvent);
		}
		return false;
	}

	#endregion
}
