/*
 * Shows one GUI notification as an icon toggle whose tooltip holds the notification's title. Bind
 * fills it from the notification. The toggle callback does nothing while AgeManager.AutoInit is
 * set. Otherwise it asks the notification service to toggle the notification, unless the
 * notification window is showing or hiding.
 */
using Cyrotor.Unity.Gui;

public class NotificationItem : GuiBehaviour
{

	public GuiNotification GuiNotification { get; private set; }

	public void Bind(GuiNotification guiNotification)
	{
		this.GuiNotification = guiNotification;
		this.IconImage.Image = this.GuiNotification.GetIcon(this.GuiNotification.NotificationItemIconSize);
		this.Tootlip.Content = this.GuiNotification.GetTitle();
		IStackableNotification stackableNotification = this.GuiNotification as IStackableNotification;
		if (stackableNotification != null)
		{
		}
		this.Toggle.State = false;
		// A read notification draws at alpha 0.5 and an unread one at 1. The toggle callback
		// reapplies this after the service call.
		this.IconImage.AgeTransform.Alpha = (this.GuiNotification.AlreadyRead) ? 0.5f : 1f;
	}

	private void OnToggleCb(UnityEngine.GameObject obj = null)
	{
		if (!AgeManager.AutoInit)
		{
			if (!this.GuiNotification.NotificationWindow.Showing && !this.GuiNotification.NotificationWindow.Hiding)
			{
				Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
			}
			else
			{
				this.Toggle.State = !this.Toggle.State;
			}
			this.IconImage.AgeTransform.Alpha = (this.GuiNotification.AlreadyRead) ? 0.5f : 1f;
		}
	}

	public AgeControlToggle Toggle;

	public AgePrimitiveImage IconImage;

	public AgeTooltip Tootlip;
}
