/*
 * Game-side view manager that registers itself as the view service and as an input handler, and
 * owns the scan view mode. BindServices must run first: it adds the view service, waits for the
 * input service and registers this handler, then waits for the game window service and keeps a
 * weak reference to it. A ToggleScanView input passes through CanToggleScanView, and
 * ForceScanViewStatus flips InScanViewMode, raises ScanViewSwitched and reapplies the current
 * cursor type.
 */
#region

using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;

#endregion

/// <summary>
/// Carries the scan view state that was just switched to.
/// </summary>
public class ScanViewSwitchedEventArgs : EventArgs
{
    #region Constructors and Destructors

    public ScanViewSwitchedEventArgs(bool inScanViewMode)
    {
        this.InScanViewMode = inScanViewMode;
    }

    #endregion

    #region Properties

    public bool InScanViewMode { get; private set; }

    #endregion
}

[Serializable]
public class ViewManager : Cyrotor.Unity.View.ViewManager, IViewService, IInputHandler
{
    #region Public Events

    /// <summary>
    /// Raised from ForceScanViewStatus, and only when the state really changes.
    /// </summary>
    public event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

    #endregion

    #region Fields

    /// <summary>
    /// Null until BindServices reaches its last step and cleared again in Releasing; readers check
    /// IsAlive before using it.
    /// </summary>
    private Cyrotor.WeakReference<IGuiGameWindowService> gameWindowService;

    #endregion

    #region Public Properties

    public bool InScanViewMode { get; private set; }

    /// <summary>
    /// Rules are checked in order and the first blocking one returns false: GUI not loaded, game
    /// window refusing, out-of-game without a settled main menu, galaxy view in a transition or in
    /// a blocked level, a visible loading window, or a battle encounter in overview.
    /// </summary>
    public bool CanToggleScanView
    {
        get
        {
            IGuiService guiService = Services.GetService<IGuiService>();
            if (guiService == null || guiService.Loaded == false || guiService.GuiWindowsLoaded == false)
            {
                return false;
            }

            // A missing or dead game window reference does not block the toggle; only a live
            // window that refuses it does.
            if (this.gameWindowService != null && this.gameWindowService.IsAlive && this.gameWindowService.Target.CanToggleScanView == false)
            {
                return false;
            }

            // Outside the game the answer depends only on the main menu: true only when it is
            // shown and neither hiding nor showing, and the later checks are skipped.
            if (this.CurrentView is OutGameView)
            {
                MainMenuScreen mainMenu = guiService.GetWindow<MainMenuScreen>(true);
                if (mainMenu != null && mainMenu.Shown && mainMenu.Hiding == false && mainMenu.Showing == false)
                {
                    return true;
                }
                return false;
            }

            GalaxyView galaxyView = this.CurrentView as GalaxyView;
            if (galaxyView != null)
            {
                if (galaxyView.GalaxyViewLevelTransitionCurrent != null) return false;
                if (galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyTopView) return false;
                if (galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_SystemDiscovery) return false;
                if (galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_PlanetDestruction) return false;
            }

            if (Gui.GuiService.GetWindow<LoadingWindow>(true).Visible)
            {
                return false;
            }

            if (Gui.GuiService.GetWindow<BattleLoadingWindow>(true).Visible)
            {
                return false;
            }

            BattleScreen battleScreen = Gui.GuiService.GetWindow<BattleScreen>(true);
            if (battleScreen.GalaxyEncounter != null && battleScreen.GalaxyEncounter.IsInOverview)
            {
                return false;
            }

            return true;
        }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Order matters: the base services are bound, the view service is added, the input service is
    /// awaited before registering, and the game window reference is taken last.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        Services.AddService<IViewService>(this);

        IInputService inputService = null;
        // The callback stores the service in the local, which is read once the yield resumes.
        yield return base.BindService<IInputService>((IInputService service) =>
                                                         {
                                                             inputService = service;
                                                         });
        inputService.RegisterInputHandler(this, 1u);

        yield return Gui.WaitForServiceThenAssignWeakRef<IGuiGameWindowService>(serviceWeakRef =>
                                                                                    {
                                                                                        this.gameWindowService = serviceWeakRef;
                                                                                    });
    }

    /// <summary>
    /// Always accepts input; filtering happens in HandleInput.
    /// </summary>
    public bool CanHandleInput()
    {
        return true;
    }

    /// <summary>
    /// Returning true marks the action as consumed; any action not consumed here returns false.
    /// </summary>
    public bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.ToggleScanView)
        {
            // The toggle is consumed only if it actually happened.
            return this.OnScanViewToggle();
        }

        GalaxyView galaxyView = this.CurrentView as GalaxyView;
        if (galaxyView != null)
        {
            // Exit is swallowed while a galaxy level transition runs; otherwise it returns false
            // and is not passed to the current level.
            if (inputAction == InputAction.Exit)
            {
                if (galaxyView.GalaxyViewLevelTransitionCurrent != null)
                {
                    return true;
                }
            }
            else
            {
                // Other actions go to the current galaxy level when that level is itself an input
                // handler.
                IInputHandler galaxyViewHandler = galaxyView.GalaxyViewLevelCurrent as IInputHandler;
                if (galaxyViewHandler != null && galaxyViewHandler.HandleInput(inputAction))
                {
                    return true;
                }
            }
        } 

        return false;
    }

    public bool OnScanViewToggle()
    {
        // When toggling is not allowed the input is left unconsumed.
        if (!this.CanToggleScanView)
            return false;

        this.ForceScanViewStatus(!this.InScanViewMode);
        return true;
    }

    /// <summary>
    /// Bypasses CanToggleScanView; setting the state it already has does nothing and raises no
    /// event.
    /// </summary>
    public void ForceScanViewStatus(bool scanViewStatus)
    {
        if (scanViewStatus == this.InScanViewMode)
        {
            return;
        }

        this.InScanViewMode = scanViewStatus;
        if (ScanViewSwitched != null)
        {
            ScanViewSwitched(this, new ScanViewSwitchedEventArgs(this.InScanViewMode));
        }

        Cyrotor.Unity.View.ICursorService cursorService = Services.GetService<Cyrotor.Unity.View.ICursorService>();
        if (cursorService != null && cursorService.CurrentCursor != null)
        {
            // Asks the cursor service to change to the current cursor's own type, so the cursor is
            // applied again after the mode switch.
            cursorService.ChangeCursor(cursorService.CurrentCursor.GetType());
        }
    }

    protected override void Releasing()
    {
        // The weak reference is dropped before the base class releases.
        this.gameWindowService = null;
        base.Releasing();
    }

    #endregion
}
