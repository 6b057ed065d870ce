/*
 * A notification for an unlocked trading headquarter that only selects the information
 * notification window; its text and images come entirely from GuiNotification.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationTradingHeadquarterUnlocked : GuiNotification
{
    public NotificationTradingHeadquarterUnlocked()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }
}
