/// <summary>
/// The root owner becomes the base empire, and the outpost creator becomes the instigator.
/// </summary>
public class EventNewForeignOutpostOnRootedNode : EventOnGameNode
{
    public EventNewForeignOutpostOnRootedNode(Cyrotor.Unity.Game.Empire rootOwner, Cyrotor.Unity.Game.Empire outpostCreator, GameNode gameNode) : base(rootOwner, outpostCreator, gameNode)
    {
    }
}
