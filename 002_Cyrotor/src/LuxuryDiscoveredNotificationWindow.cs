/*
 * Adds a resource tooltip, filled from the luxury's GUI resource wrapper, to the simple
 * description notification. A callback toggles the notification off and opens the economy screen.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
public class LuxuryDiscoveredNotificationWindow : SimpleDescriptionNotificationWindow
{
	public AgeTooltip ResourceTooltip;

	protected override void Refresh()
	{
		base.Refresh();
		// Releases the old data first, so the tooltip keeps no stale target when the notification
		// is not a luxury one or the resource is not found.
		this.ResourceTooltip.ReleaseData();
		NotificationLuxuryDiscovered notificationLuxuryDiscovered = this.GuiNotification as NotificationLuxuryDiscovered;
		if (notificationLuxuryDiscovered != null)
		{
			GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource(notificationLuxuryDiscovered.LuxuryName);
			if (guiResource != null)
			{
				this.ResourceTooltip.Class = guiResource.TooltipClass;
				this.ResourceTooltip.Content = (string)guiResource.Name;
				this.ResourceTooltip.Target = guiResource;
				this.ResourceTooltip.Context = Gui.PlayerEmpire;
			}
		}
	}

	private void OnEconomyScreenCb(GameObject source = null)
	{
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        Gui.GuiService.ShowWindow<EconomyScreen>(false);
	}
}
