/// <summary>
/// Gives a count-context string and the population count visible to a given empire.
/// </summary>
public interface IPopulationCountProvider
{
	string PopulationCountContext { get; }

	int GetVisiblePopulationCount(Empire empire);
}
