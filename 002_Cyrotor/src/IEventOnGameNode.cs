/// <summary>
/// Gives an implementing type one read-only GameNode, so other code can read it without knowing the
/// concrete type.
/// </summary>
public interface IEventOnGameNode
{
    GameNode GameNode { get; }
}
