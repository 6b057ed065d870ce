namespace Cyrotor.Unity.AI.Amas.AVT
{
	using System;

	/// <summary>
	/// The step of an adaptative value tracker, kept between DeltaMin and DeltaMax: it grows by
	/// IncreaseFactor while the feedback keeps its direction (Direct), shrinks by DecreaseFactor when
	/// the direction turns (Indirect), and stays as it is without a direction (None or null).
	/// GeometricStepNumber counts the increases above DeltaMin.
	/// </summary>
	public class DeltaManager : IAdvancedDeltaManager
	{
		public const double IncreaseFactor = 2.0;

		public const double DecreaseFactor = 3.0;

		public DeltaManager(double deltaMin, double deltaMax)
		{
			this.DeltaMin = deltaMin;
			this.DeltaMax = deltaMax;
			this.ResetState();
		}

		public IAdvancedDeltaManager AdvancedDeltaManager
		{
			get { return this; }
		}

		public double Delta { get; set; }

		public double DeltaMin { get; set; }

		public double DeltaMax { get; set; }

		public int GeometricStepNumber { get; set; }

		/// <summary>
		/// The increases that lead from DeltaMin to DeltaMax.
		/// </summary>
		public int NumberOfGeometricSteps
		{
			get
			{
				if (this.DeltaMin <= 0.0 || this.DeltaMax <= this.DeltaMin)
				{
					return 0;
				}

				return (int)Math.Ceiling(Math.Log(this.DeltaMax / this.DeltaMin, DeltaManager.IncreaseFactor));
			}
		}

		public void AdjustDelta(DeltaManagerDirection? direction)
		{
			this.Delta = this.GetDeltaIf(direction);
			if (direction == DeltaManagerDirection.Direct)
			{
				this.GeometricStepNumber = Math.Min(this.GeometricStepNumber + 1, this.NumberOfGeometricSteps);
			}
			else if (direction == DeltaManagerDirection.Indirect)
			{
				this.GeometricStepNumber = Math.Max(this.GeometricStepNumber - 1, 0);
			}
		}

		public double GetDeltaIf(DeltaManagerDirection? direction)
		{
			switch (direction)
			{
				case DeltaManagerDirection.Direct:
					return Math.Min(this.Delta * DeltaManager.IncreaseFactor, this.DeltaMax);
				case DeltaManagerDirection.Indirect:
					return Math.Max(this.Delta / DeltaManager.DecreaseFactor, this.DeltaMin);
				default:
					return this.Delta;
			}
		}

		public void Reconfigure(double deltaMin, decimal range)
		{
			this.DeltaMin = deltaMin;
			this.DeltaMax = deltaMin + (double)range;
			this.ResetState();
		}

		public void ResetState()
		{
			this.Delta = this.DeltaMin;
			this.GeometricStepNumber = 0;
		}
	}
}
