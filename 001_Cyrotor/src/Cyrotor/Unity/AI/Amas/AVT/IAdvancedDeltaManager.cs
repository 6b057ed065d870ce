/*
 * Exposes the settable state of a delta manager, namely its delta, its bounds and its geometric
 * step position, along with reconfiguration and a reset; Reconfigure takes its range as a decimal
 * while the bounds are doubles.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IAdvancedDeltaManager : IDeltaManager
	{
		double Delta { get; set; }
		double DeltaMin { get; set; }
		double DeltaMax { get; set; }
		int GeometricStepNumber { get; set; }
		int NumberOfGeometricSteps { get; }
		double GetDeltaIf(DeltaManagerDirection? direction);
		void Reconfigure(double deltaMin, decimal range);
		void ResetState();
	}
}
