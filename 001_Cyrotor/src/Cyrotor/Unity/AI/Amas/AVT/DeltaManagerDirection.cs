/*
 * Names the delta directions, which AdjustDelta and GetNextDecision take as a nullable, so null is
 * a case apart from None.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public enum DeltaManagerDirection : int
	{
		Direct = 0,
		Indirect = 1,
		None = 2,
	}
}
