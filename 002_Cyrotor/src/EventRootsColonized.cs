/*
 * Empire event about a game node that adds nothing to its EventOnGameNode base.
 */
using Cyrotor.Unity.Game;

public class EventRootsColonized : EventOnGameNode
{
	public EventRootsColonized(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode)
	{
	}
}
