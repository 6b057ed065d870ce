namespace Cyrotor.Unity.AI.Amas.AVT
{
	using System;

	/// <summary>
	/// Searches a value between its bounds from feedbacks alone: Greater moves it up and Lower down
	/// by the delta of its manager, which grows while the feedback repeats and shrinks when it turns;
	/// Good leaves the value where it is.
	/// </summary>
	public class AdaptativeValueTracker : IAdvancedAdaptativeValueTracker
	{
		private AdaptativeValueTrackerFeedback? lastFeedback;

		public AdaptativeValueTracker(double lowerBound, double upperBound, double startValue, IDeltaManager deltaManager)
		{
			if (deltaManager == null)
			{
				throw new ArgumentNullException("deltaManager");
			}

			this.LowerBound = lowerBound;
			this.UpperBound = upperBound;
			this.Value = startValue;
			this.DeltaManager = deltaManager;
		}

		public IAdvancedAdaptativeValueTracker AdvancedAdaptativeValueTracker
		{
			get { return this; }
		}

		public double LowerBound { get; set; }

		public double UpperBound { get; set; }

		public double Value { get; set; }

		public double Criticity { get; set; }

		public IDeltaManager DeltaManager { get; private set; }

		public void AdjustValue(AdaptativeValueTrackerFeedback feedback)
		{
			this.DeltaManager.AdjustDelta(this.GetDirection(feedback));
			this.Value = this.Move(feedback, this.DeltaManager.Delta);
			this.lastFeedback = feedback;
		}

		public double GetValueIf(AdaptativeValueTrackerFeedback feedback)
		{
			return this.Move(feedback, this.DeltaManager.AdvancedDeltaManager.GetDeltaIf(this.GetDirection(feedback)));
		}

		/// <summary>
		/// Direct when the feedback repeats the last move, Indirect when it turns it back, None for
		/// Good, and null for the first move after a Good or none, which keeps the delta.
		/// </summary>
		private DeltaManagerDirection? GetDirection(AdaptativeValueTrackerFeedback feedback)
		{
			if (feedback == AdaptativeValueTrackerFeedback.Good)
			{
				return DeltaManagerDirection.None;
			}

			if (this.lastFeedback == null || this.lastFeedback == AdaptativeValueTrackerFeedback.Good)
			{
				return null;
			}

			return (this.lastFeedback == feedback) ? DeltaManagerDirection.Direct : DeltaManagerDirection.Indirect;
		}

		private double Move(AdaptativeValueTrackerFeedback feedback, double delta)
		{
			double value = this.Value;
			if (feedback == AdaptativeValueTrackerFeedback.Greater)
			{
				value += delta;
			}
			else if (feedback == AdaptativeValueTrackerFeedback.Lower)
			{
				value -= delta;
			}

			return Math.Max(this.LowerBound, Math.Min(this.UpperBound, value));
		}
	}
}
