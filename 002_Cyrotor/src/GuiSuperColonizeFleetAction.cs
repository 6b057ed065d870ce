/*
 * Exposes the super colonize fleet action to the GUI as a duration provider. Its remaining turns
 * come from the owning empire's wait before the next free super colonization.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiSuperColonizeFleetAction : GuiEntityAction, IDurationProvider
{
    public GuiSuperColonizeFleetAction(SuperColonizeFleetActionDefinition definition)
        :base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction)
    {
    }

    public int DurationTurns
    {
        get
        {
            return 0;// we dont' want to show the duration on an action button, btu we sitll want that fleet effect to be displayed
        }
    }

    /// <summary>
    /// Stays 0 until RefreshFromFleet is called.
    /// </summary>
    public int RemainingTurns
    {
        get;
        private set;
    }

    public StaticString DurationLocalizationKey
    {
        get
        {
            return SuperColonizeFleetActionDurationTitle;
        }
    }

    /// <summary>
    /// Same key as DurationLocalizationKey, so both values share one title.
    /// </summary>
    public StaticString RemainingTurnsLocalizationKey
    {
        get
        {
            return SuperColonizeFleetActionDurationTitle;
        }
    }

    static readonly StaticString SuperColonizeFleetActionDurationTitle = "%SuperColonizeFleetActionDurationTitle";
    
    /// <summary>
    /// Rounds the empire property down; for example, 2.7 turns shows as 2.
    /// </summary>
    public void RefreshFromFleet(Fleet fleet)
    {
        RemainingTurns = Mathf.FloorToInt(fleet.Empire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextFreeSuperColonization));
    }
}
