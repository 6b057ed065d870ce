/*
 * Defines the notification service. It exposes the player empire's GUI notifications and the one
 * shown now, and raises a collection-change event when that list changes. Callers can move to the
 * next or previous notification relative to a given one, after first checking whether that move is
 * possible, and can toggle, dismiss, hide or show the next unread notification.
 * CanShowNotifications can be read and written.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IGuiNotificationService : IService
{
	event CollectionChangeEventHandler PlayerEmpireNotificationsCollectionChanged;

	GuiNotification CurrentGuiNotification { get; }

	bool CanShowNotifications { get; set; }

	/// <summary>
	/// This property is write-only: callers can set the pause but cannot read it back through this
	/// interface.
	/// </summary>
	bool PauseNotificationPopping { set; }

	List<GuiNotification> GetPlayerEmpireGuiNotifications();

	GuiNotification GetNotification<T>();

	bool CanNavigateToNextNotification(GuiNotification fromNotification);

	bool CanNavigateToPreviousNotification(GuiNotification fromNotification);

	void NavigateToNextNotification(GuiNotification fromNotification);

	void NavigateToPreviousNotification(GuiNotification fromNotification);

	void ToggleGuiNotification(GuiNotification guiNotification, bool showNextUnread = false);

	void DismissGuiNotification(GuiNotification guiNotification, bool showNextUnread = false);

	void HideAllGuiNotifications();

	void DismissAllGuiNotifications();

	void ShowNextUnreadGuiNotification();
}
