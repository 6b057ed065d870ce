namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// There is no 0 member. All 3 = Message | Error (1 + 2).
	/// </summary>
	public enum ErrorLevel : int
	{
		ErrorLevel_Message = 1,
		ErrorLevel_Error = 2,
		ErrorLevel_All = 3,
	}
}
