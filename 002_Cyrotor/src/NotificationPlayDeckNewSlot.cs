/// <summary>
/// Notification bound to EventPlayDeckNewSlot that carries no data. The constructor picks
/// PlayDeckNewSlotNotificationWindow. Bind succeeds only after the base binding succeeds and the
/// event type matches, and it logs an error otherwise.
/// </summary>
public class NotificationPlayDeckNewSlot : GuiNotification
{
	#region Serialization
	
	public NotificationPlayDeckNewSlot()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PlayDeckNewSlotNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPlayDeckNewSlot eventPlayDeckNewSlot = gameEvent as EventPlayDeckNewSlot;
		if (eventPlayDeckNewSlot == null)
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
