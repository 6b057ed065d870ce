/*
 * Empire event for population moved to a spaceport, with no extra data.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationTransferredToSpaceport : EmpireEvent
{
    public EventPopulationTransferredToSpaceport(Empire empire) :
        base(empire)
    { }
}
