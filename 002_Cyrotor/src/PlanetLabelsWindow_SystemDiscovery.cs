/*
 * Shows one label for the planet that is in focus while the galaxy view is at its system-discovery
 * level. On show it subscribes to that level's focused-planet event. If the current galaxy view
 * level is a different one, it hides itself instead. While the window is up it plays a start
 * jingle and blocks GUI notifications. After it hides, it unsubscribes, plays the stop jingle,
 * allows notifications again and shows the next unread one. The focus handler moves the single
 * PlanetLabel to each newly focused planet.
 */
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PlanetLabelsWindow_SystemDiscovery : GuiWindow
{
  public PlanetLabel_SystemDiscovery PlanetLabel;

  private GalaxyViewLevel_SystemDiscovery systemDiscoveryViewLevel;

  /// <summary>
  /// Planet last shown on the label; OnEndHide sets it back to null.
  /// </summary>
  private Planet focusedPlanet;

  public static readonly StaticString SystemDiscoveryJingleElementName = "SystemDiscovery_Jingle";

  public static readonly StaticString SystemDiscoveryJingleStart = "Start";

  public static readonly StaticString SystemDiscoveryJingleStop = "Stop";

  protected override IEnumerator Load()
  {
    yield return base.Load();

    this.PlanetLabel.Load();
  }

  protected override void Unload()
  {
    this.PlanetLabel.Unload();

    base.Unload();
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);

    var viewService = Services.GetService<IViewService>();
    if (viewService != null)
    {
      var galaxyView = viewService.CurrentView as GalaxyView;
      if (galaxyView != null)
      {
        // The level is kept so OnEndHide can remove the same handler.
        this.systemDiscoveryViewLevel = galaxyView.GalaxyViewLevelCurrent as GalaxyViewLevel_SystemDiscovery;
        if (this.systemDiscoveryViewLevel != null)
        {
          this.systemDiscoveryViewLevel.FocusedPlanetChanged += this.SystemDiscoveryViewLevel_FocusedPlanetChanged;
        }
        else
        {
          // The early return skips the start jingle and the notification block below; if there is
          // no view service or no GalaxyView, the code goes on without a subscription.
          Gui.GuiService.HideWindow(this, true);
          return;
        }
      }
    }

    ExtendedGuiElement jingleExtendedElement = Gui.GetExtendedGuiElement(SystemDiscoveryJingleElementName);
    Gui.PlaySoundTag(Gui.GetSoundDefinition(jingleExtendedElement, SystemDiscoveryJingleStart));

    Gui.GuiNotificationService.CanShowNotifications = false;
    // The label starts hidden until the first focused-planet event arrives.
    this.PlanetLabel.Hide();
  }

  protected override void OnBeginHide(bool instant)
  {
    this.PlanetLabel.Hide(instant);

    base.OnBeginHide(instant);
  }

  protected override void OnEndHide()
  {
    if (this.systemDiscoveryViewLevel != null)
    {
      this.systemDiscoveryViewLevel.FocusedPlanetChanged -= this.SystemDiscoveryViewLevel_FocusedPlanetChanged;
      this.systemDiscoveryViewLevel = null;
    }

    ExtendedGuiElement jingleExtendedElement = Gui.GetExtendedGuiElement(SystemDiscoveryJingleElementName);
    Gui.PlaySoundTag(Gui.GetSoundDefinition(jingleExtendedElement, SystemDiscoveryJingleStop));

    this.focusedPlanet = null;
    Gui.GuiNotificationService.CanShowNotifications = true;
    // Notifications held back while the window was shown are shown again here, one after another.
    Gui.GuiNotificationService.ShowNextUnreadGuiNotification();

    base.OnEndHide();
  }

  protected override void Refresh()
  {
    base.Refresh();
  }

  private void SystemDiscoveryViewLevel_FocusedPlanetChanged(object sender, FocusedPlanetChangedEventArgs args)
  {
    // The label is hidden whenever a planet was focused before. When the new focus is null, the
    // label stays hidden and focusedPlanet keeps the previous planet.
    if (this.focusedPlanet != null)
    {
      this.PlanetLabel.Hide();
    }

    if (args.FocusedPlanet != null)
    {
      this.focusedPlanet = args.FocusedPlanet.Planet;
      this.PlanetLabel.Planet = this.focusedPlanet;
      this.PlanetLabel.Show();
    }
  }
}
