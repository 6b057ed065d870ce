/*
 * Names the three delta decisions, which IDeltaManagerDecision returns as a nullable;
 * IncreaseDelta is 0, the unset default.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public enum DeltaManagerDecisionType : int
	{
		IncreaseDelta = 0,
		DecreaseDelta = 1,
		SameDelta = 2,
	}
}
