/*
 * Service that marks notifications silent by name and checks silence for a notification instance
 * or a notification type.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
public interface ITutorialNotificationSilencer : IService
{
    void SetNotificationSilent(StaticString notificationName, bool silent);

    void ClearSilentNotifications();

    bool IsSilenced(GuiNotification notificationName);

    bool IsSilenced<T>() where T : GuiNotification;
}
