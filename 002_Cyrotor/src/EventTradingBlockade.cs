/*
 * Game-node event for an owning empire that adds no data.
 */
using Cyrotor.Unity.Game;

public class EventTradingBlockade : EventOnGameNode
{
	public EventTradingBlockade(Cyrotor.Unity.Game.Empire owner, GameNode gameNode) : base(owner, gameNode)
	{
	}
}
