/*
 * Turns this object to face a camera each frame. It uses the main camera if one exists and
 * otherwise the camera service's camera, and makes that choice once, in Awake.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

using SystemCyrotorFrameworkServices = Cyrotor.Unity.Framework.Services;

public class LookAtCamera : MonoBehaviour
{
	private Camera camera;

	public void Awake()
	{
		if(UnityEngine.Camera.main != null)
		{
			camera = UnityEngine.Camera.main;
		}
		else
		{
			var cameraService = SystemCyrotorFrameworkServices.GetService<ICameraService>();
			camera = cameraService.Camera;
		}
	}
	
	public void Update()
	{
		if (null != this.camera)
		{
			// Passing the camera's up vector keeps the object's roll matched to the camera.
			this.gameObject.transform.LookAt(this.camera.transform, this.camera.transform.up);
		}
	}
}
