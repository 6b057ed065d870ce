/// <summary>
/// Reports a planet status, plus flags for uniqueness and for lying in a pirate lair system.
/// </summary>
public interface IPlanetStatusProvider
{
	GuiPlanet.PlanetStatuses PlanetStatus { get; }

	bool PlanetIsUnique { get; }

	bool PlanetIsInPirateLairSystem { get; }
}
