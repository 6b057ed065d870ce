namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Default is 0, which is also what default(AkNodeType) gives.
	/// </summary>
	public enum AkNodeType : int
	{
		AkNodeType_Default = 0,
		AkNodeType_Bus = 1,
	}
}
