/*
 * Base for empire events that concern a single ship, kept as given.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public abstract class EventOnShip : EmpireEvent
{
    public EventOnShip(Empire empire, Ship ship)
        : base(empire)
    {
        this.Ship = ship;
    }

    public Ship Ship { get; private set; }
}
