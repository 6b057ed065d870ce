/// <summary>
/// A game entity that stands on a galaxy node: a hangar finds its owner by GUID and docks at the
/// owner's node position.
/// </summary>
public interface IGameEntityWithPosition : IGameEntity, INodePositionProvider
{
}
