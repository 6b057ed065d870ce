namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// SampleAccurate is 0, the value of a sequence type that was never set.
	/// </summary>
	public enum DynamicSequenceType : int
	{
		DynamicSequenceType_SampleAccurate = 0,
		DynamicSequenceType_NormalTransition = 1,
	}
}
