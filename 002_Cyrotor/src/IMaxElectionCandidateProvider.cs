/// <summary>
/// Exposes a single integer, MaxCandidates, as a candidate limit.
/// </summary>
public interface IMaxElectionCandidateProvider
{
	int MaxCandidates { get; }
}
