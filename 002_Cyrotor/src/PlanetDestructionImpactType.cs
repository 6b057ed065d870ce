/// <summary>
/// Planet destruction impact kind; SolidPlanet is zero, GasPlanet is one.
/// </summary>
public enum PlanetDestructionImpactType : int
{
	SolidPlanet,
	GasPlanet
}
