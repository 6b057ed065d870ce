namespace Cyrotor.Unity.View
{
	using Cyrotor.Unity.Framework;

	using UnityEngine;

	/// <summary>
	/// Owns the scene camera and lends it to one camera controller at a time.
	/// </summary>
	public interface ICameraService : IService
	{
		Camera Camera { get; }

		ICameraController CameraController { get; set; }
	}
}
