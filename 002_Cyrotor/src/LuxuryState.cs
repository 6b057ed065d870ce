public enum LuxuryState : int
{
	/// <summary>
	/// Set to -1 so that Unknown is zero, the default of a fresh field.
	/// </summary>
	Inexistent = -1,
	Unknown,
	Known,
	Owned,
	// An owned luxury is the one an empire can access.
	Accessible = Owned
}
