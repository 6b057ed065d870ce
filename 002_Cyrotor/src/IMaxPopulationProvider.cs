/// <summary>
/// Gives the maximum and natural maximum population as properties, and through a method with an
/// optional natural flag that defaults to false.
/// </summary>
public interface IMaxPopulationProvider
{
	int MaxPopulation { get; }

	int NaturalMaxPopulation { get; }

	int GetMaxPopulation(bool natural = false);
}
