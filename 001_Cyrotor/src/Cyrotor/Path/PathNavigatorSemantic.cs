namespace Cyrotor.Path
{
	/// <summary>
	/// CheckValidity is 0, so a navigator whose semantic was never set checks rather than writes.
	/// ReadRule also skips children marked ChildrenOnly; AllValidDescendants and Default check as
	/// CheckValidity does.
	/// </summary>
	public enum PathNavigatorSemantic : int
	{
		CheckValidity = 0,
		WriteModifier = 1,
		ReadRule = 2,
		AllValidDescendants = 3,
		Default = CheckValidity,
	}
}
