namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// These values are handed to Wwise event actions, so keep the numbers as they are; Stop is the
	/// zero value.
	/// </summary>
	public enum AkActionOnEventType : int
	{
		Stop = 0,
		Pause = 1,
		Resume = 2,
		Break = 3,
		ReleaseEnvelope = 4,

		// The game names this action two ways.
		AkActionOnEventType_Stop = Stop,
	}
}
