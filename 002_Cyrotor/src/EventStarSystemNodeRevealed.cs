/*
 * Star system node event where one empire fills both empire roles.
 */
using Cyrotor.Unity.Game;

public class EventStarSystemNodeRevealed : EventOnStarSystemNode
{
	public EventStarSystemNodeRevealed(Cyrotor.Unity.Game.Empire empire, StarSystemNode starSystemNode) : base(empire, empire, starSystemNode)
	{
	}
}
