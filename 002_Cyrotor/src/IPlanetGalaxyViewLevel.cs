/// <summary>
/// Exposes one AbstractGalaxyPlanet through a read-only Planet property.
/// </summary>
public interface IPlanetGalaxyViewLevel
{
	AbstractGalaxyPlanet Planet { get; }
}
