namespace Cyrotor.Utilities
{
	/// <summary>
	/// The framework's random number generator: seeded, it gives the same sequence on every run, so
	/// that what the galaxy, the elections or the names draw from a game's seed can be drawn again.
	/// </summary>
	public class Random : System.Random
	{
		public Random()
		{
		}

		public Random(int seed)
			: base(seed)
		{
		}
	}
}
