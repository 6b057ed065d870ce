namespace Cyrotor.Path
{
	/// <summary>
	/// CheckValidity is 0, so a navigator whose semantic was never set checks rather than writes.
	/// </summary>
	public enum PathNavigatorSemantic : int
	{
		CheckValidity = 0,
		WriteModifier = 1,
	}
}
