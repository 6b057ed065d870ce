/*
 * Notification window whose callback opens the play card deck modal window.
 */
using Cyrotor.Unity.Gui;

public class PlayDeckFreeCostNotificationWindow : SimpleDescriptionNotificationWindow {
    private void OnOpenDeckPanelCb(UnityEngine.GameObject obj = null)
    {
        Gui.GuiService.ShowWindow<PlayCardDeckModalWindow>(false);
    }

}
