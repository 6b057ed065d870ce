/// <summary>
/// Game-node notification for EventRebellionImminent using the information window. Bind passes only
/// when the base binding succeeds and the event has that type.
/// </summary>
public class NotificationRebellionImminent : NotificationOnGameNode
{
	#region Serialization

	public NotificationRebellionImminent()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		return gameEvent is EventRebellionImminent;
	}

	#endregion
}
