namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Standard ordering is 0, so it is what an unset field holds.
	/// </summary>
	public enum AkChannelOrdering : int
	{
		ChannelOrdering_Standard = 0,
		ChannelOrdering_RunTime = 1,
	}
}
