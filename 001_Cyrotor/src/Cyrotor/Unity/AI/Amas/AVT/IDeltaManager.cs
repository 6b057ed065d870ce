/*
 * Exposes a read-only delta that AdjustDelta changes from a nullable direction, plus an advanced
 * view.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IDeltaManager
	{
		IAdvancedDeltaManager AdvancedDeltaManager { get; }
		double Delta { get; }
		void AdjustDelta(DeltaManagerDirection? direction);
	}
}
