namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// No member is 0, so default(AkBusType) is not any named bus type.
	/// </summary>
	public enum AkBusType : int
	{
		AkBusType_Master = 1,
		AkBusType_Primary = 2,
	}
}
