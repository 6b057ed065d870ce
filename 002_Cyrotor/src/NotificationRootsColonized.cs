/*
 * Information-window notice for a colonized node; its behaviour comes from the game-node base.
 */
using Cyrotor.Unity.Gui;

public class NotificationRootsColonized : NotificationOnGameNode
{
    public NotificationRootsColonized()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
    }
}
