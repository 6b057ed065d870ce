/// <summary>
/// Notification bound to EventPlayDeckFreeCost that carries no data of its own. The constructor
/// picks PlayDeckFreeCostNotificationWindow. Bind accepts the event only after the base binding
/// succeeds and the type matches, and it logs an error on a mismatch.
/// </summary>
public class NotificationPlayDeckFreeCost : GuiNotification
{
	#region Serialization
	
	public NotificationPlayDeckFreeCost()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PlayDeckFreeCostNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPlayDeckFreeCost eventPlayDeckFreeCost = gameEvent as EventPlayDeckFreeCost;
		if (eventPlayDeckFreeCost == null)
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
