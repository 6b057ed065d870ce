public enum LuxuryState : int
{
	/// <summary>
	/// Set to -1 so that Unknown is zero, the default of a fresh field.
	/// </summary>
	Inexistent = -1,
	Unknown,
	Known,
	/// <summary>
	/// The empire can draw on the luxury, then owns a source of it: each state includes the ones before.
	/// </summary>
	Accessible,
	Owned
}
