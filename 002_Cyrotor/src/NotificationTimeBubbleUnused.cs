/*
 * Notice for an unused time bubble; it is a soft end-turn blocker and is shown in the information
 * window.
 */
using Cyrotor.Unity.Gui;

public class NotificationTimeBubbleUnused : GuiNotification
{
	public override bool SoftEndTurnBlocker
	{
		get
		{
			return true;
		}
	}

	public NotificationTimeBubbleUnused()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}
}
