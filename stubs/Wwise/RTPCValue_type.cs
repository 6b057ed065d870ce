namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Default is 0 and Unavailable (4) is the last value.
	/// </summary>
	public enum RTPCValue_type : int
	{
		RTPCValue_Default = 0,
		RTPCValue_Global = 1,
		RTPCValue_GameObject = 2,
		RTPCValue_PlayingID = 3,
		RTPCValue_Unavailable = 4,
	}
}
