/// <summary>
/// Gives an implementing type one read-only Planet, so other code can read it without knowing the
/// concrete type.
/// </summary>
public interface IEventOnPlanet
{
    Planet Planet { get; }
}
