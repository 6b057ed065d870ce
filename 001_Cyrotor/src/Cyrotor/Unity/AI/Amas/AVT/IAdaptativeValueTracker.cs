/*
 * Exposes a tracked value and its criticity as read-only; AdjustValue changes the value from a
 * feedback, and a second property gives an advanced view.
 */
namespace Cyrotor.Unity.AI.Amas.AVT
{
	public interface IAdaptativeValueTracker
	{
		IAdvancedAdaptativeValueTracker AdvancedAdaptativeValueTracker { get; }
		double Criticity { get; }
		double Value { get; }
		void AdjustValue(AdaptativeValueTrackerFeedback feedback);
	}
}
