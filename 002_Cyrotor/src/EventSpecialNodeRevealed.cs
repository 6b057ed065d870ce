/*
 * Special node event where the empire is passed as both empire and other empire.
 */
using Cyrotor.Unity.Game;

public class EventSpecialNodeRevealed : EventOnSpecialNode
{
	public EventSpecialNodeRevealed(Cyrotor.Unity.Game.Empire empire, SpecialNode specialNode) : base(empire, empire, specialNode)
	{
	}
}
