/// <summary>
/// Node event base that stores a mothership alongside the given node; subclasses may reassign it.
/// </summary>
public abstract class EventOnMothership : EventOnGameNode
{
	public EventOnMothership(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Mothership mothership) : base(empire, gameNode)
	{
		this.Mothership = mothership;
	}

	public Mothership Mothership { get; protected set; }
}
