/*
 * Colonized star system event for an outpost with no migration provider, carrying no extra data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOutpostHasNoMigrationProvider : EventOnColonizedStarSystem
{
    public EventOutpostHasNoMigrationProvider(Empire empire, ColonizedStarSystem colonizedStarSystem) :
        base(empire, colonizedStarSystem)
    { }
}
