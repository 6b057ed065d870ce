/*
 * Notification window whose callback closes the notification and opens the population modal
 * window.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PopulationCollectionThresholdReachedNotificationWindow : SimpleDescriptionNotificationWindow
{
    public StaticString PopulationAffinity { get; set; }

    private void OnPopulationScreenCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(GuiNotification, false);
        Gui.GuiService.ShowWindow<PopulationModalWindow>(false);
    }
}
