namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// AkUserDef is 0, so game-defined positioning must be set explicitly.
	/// </summary>
	public enum AkPositionSourceType : int
	{
		AkUserDef = 0,
		AkGameDef = 1,
	}
}
