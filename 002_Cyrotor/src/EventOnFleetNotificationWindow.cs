/*
 * Notification about a fleet, with a focus button that moves the galaxy view to that fleet.
 */
using Cyrotor;
using UnityEngine;

public class EventOnFleetNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgeControlButton FocusButton;

    public IEventOnFleet NotificationOnFleet
    {
        get { return this.GuiNotification as IEventOnFleet; }
    }

    public Fleet Fleet
    {
        get { return this.NotificationOnFleet.Fleet; }
    }

    #region Methods

    protected override void Refresh()
    {
        base.Refresh();
        // The button is hidden when the fleet is missing or destroyed.
        this.FocusButton.AgeTransform.Visible = this.Fleet != null && !this.Fleet.Destroyed;
    }

    private void OnClickFocusCb(GameObject obj = null)
    {
        if (this.Fleet != null)
        {
            GalaxyEntity ge = GalaxyEntity.GetGalaxyEntity(this.Fleet);
            Gui.AssertNotNull(ge);
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(ge.transform.position);
        }

        // The notification is toggled whether or not a fleet was found.
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
    }

    #endregion
}
