/*
 * Cursor target for a planet: it keeps the planet entity taken in Awake and adds its mouse key
 * while highlighted. On a left click in the system management view level, it asks the galaxy view
 * to switch to the planet overview level for this planet.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using MouseButton = Cyrotor.Unity.Input.Input.MouseButton;


public class GalaxyPlanetCursorTarget : GalaxyEntityCursorTarget<AbstractGalaxyPlanet>
{
    // Properties
    public AbstractGalaxyPlanet GalaxyPlanet
    {
        get;
        private set;
    }
    
    // Methods
    protected override void Awake()
    {
        base.Awake();
        this.GalaxyPlanet = base.Entity;
    }
    
    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        if (highlighted)
        {
            base.AddMouseKey(GalaxyPlanetCursorTarget.ClassNameMouseKey);
        }
        else
        {
            base.RemoveMouseKeyAdded();
        }
    }
    
    /// <summary>
    /// The base click handler always runs. The level change is skipped when the mouse is over UI,
    /// when the system-management planet labels window has a population hovered, or when the
    /// current view is not a GalaxyView.
    /// </summary>
    protected override void OnCursorClick(MouseButton mouseButton)
    {
        base.OnCursorClick(mouseButton);
        if (AgeManager.Instance.MouseCovered)
        {
            return;
        }
        if (Gui.GuiService != null)
        {
            PlanetLabelsWindow_SystemManagement window = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(true);
            if (window != null && window.HasPopulationHovered())
            {
                return;
            }
        }
        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null && viewService.CurrentView != null)
        {
            GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
            // The level check is an exact type match, so subclasses of
            // GalaxyViewLevel_SystemManagement do not trigger the change.
            if (galaxyView != null && mouseButton == MouseButton.Left && galaxyView.GalaxyViewLevelCurrent.GetType() == typeof(GalaxyViewLevel_SystemManagement))
            {
                galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_PlanetOverview), new object[]
                {
                    this.GalaxyPlanet
                });
            }
        }
    }
    
    // Fields
    private static readonly global::Cyrotor.StaticString ClassNameMouseKey = "GalaxyPlanetCursorTarget";
}
