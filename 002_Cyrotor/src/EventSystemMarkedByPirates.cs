/*
 * Empire event about a game node that adds nothing to EventOnGameNode.
 */
using Cyrotor.Unity.Game;

public class EventSystemMarkedByPirates : EventOnGameNode
{
	public EventSystemMarkedByPirates(Empire empire, GameNode gameNode) : base(empire, gameNode)
	{
	}
}
