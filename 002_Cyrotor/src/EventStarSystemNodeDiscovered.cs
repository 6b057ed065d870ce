/*
 * Discovery event for a star system node that exposes the node with its concrete type, implements
 * IEventOnGameNode and overrides the score reference name.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventStarSystemNodeDiscovered : EventGameNodeDiscovered, IEventOnGameNode
{
	public EventStarSystemNodeDiscovered(Cyrotor.Unity.Game.Empire empire, StarSystemNode starSystemNode, EntityExploration.State previousState) : base(empire, starSystemNode, previousState)
	{
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			// The as cast yields null instead of throwing when the stored game node is not a
			// StarSystemNode.
			return base.GameNode as StarSystemNode;
		}
	}

    public override StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.StarSystemNodeDiscovered;
        }
    }
}
