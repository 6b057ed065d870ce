/*
 * Event on a special node with a second empire, adding nothing to EventOnSpecialNode.
 */
using Cyrotor.Unity.Game;

public class EventSpecialNodeLost : EventOnSpecialNode
{
	public EventSpecialNodeLost(Empire empire, Empire otherEmpire, SpecialNode specialNode) : base(empire, otherEmpire, specialNode)
	{
	}
}
