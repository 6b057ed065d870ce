/// <summary>
/// Reports whether something is boosted and how many turns remain.
/// </summary>
public interface IBoostStatusProvider
{
	bool IsBoosted { get; }

	int RemainingTurns { get; }
}
