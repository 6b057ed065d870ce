namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// When a system parameter writes its data to its buffer: once when it registers (and on
	/// RefreshNow), or every frame.
	/// </summary>
	public enum HxFxSystemParameterRefreshType
	{
		Static,
		EachFrame,
		DYNAMIC_MANY_UPDATE = EachFrame,
	}
}
