namespace Cyrotor.Unity.Video
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Tells the renderers whether the graphics device has lost its content this frame or the last.
	/// </summary>
	public interface IVideoStateService : IService
	{
		bool DeviceLost { get; }

		void OnDeviceLostDetected();
	}
}
