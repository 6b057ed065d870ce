/*
 * Event arguments that carry a change action and the GalaxyViewTechnique it concerns; only the
 * constructor sets either property.
 */
using System;

public class GalaxyViewTechniqueChangeEventArgs : EventArgs
{
    public GalaxyViewTechniqueChangeEventArgs(GalaxyViewTechniqueChangeAction action, GalaxyViewTechnique galaxyViewTechnique)
    {
        this.Action = action;
        this.GalaxyViewTechnique = galaxyViewTechnique;
    }

    public GalaxyViewTechniqueChangeAction Action { get; private set; }

    public GalaxyViewTechnique GalaxyViewTechnique { get; private set; }
}
