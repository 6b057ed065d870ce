namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Switch is 0, so an unset group type reads as a switch group.
	/// </summary>
	public enum AkGroupType : int
	{
		AkGroupType_Switch = 0,
		AkGroupType_State = 1,
	}
}
