/*
 * Reports graphics device loss each frame by checking whether a small 16x16 RenderTexture still
 * exists, recreating it when it does not. Loss flagged during a frame is latched in LateUpdate,
 * which raises OnDeviceLost or OnDeviceNoLongerLost only when the latched state changes. Awake
 * registers the component as the IVideoStateService, unless it is marked optional and another
 * service is already registered, in which case it disables itself. LateUpdate also saves a
 * screenshot when F11 is released.
 */
using System;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Video;

using UnityEngine;

public class VideoStateManager : MonoBehaviour, IVideoStateService, IService
{
	/// <summary>
	/// The loss state latched at the end of the previous LateUpdate, used to detect transitions.
	/// </summary>
	private Boolean lastFrameDeviceLostDetected;

	/// <summary>
	/// Set by OnDeviceLostDetected during the current frame and reset at the end of each
	/// LateUpdate.
	/// </summary>
	private Boolean thisFrameDeviceLostDetected;

	private RenderTexture renderTexture;

	public event EventHandler<EventArgs> OnDeviceLost;

	public event EventHandler<EventArgs> OnDeviceNoLongerLost;

	public Boolean DeviceLost
	{
		get
		{
			// True when loss is reported in this frame or was latched in the previous one.
			return this.thisFrameDeviceLostDetected || this.lastFrameDeviceLostDetected;
		}
	}

	public Boolean OsIsSuspended
	{
		get
		{
			return false;
		}
	}

    [SerializeField]
    private Boolean optionalVideoStateManager;

	public void Awake()
	{
		// When the component is optional and a service already exists, it disables itself so its
		// LateUpdate does not run.
		if (this.optionalVideoStateManager)
		{
			IVideoStateService videoStateService = Services.GetService<IVideoStateService>();
			if (videoStateService != null)
			{
				base.enabled = false;
				return;
			}
		}
		Services.AddService<IVideoStateService>(this);
	}

	public void OnDeviceLostDetected()
	{
		// The report can come from outside; it is acted on in the next LateUpdate.
		this.thisFrameDeviceLostDetected = true;
	}

	public void LateUpdate()
	{
		if (this.renderTexture == null)
		{
			this.renderTexture = new RenderTexture(16, 16, 0, RenderTextureFormat.ARGB32);
			this.renderTexture.Create();
		}
		// A texture that no longer reports as created counts as device loss, and it is recreated
		// so the next frame can check again.
		if (!this.renderTexture.IsCreated())
		{
			this.OnDeviceLostDetected();
			this.renderTexture.Create();
		}
		Boolean previousFrameDeviceLost = this.lastFrameDeviceLostDetected;
		this.lastFrameDeviceLostDetected = this.thisFrameDeviceLostDetected;
		// Trace: loss in one frame gives previous false and latched true, so OnDeviceLost fires; a
		// clean next frame gives true then false, so OnDeviceNoLongerLost fires. Loss reported
		// every frame raises no repeated events.
		if (previousFrameDeviceLost != this.lastFrameDeviceLostDetected)
		{
			if (this.lastFrameDeviceLostDetected)
			{
				Diagnostics.Log("VideoStateManager : Device lost");
				if (this.OnDeviceLost != null)
				{
					this.OnDeviceLost(this, new EventArgs());
				}
			}
			else
			{
				Diagnostics.Log("VideoStateManager : Device is no longer lost");
				if (this.OnDeviceNoLongerLost != null)
				{
					this.OnDeviceNoLongerLost(this, new EventArgs());
				}
			}
		}
		// GetKeyUp is true only in the frame the key is released, so one press saves one
		// screenshot.
		if (Input.GetKeyUp(KeyCode.F11))
		{
			string screenshotDirectory = string.Format("{0}/screenshots", Cyrotor.Unity.Framework.Application.GameDirectory);
			Boolean directoryReady = true;
			if (!Directory.Exists(screenshotDirectory))
			{
				try
				{
					Directory.CreateDirectory(screenshotDirectory);
				}
				catch (Exception ex)
				{
					// If the directory cannot be created, the failure is logged and the capture is
					// skipped.
					directoryReady = false;
					Diagnostics.LogWarning("Exception caught while trying to create game screen shot directory \"{0}\": {1}", new object[]
					{
						screenshotDirectory,
						ex.ToString()
					});
				}
			}
			if (directoryReady)
			{
				// The file name has one-second resolution, so two captures within the same second
				// share a path.
				string screenshotPath = string.Format("{0}/{1}.png", screenshotDirectory, DateTime.Now.ToString("yyyy-MM-dd--HHmm-ss"));
				View.Log("Saving screen shot at {0}", new object[]
				{
					screenshotPath
				});
				UnityEngine.Application.CaptureScreenshot(screenshotPath);
			}
		}
		// Runs after the transition check, so a report made during this frame is latched exactly
		// once and the next frame starts clean.
		this.thisFrameDeviceLostDetected = false;
	}
}
