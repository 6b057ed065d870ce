/*
 * Sent to a receiver empire about a dead minor empire, its major owner and whether the receiver
 * knew it; only the receiver goes to the base.
 */
using Cyrotor.Unity.Event;

public class EventMinorEmpireDead : EmpireEvent
{
    public EventMinorEmpireDead(Empire receiver, MajorEmpire ownerEmpire, MinorEmpire deadEmpire, bool empireWasKnown) : base(receiver)
    {
        OwnerEmpire = ownerEmpire;
        DeadEmpire = deadEmpire;
        EmpireWasKnown = empireWasKnown;
    }

    public MajorEmpire OwnerEmpire { get; private set; }

    public MinorEmpire DeadEmpire { get; private set; }

    public bool EmpireWasKnown { get; private set; }
}
