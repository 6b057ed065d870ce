/// <summary>
/// Population owner with a current and a base maximum population, a flag for moving population and
/// an owning empire.
/// </summary>
public interface ICappedPopulationOwner<T> : IPopulationOwner<T> where T : Population
{
	int MaxPopulation { get; }

	int BaseMaxPopulation { get; }

	bool CanMovePopulation { get; }

	Empire Empire { get; }
}
