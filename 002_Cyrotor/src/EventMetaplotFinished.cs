/*
 * GameEvent with no payload, raised when the metaplot finishes.
 */
using Cyrotor.Unity.Event;

public class EventMetaplotFinished : GameEvent
{
    public EventMetaplotFinished()
    {
    }
}
