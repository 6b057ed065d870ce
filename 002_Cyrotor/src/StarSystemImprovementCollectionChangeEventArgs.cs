/*
 * Carries a star system improvement, the colonized star system it belongs to and the collection
 * change action applied to it. The constructor sets all three, and they cannot be changed
 * afterwards.
 */
using System;

public class StarSystemImprovementCollectionChangeEventArgs : EventArgs
{
    public StarSystemImprovementCollectionChangeEventArgs(StarSystemImprovement starSystemIprovement, System.ComponentModel.CollectionChangeAction action, ColonizedStarSystem colonizedStarSystem)
    {
        this.Action = action;
        this.ColonizedStarSystem = colonizedStarSystem;
        this.StarSystemImprovement = starSystemIprovement;
    }

    public System.ComponentModel.CollectionChangeAction Action { get; private set; }

    public ColonizedStarSystem ColonizedStarSystem { get; private set; }

    public StarSystemImprovement StarSystemImprovement { get; private set; }
}
