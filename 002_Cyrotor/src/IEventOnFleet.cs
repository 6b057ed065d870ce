/// <summary>
/// Gives an implementing type one read-only Fleet, so other code can read it without knowing the
/// concrete type.
/// </summary>
public interface IEventOnFleet
{
    Fleet Fleet { get; }
}
