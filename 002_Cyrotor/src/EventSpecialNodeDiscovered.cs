/*
 * Discovery event for a special node that exposes the node with its concrete type and overrides
 * the score reference name of EventGameNodeDiscovered.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventSpecialNodeDiscovered : EventGameNodeDiscovered
{
	public EventSpecialNodeDiscovered(Cyrotor.Unity.Game.Empire empire, SpecialNode specialNode, EntityExploration.State previousState) : base(empire, specialNode, previousState)
	{
	}

	public SpecialNode SpecialNode
	{
		get
		{
			// The as cast returns null rather than throwing when the stored node is not a
			// SpecialNode.
			return base.GameNode as SpecialNode;
		}
	}

    public override StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.SpecialNodeDiscovered;
        }
    }
}
