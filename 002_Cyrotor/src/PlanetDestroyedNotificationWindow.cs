/*
 * Notification window for a destroyed planet that can replay the destruction in the galaxy view.
 * The replay callback closes the notification, picks the destroyer fleet's first ship able to
 * destroy planets, and asks the current galaxy view to play the planet's destruction with that
 * ship.
 */
using Cyrotor.Unity.View;

public class PlanetDestroyedNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgeControlButton ReplayDestructionButton;

    /// <summary>
    /// Both properties read the current notification as a fleet notification.
    /// </summary>
    public INotificationOnFleet NotificationOnFleet { get { return GuiNotification as INotificationOnFleet; } }
    public Fleet Fleet { get { return NotificationOnFleet.Fleet; } }

    private void OnClickReplayDestructionCb(UnityEngine.GameObject obj = null)
    {
        NotificationPlanetDestroyed notification = GuiNotification as NotificationPlanetDestroyed;

        Gui.GuiNotificationService.ToggleGuiNotification(GuiNotification, false);

        Planet destroyedPlanet = notification.DestroyedPlanet;
        Fleet destroyerFleet = notification.DestroyerFleet;

        Ship shipWithPlanetKillerWeapon = null;
        // Keeps the first ship that can destroy planets; if none can, null is passed to the
        // replay.
        for (int i = 0, count = destroyerFleet.ShipsCount; i < count; ++i)
        {
            Ship ship = destroyerFleet.Ships[i];
            if (!ship.CanDestroyPlanets()) 
                continue;

            shipWithPlanetKillerWeapon = ship;
            break;
        }

        var viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
        if (viewService != null)
        {
            var galaxyView = viewService.CurrentView as GalaxyView;

            var galaxyEntityFactoryService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>();
            UnityEngine.GameObject gameObject;
            // The replay only plays when the factory service exists and has a game object for the
            // planet's GUID.
            if (galaxyEntityFactoryService != null && galaxyEntityFactoryService.TryGetValue(destroyedPlanet.GUID, out gameObject))
            {
                var galaxyPlanet = gameObject.GetComponent<GalaxyPlanet>();
                galaxyView.PlayPlanetDestruction(galaxyPlanet, shipWithPlanetKillerWeapon);
            }
        }
    }
}
