/*
 * Carries the previous and new ColonizedPlanet through an event. The one-argument constructor
 * leaves the previous planet null, and both properties can only be set inside this class.
 */
using System;

public class ColonizedPlanetChangedArgs : EventArgs
{
    #region Constructors

    public ColonizedPlanetChangedArgs(ColonizedPlanet previousColonizedPlanet, ColonizedPlanet newColonizedPlanet)
    {
        this.PreviousColonizedPlanet = previousColonizedPlanet;
        this.NewColonizedPlanet = newColonizedPlanet;
    }
    public ColonizedPlanetChangedArgs(ColonizedPlanet newColonizedPlanet)
        : this(null, newColonizedPlanet)
    {
    }

    #endregion

    #region Properties

    public ColonizedPlanet PreviousColonizedPlanet { get; private set; }
    public ColonizedPlanet NewColonizedPlanet { get; private set; }

    #endregion
}
