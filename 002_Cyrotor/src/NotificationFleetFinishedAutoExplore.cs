/*
 * Notifies that a fleet finished auto exploring, shown in the fleet event window. The constructor
 * sets the window and then calls AddLifeIfTurnIsPending. Bind only checks the event type and
 * leaves the fleet data to the base class.
 */
using Cyrotor.Unity.Event;

public class NotificationFleetFinishedAutoExplore : NotificationOnFleet
{
    public NotificationFleetFinishedAutoExplore()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EventOnFleetNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);

        AddLifeIfTurnIsPending();
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventFleetFinishedAutoExplore eventFleetFinishedAutoExplore = gameEvent as EventFleetFinishedAutoExplore;
        if (eventFleetFinishedAutoExplore == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        return true;
    }
}
