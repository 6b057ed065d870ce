/*
 * Mothership-reclaimed notification shown in the information window; all behaviour comes from the
 * mothership base.
 */
using Cyrotor.Unity.Gui;

public class NotificationMothershipReclaimed : NotificationMothershipEvent
{
	public NotificationMothershipReclaimed()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}
}
