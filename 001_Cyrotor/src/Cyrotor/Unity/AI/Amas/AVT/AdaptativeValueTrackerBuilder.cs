namespace Cyrotor.Unity.AI.Amas.AVT
{
	/// <summary>
	/// Builds a tracker over [lowerBound, upperBound] that starts at the middle, with a delta
	/// manager whose step starts at deltaMin and never exceeds deltaMax.
	/// </summary>
	public class AdaptativeValueTrackerBuilder : IAdaptativeValueTrackerFactory
	{
		public IAdaptativeValueTracker Build(double lowerBound, double upperBound, double deltaMin, double deltaMax)
		{
			return this.CreateInstance(lowerBound, upperBound, (lowerBound + upperBound) / 2.0, new DeltaManager(deltaMin, deltaMax));
		}

		public IAdaptativeValueTracker CreateInstance(double lowerBound, double upperBound, double startValue, IDeltaManager deltaManager)
		{
			return new AdaptativeValueTracker(lowerBound, upperBound, startValue, deltaManager);
		}
	}
}
