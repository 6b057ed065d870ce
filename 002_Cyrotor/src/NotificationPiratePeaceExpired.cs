/// <summary>
/// Notification for EventPiratePeaceExpired that carries no data of its own. It opens the generic
/// information window. Bind succeeds only when the base binding succeeds and the event has that
/// type, and it logs an error on a type mismatch.
/// </summary>
public class NotificationPiratePeaceExpired : GuiNotification
{
	#region Serialization
	
	public NotificationPiratePeaceExpired()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPiratePeaceExpired eventPiratePeaceExpired = gameEvent as EventPiratePeaceExpired;
		if (eventPiratePeaceExpired == null)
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

	#endregion
}
