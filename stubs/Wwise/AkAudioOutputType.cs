namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// NumBuiltInOutputs (5) follows the five built-in kinds 0 to 4, and Plugin comes after it at
	/// 6.
	/// </summary>
	public enum AkAudioOutputType : int
	{
		AkOutput_None = 0,
		AkOutput_Dummy = 1,
		AkOutput_MergeToMain = 2,
		AkOutput_Main = 3,
		AkOutput_Secondary = 4,
		AkOutput_NumBuiltInOutputs = 5,
		AkOutput_Plugin = 6,
	}
}
