/// <summary>
/// Adds a read-only GalaxyPosition to the base IGameEntity contract.
/// </summary>
public interface IGameEntityWithGalaxyPosition : IGameEntity
{
    GalaxyPosition GalaxyPosition { get; }
}
