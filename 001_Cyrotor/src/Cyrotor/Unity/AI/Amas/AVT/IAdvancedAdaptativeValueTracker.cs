/*
 * Adds settable bounds, value and criticity, which hide the base getters, plus the tracker's delta
 * manager and GetValueIf, which returns a value for a given feedback.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IAdvancedAdaptativeValueTracker : IAdaptativeValueTracker
	{
		double LowerBound { get; set; }
		double UpperBound { get; set; }
		double Value { get; set; }
		double Criticity { get; set; }
		IDeltaManager DeltaManager { get; }
		double GetValueIf(AdaptativeValueTrackerFeedback feedback);
	}
}
