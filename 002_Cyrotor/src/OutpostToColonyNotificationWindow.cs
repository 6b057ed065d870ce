/*
 * Notification window for an outpost that has become a colony; its manage callback minimizes the
 * window and asks for the star system management view of the notification's node.
 */
using Cyrotor.Unity.Gui;

public class OutpostToColonyNotificationWindow : NotificationWindow
{
	public NotificationOutpostToColony OutpostToColonyNotification
	{
		get
		{
			// Null when a different notification type is bound.
			return this.GuiNotification as NotificationOutpostToColony;
		}
	}

	private void OnManageCb(UnityEngine.GameObject obj = null)
	{
		this.OnMinimizeCb(obj);
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.OutpostToColonyNotification.GameNode.GUID);
	}
}
