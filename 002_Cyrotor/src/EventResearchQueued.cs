/*
 * Empire event for research being queued, carrying the queue and the construction; only the queue
 * can be reassigned after construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventResearchQueued : EmpireEvent
{
    public EventResearchQueued(Cyrotor.Unity.Game.Empire empire, ConstructionQueue constructionQueue, Construction construction)
        : base(empire)
    {
        this.ConstructionQueue = constructionQueue;
        this.Construction = construction;
    }

    public ConstructionQueue ConstructionQueue { get; set; }

    public Construction Construction { get; private set; }
}
