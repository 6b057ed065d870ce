/*
 * Empire event for buying a pirate mark, with no extra data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPirateMarkBought : EmpireEvent
{
    public EventPirateMarkBought(Empire empire)
        : base(empire)
    { }
}
