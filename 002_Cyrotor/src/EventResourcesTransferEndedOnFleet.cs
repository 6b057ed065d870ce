/*
 * Resource transfer event for a transfer ending on a fleet; the empire is passed as its own
 * instigator.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventResourcesTransferEndedOnFleet : EventOnResourcesTransfer
{
    public EventResourcesTransferEndedOnFleet(Empire empire, Fleet fleet, ColonizedStarSystem colonizedStarSystem, string notificationEventName)
        : base(empire, empire, colonizedStarSystem, notificationEventName)
    {
    }
}
