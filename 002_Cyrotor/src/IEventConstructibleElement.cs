/// <summary>
/// Gives an implementing type one read-only ConstructibleElement, so other code can read it without
/// knowing the concrete type.
/// </summary>
public interface IEventConstructibleElement
{
    ConstructibleElement ConstructibleElement { get; }
}
