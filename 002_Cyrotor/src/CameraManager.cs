/*
 * Binds the video options and input services, then registers with the input service so that input
 * actions reach the camera controller when it implements IInputHandler. Resolution changes reset
 * the camera aspect until Releasing unhooks the event.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Video;

using UnityEngine;

public class CameraManager : global::Cyrotor.Unity.View.CameraManager, IInputHandler
{
	private global::Cyrotor.Unity.Video.IVideoOptionsService videoSettingsService;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();


		yield return BindService<global::Cyrotor.Unity.Video.IVideoOptionsService>((global::Cyrotor.Unity.Video.IVideoOptionsService service) =>
			{
				videoSettingsService = service;		
			}
		);
		// Relies on the bind callback above having assigned the field.
		videoSettingsService.ResolutionChange += VideoSettingsService_ResolutionChange;


		IInputService inputService = null;
		yield return BindService<IInputService>((IInputService service) => inputService = service);
		inputService.RegisterInputHandler(this, 2);
	}

	public bool CanHandleInput()
	{
		return true;
	}

	/// <summary>
	/// Returns false when the controller is not an input handler or does not handle the action.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		var inputHandler = CameraController as IInputHandler;
		if (inputHandler != null)
		{
			if (inputHandler.HandleInput(inputAction))
			{
				return true;
			}
		}

		return false;
	}

	protected override void Releasing()
	{
		base.Releasing();

		if (videoSettingsService != null)
		{
			videoSettingsService.ResolutionChange -= VideoSettingsService_ResolutionChange;
			videoSettingsService = null;
		}
	}

	private void VideoSettingsService_ResolutionChange(object sender, VideoResolutionChangeEventArgs e)
	{
		Diagnostics.Log("CameraManager.VideoSettingsService_ResolutionChange.");
		if (Camera != null)
		{
			float aspectBefore = Camera.aspect;
			// The float cast avoids integer division: 1920 / 1080 gives about 1.778 instead of 1.
			float correctAspect = (float)e.Resolution.width / e.Resolution.height;
			Camera.aspect = correctAspect;
			Diagnostics.Log("Resetting Camera Aspect has been changed {0} -> {1}.", aspectBefore, Camera.aspect);
		}
	}
}
