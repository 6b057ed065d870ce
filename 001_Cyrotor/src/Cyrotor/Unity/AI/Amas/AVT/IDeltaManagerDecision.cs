/*
 * Picks the next delta decision from a nullable direction; the result is also nullable, and
 * ResetState is declared beside it.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IDeltaManagerDecision
	{
		DeltaManagerDecisionType? GetNextDecision(DeltaManagerDirection? direction);
		DeltaManagerDecisionType? GetNextDecisionIf(DeltaManagerDirection? direction);
		void ResetState();
	}
}
