/*
 * Opens the economy screen from a trading notification, then toggles that notification through the
 * notification service with false.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class TradingNotificationWindow : SimpleDescriptionNotificationWindow
{
	private void OnShowEconomyCb()
    {
        Gui.GuiService.ShowWindow<EconomyScreen>();
		Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
	}
}
