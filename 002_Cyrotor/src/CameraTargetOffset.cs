/*
 * Picks a camera target through the definition's filter and yields a target position and a rotated
 * offset for it. InitTarget runs the filter: an attached result becomes Target and is read live on
 * every GetTargetPosition and GetOffset call. Any other result leaves Target null, and the getters
 * return the position and offset cached by InitInitialTargetPositionAndRotation. That cache is
 * filled in InitTarget when the target's position can be anticipated, otherwise later in
 * OnBeingActivated. InitTarget must therefore run first, because it sets the InitialTarget and
 * actionId that OnBeingActivated reads.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;

public class CameraTargetOffset : IDisposable
{
	public CameraTargetOffset(CameraTargetOffsetDefinition definition)
	{
		this.Definition = definition;
	}

	public CameraTargetOffsetDefinition Definition { get; private set; }

	public ICameraTarget InitialTarget { get; private set; }

	public ICameraTarget Target { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void OnBeingActivated(double keyStartTime)
	{
		// This condition is the exact complement of the caching done in InitTarget, so a
		// non-attached target is sampled either there or here, never on both paths.
		if (this.InitialTarget != null && !this.InitialTarget.CanPositionBeAnticipatedByDirector && !this.Definition.TargetFilter.AttachedToTarget)
		{
			this.InitInitialTargetPositionAndRotation(keyStartTime, this.InitialTarget, this.actionId);
		}
	}

	public void InitTarget(double keyStartTime, List<ICameraTarget> availableTargets, params object[] parameters)
	{
		if (this.Definition.TargetFilter != null)
		{
			// Cleared first so that a non-attached filter leaves Target null, which makes the
			// getters fall back to the cached values.
			this.Target = null;
			ICameraTarget cameraTarget = this.Definition.TargetFilter.GetCameraTarget(keyStartTime, availableTargets, parameters);
			if (this.Definition.TargetFilter.AttachedToTarget)
			{
				this.Target = cameraTarget;
			}
			else if (cameraTarget != null)
			{
				// Reset so that an id from an earlier event is not reused when the first parameter
				// is not an EncounterRealizationEvent.
				this.actionId = BattleSimulation.ActionIdInvalid;
				if (parameters != null && parameters.Length > 0 && parameters[0] is EncounterRealizationEvent)
				{
					EncounterRealizationEvent encounterRealizationEvent = (EncounterRealizationEvent)parameters[0];
					this.actionId = encounterRealizationEvent.AssociatedActionId;
				}
				if (cameraTarget.CanPositionBeAnticipatedByDirector)
				{
					this.InitInitialTargetPositionAndRotation(keyStartTime, cameraTarget, this.actionId);
				}
			}
			// Recorded in both branches, and OnBeingActivated relies on it later.
			this.InitialTarget = cameraTarget;
		}
	}

	public UnityEngine.Vector3 GetTargetPosition()
	{
		if (this.Target == null)
		{
			return this.initialTargetPosition;
		}
		return this.Target.Position;
	}

	public UnityEngine.Vector3 GetOffset()
	{
		if (this.Target == null)
		{
			return this.initialOffset;
		}
		// The definition's offset is rotated by the target's current rotation. For example, a 90°
		// yaw about Y turns (0,0,1) into (1,0,0).
		return this.Target.Rotation * (UnityEngine.Vector3)this.Definition.TargetOffset;
	}

	private void InitInitialTargetPositionAndRotation(double keyStartTime, ICameraTarget target, uint actionId)
	{
		UnityEngine.Vector3 targetPosition;
		UnityEngine.Quaternion quaternion;
        // The fourth argument is the negation of the filter's LookAtTargetPositionAlteration flag.
        target.GetPositionAndRotationAtTime(keyStartTime, out targetPosition, out quaternion, !this.Definition.TargetFilter.LookAtTargetPositionAlteration, actionId);
		this.initialTargetPosition = targetPosition;
		this.initialOffset = quaternion * (UnityEngine.Vector3)this.Definition.TargetOffset;
	}

	private void Dispose(bool disposing)
	{
		// Repeated Dispose calls return here without doing anything.
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Definition = null;
			this.Target = null;
			this.InitialTarget = null;
			this.disposed = true;
		}
	}

	private bool disposed;

	private UnityEngine.Vector3 initialTargetPosition;

	private UnityEngine.Vector3 initialOffset;

	private uint actionId;
}
