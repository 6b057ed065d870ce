namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// High is 0, so an unset quality reads as High, not Low.
	/// </summary>
	public enum AkSoundQuality : int
	{
		AkSoundQuality_High = 0,
		AkSoundQuality_Low = 1,
	}
}
