/*
 * Mothership-lost notification shown in the information window; all binding, text and saving come
 * from the mothership base.
 */
using Cyrotor.Unity.Gui;

public class NotificationMothershipLost : NotificationMothershipEvent
{
	public NotificationMothershipLost()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}
}
