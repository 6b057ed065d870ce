/*
 * Empire event for a new play deck slot, with no extra data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPlayDeckNewSlot : EmpireEvent
{
    public EventPlayDeckNewSlot(Empire empire)
        : base(empire)
    {
    }
}
