/*
 * Base empire event that stores the constellation it concerns.
 */
using Cyrotor.Unity.Event;

public abstract class EventOnConstellation : EmpireEvent
{
    public EventOnConstellation(Empire empire, Constellation constellation) : base(empire)
    {
        this.Constellation = constellation;
    }

    public Constellation Constellation { get; private set; }
}
