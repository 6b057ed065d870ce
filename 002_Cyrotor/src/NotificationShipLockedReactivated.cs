/*
 * Locked-ship notice for a reactivated ship; it uses the information window and inherits all
 * binding and text.
 */
using Cyrotor.Unity.Gui;

public class NotificationShipLockedReactivated : NotificationShipLocked
{
    public NotificationShipLockedReactivated()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
    }
}
