/*
 * Empire event for a construction added to a queue, holding the queue, the star system and the
 * construction. Only ConstructionQueue has a public setter.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventConstructionQueued : EmpireEvent
{
	public ConstructionQueue ConstructionQueue { get; set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public Construction Construction { get; private set; }

	public EventConstructionQueued(Cyrotor.Unity.Game.Empire empire, ConstructionQueue constructionQueue, ColonizedStarSystem colonizedStarSystem, Construction construction)
		: base(empire)
	{
		ConstructionQueue = constructionQueue;
		ColonizedStarSystem = colonizedStarSystem;
		Construction = construction;
	}
}
