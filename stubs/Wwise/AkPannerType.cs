namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Ak2D is 0, so a panner type that was never set means 2D.
	/// </summary>
	public enum AkPannerType : int
	{
		Ak2D = 0,
		Ak3D = 1,
	}
}
