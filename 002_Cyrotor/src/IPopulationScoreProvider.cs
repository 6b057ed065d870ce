/// <summary>
/// Reports a net population score and a population score stock as floats.
/// </summary>
public interface IPopulationScoreProvider
{
	float NetPopulationScore { get; }

	float PopulationScoreStock { get; }
}
