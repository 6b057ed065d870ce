namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Anonymous is 0, the value a zero-initialised field takes.
	/// </summary>
	public enum AkChannelConfigType : int
	{
		AK_ChannelConfigType_Anonymous = 0,
		AK_ChannelConfigType_Standard = 1,
		AK_ChannelConfigType_Ambisonic = 2,
	}
}
