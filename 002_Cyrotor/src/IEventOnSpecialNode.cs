/// <summary>
/// Gives an implementing type one read-only SpecialNode, so other code can read it without knowing
/// the concrete type.
/// </summary>
public interface IEventOnSpecialNode
{
    SpecialNode SpecialNode { get; }
}
