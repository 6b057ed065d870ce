/*
 * Base for camera motion behaviours. It holds the transform the camera works around and exposes
 * position, rotation and field of view through abstract getters that subclasses fill during
 * Update. Subclasses release their own state in Dispose(bool) while Disposed is still false, then
 * call this one, which clears the target and sets the flag.
 */
using System;
using UnityEngine;

public abstract class CameraMotionBehaviourController : IDisposable
{
	private bool disposed;

	public Transform CameraTarget
	{
		get;
		private set;
	}

	/// <summary>
	/// These properties only forward to the getters, so callers see whatever the last Update
	/// stored.
	/// </summary>
	public Vector3 Position
	{
		get
		{
			return this.GetPosition();
		}
	}

	public Quaternion Rotation
	{
		get
		{
			return this.GetRotation();
		}
	}

	public float FieldOfView
	{
		get
		{
			return this.GetFieldOfView();
		}
	}

	protected bool Disposed
	{
		get
		{
			return this.disposed;
		}
	}

	public CameraMotionBehaviourController(Transform cameraTarget)
	{
		this.CameraTarget = cameraTarget;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// The disposed flag makes repeated Dispose calls do nothing after the first.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.CameraTarget = null;
			this.disposed = true;
		}
	}

	public abstract void Update();

	protected abstract Vector3 GetPosition();

	protected abstract Quaternion GetRotation();

	protected abstract float GetFieldOfView();
}
