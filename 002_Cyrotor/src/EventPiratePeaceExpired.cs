/*
 * Empire event for an expired pirate peace, carrying no extra data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPiratePeaceExpired : EmpireEvent
{
    public EventPiratePeaceExpired(Empire empire)
        : base(empire)
    { }
}
