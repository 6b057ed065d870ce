/*
 * A one-shot debug action that widens vision around the active major empire's home system when the
 * window is shown, then hides the window again. BuildContext must first bind the active empire,
 * which has to be a MajorEmpire, and the current Game.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.UI;
using Cyrotor.Unity.Framework;

using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

using Cyrotor.Unity.UI;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class DebugUIWindow_RevealGalaxy : DebugUIWindow
{
    private Game game;
    private MajorEmpire empire;

    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService =
            Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }

        // Only a MajorEmpire passes; the empire stored here is the one OnShow works on.
        this.empire = playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
        if (this.empire == null)
        {
            return false;
        }

        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        if (gameService == null)
        {
            return false;
        }

        this.game = gameService.Game as Game;
        if (this.game == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The window does its work as soon as it is shown and then hides itself, so it never stays on
    /// screen.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        AddVisionToHomeSystem(empire);

        Setvisible(false);
    }

    /// <summary>
    /// Sets the home system's AdditionalVisionRange base value to 1000, refreshes the system and
    /// marks its vision dirty; an empire without a home system only logs a warning.
    /// </summary>
    private static void AddVisionToHomeSystem(Empire empire)
    {
        Game.AssertNotNull(empire);
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        ColonizedStarSystem homeSystem = departmentOfTheInterior.HomeSystem;
        if (homeSystem != null)
        {
            homeSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.AdditionalVisionRange, 1000f);
            homeSystem.Refresh(false);
            homeSystem.VisionDirty = true;
        }
        else
        {
            Game.LogWarning("{0} has no home system.", empire);
        }
    }
}
