namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// The values skip 3 (CrossDeviceSend is 4), so don't index arrays by them or assume they run
	/// in sequence.
	/// </summary>
	public enum AkConnectionType : int
	{
		ConnectionType_Direct = 0,
		ConnectionType_GameDefSend = 1,
		ConnectionType_UserDefSend = 2,
		ConnectionType_CrossDeviceSend = 4,
	}
}
