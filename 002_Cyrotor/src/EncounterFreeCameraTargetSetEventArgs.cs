/*
 * Event data carrying the camera target that was set; the target is fixed at construction.
 */
using System;
using UnityEngine;

public class EncounterFreeCameraTargetSetEventArgs : EventArgs
{
	public EncounterFreeCameraTargetSetEventArgs(ICameraTarget cameraTarget)
	{
		this.CameraTarget = cameraTarget;
	}

	public ICameraTarget CameraTarget
	{
		get;
		private set;
	}
}
