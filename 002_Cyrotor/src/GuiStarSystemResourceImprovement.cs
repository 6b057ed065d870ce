/*
 * Wraps a resource improvement for the GUI. It turns its GUI element's resource description into
 * localized text, filling in the symbol of the population the chosen system would lose first.
 */
using Cyrotor.Unity.Gui;

using UnityEngine;

public class GuiStarSystemResourceImprovement : GuiConstructibleElement, IResourcesProvider
{
    private string resourcesToString;

    public GuiStarSystemResourceImprovement(StarSystemResourceImprovementDefinition improvementDefinition)
        : base(improvementDefinition)
    {
        // The GUI element must be a StarSystemResourceImprovementGuiElement; its description is
        // read once here and kept.
        StarSystemResourceImprovementGuiElement guiElem = this.guiElement as StarSystemResourceImprovementGuiElement;
        Gui.AssertNotNull(guiElem);

        this.resourcesToString = guiElem.ResourcesDescription;
    }

    /// <summary>
    /// Set by the caller to choose whose population fills the symbol; when null, the placeholder
    /// stays.
    /// </summary>
    public ColonizedStarSystem ColonizedStarSystem { get; set; }

    public string ResourcesToString
    {
        get
        {
            StarSystemResourceImprovementGuiElement guiElem = this.guiElement as StarSystemResourceImprovementGuiElement;

            if (guiElem.HasVariablePopulationSymbol)
            {
                // Default kept when no system is set, the system has no population to remove, or
                // no GUI definition exists for that population's affinity.
                string populationString = "[population]";

                if (this.ColonizedStarSystem != null)
                {
                    Population populationToRemove = this.ColonizedStarSystem.GetPopulationToRemoveFirst();

                    if (populationToRemove != null)
                    {
                        GuiPopulationDefinition popDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationToRemove.AffinityName);

                        if (popDefinition != null)
                        {
                            populationString = popDefinition.SymbolString;
                        }
                    }
                }

                // The chosen symbol is passed as the argument to the localized description.
                return Gui.Localize(this.resourcesToString, populationString);
            }
            else
            {
                return Gui.Localize(this.resourcesToString);
            }

        }
    }
}
