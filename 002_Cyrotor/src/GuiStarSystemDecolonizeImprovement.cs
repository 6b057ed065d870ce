/*
 * Wraps a decolonization improvement for the GUI. Using the owning empire's
 * DepartmentOfTheInterior, it answers whether decolonizing yields a colonization ship and which
 * resources it returns.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class GuiStarSystemDecolonizeImprovement : GuiConstructibleElement, IDecolonizationEffectsProvider
{
    public GuiStarSystemDecolonizeImprovement(StarSystemDecolonizeImprovementDefinition improvement)
        : base(improvement)
    {

    }

    public override string TooltipClass
    {
        get 
	    {
		    return "DecolonizationConstructible";
	    }
    }

    bool IDecolonizationEffectsProvider.ProvidesColonizationShip(ColonizedStarSystem colonizedStarSystem)
    {
        Empire empire = colonizedStarSystem.Empire;

        DepartmentOfTheInterior doti = empire.GetAgency<DepartmentOfTheInterior>();

        if (doti != null)
        {
            // True only when the empire can neither buy outposts nor use roots and has no super
            // colonizer; any one of these makes it false.
            return (!doti.CanBuyOutposts && !doti.CanUseRoots() && !doti.HasSuperColonizer);
        }

        return true; // if no agency, then we don't know enough to say it doesn't procide colonziation ship
    }

    /// <summary>
    /// Delegates the amounts to the department, passing the wrapped definition; returns null when
    /// the empire has no such agency.
    /// </summary>
    Pair<StaticString, float>[] IDecolonizationEffectsProvider.GetResources(ColonizedStarSystem colonizedStarSystem)
    {
        Empire empire = colonizedStarSystem.Empire;

        DepartmentOfTheInterior doti = empire.GetAgency<DepartmentOfTheInterior>();

        if (doti != null)
        {
            return doti.ComputeResourceAmounts((StarSystemDecolonizeImprovementDefinition)Constructible, colonizedStarSystem);
        }

        return null;
    }
}
