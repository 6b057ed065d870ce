/*
 * Fleet event for a probe launch; the Probe property keeps a public setter.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventProbeLaunched : EventOnFleet
{
    public EventProbeLaunched(Empire empire, Fleet fleet, Probe probe)
        : base(empire, fleet)
    {
        this.Probe = probe;
    }

    public Probe Probe { get; set; }
}
