/*
 * Empire event that identifies the colonized star system it concerns.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventConstructionQueueEmpty : EmpireEvent
{
	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public EventConstructionQueueEmpty(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire)
	{
		ColonizedStarSystem = colonizedStarSystem;
	}
}
