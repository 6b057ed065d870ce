// Stand-in for the Wwise integration's result, callback, curve and error enumerations, with the members
// that the game names.
using System;

namespace Cyrotor.Interop.Wwise
{
	public enum AKRESULT
	{
		AK_Success = 1,
		AK_Fail = 2,
		AK_Cancelled = 3,
		AK_InvalidID = 4,
	}

	[Flags]
	public enum AkCallbackType : uint
	{
		AK_EndOfEvent = 0x1,
		AK_EndOfDynamicSequenceItem = 0x2,
		AK_Marker = 0x4,
	}

	public enum AkCurveInterpolation
	{
		Linear,

		// The game names this curve two ways.
		AkCurveInterpolation_Linear = Linear,
	}

	public enum ErrorCode
	{
		ErrorCode_EventIDNotFound,
		ErrorCode_VoiceStarving,
	}
}
