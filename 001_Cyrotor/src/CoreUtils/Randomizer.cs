namespace CoreUtils
{
	/// <summary>
	/// The galaxy generator's random source: one seed gives one sequence, so a seed reproduces a
	/// galaxy.
	/// </summary>
	public class Randomizer : System.Random
	{
		public Randomizer(int seed) : base(seed)
		{
		}

		/// <summary>
		/// A float from min (inclusive) up to max.
		/// </summary>
		public float Range(float min, float max)
		{
			return min + (float)this.NextDouble() * (max - min);
		}
	}
}
