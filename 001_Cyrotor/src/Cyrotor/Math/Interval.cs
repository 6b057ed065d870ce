/*
 * Models a closed float range whose bounds both count as inside, for membership tests, overlap
 * checks and ordering between ranges.
 */
namespace Cyrotor.Math
{
	public struct Interval
	{
		public float LowerBound;
		public float UpperBound;

		public Interval(float lowerBound, float upperBound)
		{
			LowerBound = lowerBound;
			UpperBound = upperBound;
		}

		public bool IsValid
		{
			get { return LowerBound <= UpperBound; }
		}

		public bool Contains(float value)
		{
			return value >= LowerBound && value <= UpperBound;
		}

		/// <summary>
		/// Touching ranges overlap: [0,1] and [1,2] return true, since neither strict test fails.
		/// </summary>
		public bool Intersect(Interval otherInterval)
		{
			if (UpperBound < otherInterval.LowerBound)
			{
				return false;
			}

			if (LowerBound > otherInterval.UpperBound)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Strict, so touching ranges are neither greater nor lower than each other.
		/// </summary>
		public bool IsGreaterThan(Interval otherInterval)
		{
			return LowerBound > otherInterval.UpperBound;
		}

		public bool IsLowerThan(Interval otherInterval)
		{
			return UpperBound < otherInterval.LowerBound;
		}

		public override string ToString()
		{
			return string.Format("[{0},{1}]", LowerBound, UpperBound);
		}
	}
}
