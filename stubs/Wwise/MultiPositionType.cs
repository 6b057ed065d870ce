namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// SingleSource is 0, so an unset field means one source position.
	/// </summary>
	public enum MultiPositionType : int
	{
		MultiPositionType_SingleSource = 0,
		MultiPositionType_MultiSources = 1,
		MultiPositionType_MultiDirections = 2,
	}
}
