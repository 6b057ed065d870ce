namespace Generator.Items
{
	/// <summary>
	/// A planet of a star system node, described by its tags, with its slots below it.
	/// </summary>
	public class Orbit : Item
	{
	}
}
