namespace Generator
{
	/// <summary>
	/// Adjusts the generation manager's settings; initialised before the galaxy's geometry is made.
	/// </summary>
	public abstract class Tweaker : Adjunct
	{
	}
}
