/*
 * Makes a background camera follow another camera. Start looks up three pre-render hook handlers
 * by index and subscribes to the pre-cull hook of one of them. On each pre-cull it copies the
 * source camera's rotation, field of view and aspect onto the destination camera, and sets the
 * destination's position to the source position scaled by parallaxFactor. If either camera cannot
 * be found, the component logs an error, drops its subscription and disables itself.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Graphics;
using System;
using UnityEngine;

public class CameraBackgroundController : HxFxBehaviour
{
	[SerializeField]
	private RendererContextIndex actionEventCamera = RendererContextIndex.AllwaysActivatedCamera;

	[SerializeField]
	private RendererContextIndex cameraToCopyIndex = RendererContextIndex.Battle;

	[SerializeField]
	private RendererContextIndex dstCameraIndex = RendererContextIndex.BattleBackground;

	[SerializeField]
	private float parallaxFactor = 1f;

	private Camera cameraToCopy;

	private Camera cameraToApply;

	private CameraPreRenderHookHandler actionEventCameraPreRenderHookHandler;

	public void Start()
	{
		actionEventCameraPreRenderHookHandler = global::Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)actionEventCamera);
		CameraPreRenderHookHandler cameraToCopyHandler = global::Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)cameraToCopyIndex);
		CameraPreRenderHookHandler dstCameraHandler = global::Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)dstCameraIndex);
		
		if (actionEventCameraPreRenderHookHandler != null)
		{
			actionEventCameraPreRenderHookHandler.OnPreCullHook += OnPreCullEvent;
		}
		if ((bool)cameraToCopyHandler)
		{
			cameraToCopy = cameraToCopyHandler.WorldCamera;
		}
		if ((bool)dstCameraHandler)
		{
			cameraToApply = dstCameraHandler.WorldCamera;
		}
		// With either camera missing, the hook is removed so OnPreCullEvent never runs against a
		// null camera.
		if (cameraToCopy == null || cameraToApply == null)
		{
			Cyrotor.Diagnostics.LogError("Unable to use CameraBackgroundController");
			if (actionEventCameraPreRenderHookHandler != null)
			{
				actionEventCameraPreRenderHookHandler.OnPreCullHook -= OnPreCullEvent;
			}
			base.enabled = false;
		}
	}

	private void OnDestroy()
	{
		if (actionEventCameraPreRenderHookHandler != null)
		{
			actionEventCameraPreRenderHookHandler.OnPreCullHook -= OnPreCullEvent;
			actionEventCameraPreRenderHookHandler = null;
		}
		cameraToCopy = null;
		cameraToApply = null;
	}

	public void OnPreCullEvent(Camera camera)
	{
		// When the destination is a square, 90-degree camera rendering into a texture, its
		// settings are left as they are for this call.
		if (cameraToApply.aspect == 1f && cameraToApply.fieldOfView == 90f && cameraToApply.targetTexture != null)
		{
			return;
		}
		// The position is scaled about the world origin. With parallaxFactor 0.5 and the source at
		// (10, 0, 20), the destination goes to (5, 0, 10), so the background moves half as far.
		cameraToApply.transform.position = parallaxFactor * cameraToCopy.transform.position;
		cameraToApply.transform.rotation = cameraToCopy.transform.rotation;
		cameraToApply.fieldOfView = cameraToCopy.fieldOfView;
		cameraToApply.aspect = cameraToCopy.aspect;
	}
}
