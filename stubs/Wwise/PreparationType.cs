namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Unload sits between the two load modes, so compare values for equality, not with &lt; or
	/// &gt;.
	/// </summary>
	public enum PreparationType : int
	{
		Preparation_Load = 0,
		Preparation_Unload = 1,
		Preparation_LoadAndDecode = 2,
	}
}
