namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// The members act as bits although there is no [Flags]: Default 7 = Wasapi | XAudio2 |
	/// DirectSound (1 + 2 + 4).
	/// </summary>
	public enum AkAudioAPI : int
	{
		AkAPI_Wasapi = 1,
		AkAPI_XAudio2 = 2,
		AkAPI_DirectSound = 4,
		AkAPI_Default = 7,
	}
}
