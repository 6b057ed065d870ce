/*
 * Carries the scrapped star system improvement and its colonized star system, both set once in the
 * constructor.
 */
using System;

public class StarSystemImprovementScrappedEventArgs : EventArgs
{
    public StarSystemImprovementScrappedEventArgs(StarSystemImprovement starSystemIprovement, ColonizedStarSystem colonizedStarSystem)
    {
        this.ColonizedStarSystem = colonizedStarSystem;
        this.StarSystemImprovement = starSystemIprovement;
    }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }

    public StarSystemImprovement StarSystemImprovement { get; private set; }
}
