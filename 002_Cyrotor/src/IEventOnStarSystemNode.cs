/// <summary>
/// Gives an implementing type one read-only StarSystemNode, so other code can read it without
/// knowing the concrete type.
/// </summary>
public interface IEventOnStarSystemNode
{
    StarSystemNode StarSystemNode { get; }
}
