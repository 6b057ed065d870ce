/*
 * Colonized star system event for influence capture; the other empire becomes the base's
 * instigator, and SystemWhichInfluences is read live from the system on each access.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnSystemInfluenceCapture : EventOnColonizedStarSystem
{
    public EventOnSystemInfluenceCapture(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire otherEmpire)
        : base(empire, otherEmpire, colonizedStarSystem)
    {
    }

    public ColonizedStarSystem SystemWhichInfluences
    {
        get { return this.ColonizedStarSystem.SystemWhichInfluences; }
    }
}
