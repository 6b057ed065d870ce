/*
 * Eases a field of view from a start value toward a definition's target, one SmoothDamp step per
 * Update call. It marks itself finished once within 0.001 of the target. Because SmoothDamp is
 * called without a deltaTime, each step uses Unity's frame delta time.
 */
using System;
using UnityEngine;

public class CameraModifier : IDisposable
{
	private bool disposed;

	/// <summary>
	/// Carried between calls so SmoothDamp keeps a continuous velocity.
	/// </summary>
	private float modifierDampingVelocity;

	public CameraPhaseTrajectoryDefinition.CameraModifierDefinition Definition
	{
		get;
		private set;
	}

	public bool IsFinished
	{
		get;
		private set;
	}

	public float CurrentFieldOfView
	{
		get;
		private set;
	}

	public CameraModifier(CameraPhaseTrajectoryDefinition.CameraModifierDefinition modifierDefinition, float currentFieldOfView)
	{
		this.Definition = modifierDefinition;
		this.CurrentFieldOfView = currentFieldOfView;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void Update()
	{
		// Snapping at 0.001 ends the damping's slow tail and lets the owner stop calling Update.
		if (Mathf.Abs(this.CurrentFieldOfView - this.Definition.FieldOfViewTargetValue) <= 0.001f)
		{
			this.CurrentFieldOfView = this.Definition.FieldOfViewTargetValue;
			this.IsFinished = true;
			return;
		}
		// Duration is the SmoothDamp smooth time, which only roughly sets how long the approach
		// takes.
		this.CurrentFieldOfView = Mathf.SmoothDamp(this.CurrentFieldOfView, this.Definition.FieldOfViewTargetValue, ref this.modifierDampingVelocity, this.Definition.Duration);
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Definition = null;
			this.disposed = true;
		}
	}
}
