/*
 * Base for resource transfer events on a colonized star system; it passes owner and instigator to
 * its base and keeps a notification event name.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnResourcesTransfer : EventOnColonizedStarSystem
{
    public EventOnResourcesTransfer(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName)
        : base(empire, instigator, colonizedStarSystem)
    {
        NotificationEventName = notificationEventName;
    }

    public string NotificationEventName { get; private set; }
}
