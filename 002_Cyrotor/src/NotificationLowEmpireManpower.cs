/// <summary>
/// Information-window notification with no event binding, text or state of its own.
/// </summary>
public class NotificationLowEmpireManpower : GuiNotification
{
	public NotificationLowEmpireManpower()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}
}
