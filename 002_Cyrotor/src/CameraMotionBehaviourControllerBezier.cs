/*
 * Moves a camera along a Bezier path at a speed chosen so the path ends by a given time. It aims
 * at an offset point around the target transform, adds a damped random shake, and starts
 * field-of-view modifiers as progress passes their start ratios. Reset must run before Update: it
 * sets the definition, path, first arc and speed. Each Update advances the travelled distance and
 * gets the curve position. It blends the look-at offset by progress, adds shake, then updates
 * modifiers. Position, rotation and field of view are read back through the base getters.
 */
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraMotionBehaviourControllerBezier : CameraMotionBehaviourController
{
	/// <summary>
	/// Length of the shake offset added to the unit look direction.
	/// </summary>
	private float shakeOffsetLengthMax = 0.5f;

	private float shakeDampingDuration = 2.5f;

	private BezierPathDetailed.ArcData currentArc;

	private float currentDistanceTraveled;

	private Vector3 shakeDampingVelocity;

	/// <summary>
	/// Game time at which a new shake target is picked; targets change every 0.05 to 0.25 s.
	/// </summary>
	private double shakeNextTime;

	private Vector3 shakeOffsetWanted;

	private Vector3 shakeOffsetCurrent;

	private Vector3 position;

	private Quaternion rotation;

	/// <summary>
	/// Each modifier definition starts at most once for the life of this controller, since only
	/// Dispose clears this list, not Reset.
	/// </summary>
	private List<CameraPhaseTrajectoryDefinition.CameraModifierDefinition> doneModifiers = new List<CameraPhaseTrajectoryDefinition.CameraModifierDefinition>();

	public BezierPathDetailed Path
	{
		get;
		private set;
	}

	public Vector3 LookAtPositionStartOffset
	{
		get;
		private set;
	}

	public Vector3 LookAtPositionEndOffset
	{
		get;
		private set;
	}

	public float Speed
	{
		get;
		private set;
	}

	public double MotionEndTime
	{
		get;
		private set;
	}

	public CameraPhaseTrajectoryDefinition Definition
	{
		get;
		private set;
	}

	public CameraModifier CurrentCameraModifier
	{
		get;
		private set;
	}

	public CameraMotionBehaviourControllerBezier(Transform cameraTarget) : base(cameraTarget)
	{
		this.currentDistanceTraveled = 0f;
		this.currentArc = null;
		this.Speed = 0f;
		this.shakeNextTime = Game.Time + UnityEngine.Random.Range(0.05f, 0.25f);
	}

	public void Reset(CameraPhaseTrajectoryDefinition definition, double motionEndTime)
	{
		// The check happens before any state changes, so a failed Reset leaves the previous motion
		// intact.
		if (definition.BezierPath == null)
		{
			throw new ArgumentNullException("definition.BezierPath");
		}
		this.Definition = definition;
		this.Path = definition.BezierPath;
		this.currentArc = this.Path.GetArcByIndex(0);
		this.currentDistanceTraveled = 0f;
		this.position = this.currentArc.Position;
		this.rotation = this.currentArc.Rotation;
		// Curve length 100, 4 s remaining and time factor 1 give a speed of 25 units per second.
		double remainingTime = motionEndTime - Game.Time;
		this.Speed = this.Path.CurveLength / (float)remainingTime * this.Path.RequestedTimeFactor;
		this.LookAtPositionStartOffset = this.Definition.StartOffset;
		this.LookAtPositionEndOffset = this.Definition.EndOffset;
	}

	public override void Update()
	{
		// Each arc can scale the base speed; 1 is used while no arc is set.
		float speedFactor = 1f;
		if (this.currentArc != null)
		{
			speedFactor = this.currentArc.SpeedFactor;
		}
		float distanceStep = this.Speed * speedFactor * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
		this.currentDistanceTraveled += distanceStep;
		Vector3 curvePosition = Vector3.zero;
		Quaternion cameraRotation = Quaternion.identity;
		// The path moves currentArc along by reference to the arc at the new distance. Its
		// rotation output is replaced below by the look-at rotation.
		this.Path.GetCurvePositionAndRotation(this.currentDistanceTraveled, ref this.currentArc, out curvePosition, out cameraRotation);
		Vector3 lookAtPosition = base.CameraTarget.position;
		// Progress is clamped to 0..1, so offsets and modifier triggers hold at their end values
		// past the curve's end.
		float distanceTraveledRatio = Mathf.Clamp01(this.currentDistanceTraveled / this.Path.CurveLength);
		lookAtPosition = this.ComputeLookAtPosition(distanceTraveledRatio);
		Vector3 lookDirection = Vector3.Normalize(lookAtPosition - curvePosition);
		this.UpdateShake(lookDirection);
		// The shake is added to the normalized aim before LookRotation, so it tilts the view
		// rather than moving the camera.
		lookDirection += this.shakeOffsetCurrent;
		cameraRotation = Quaternion.LookRotation(lookDirection);
		this.rotation = cameraRotation;
		this.position = curvePosition;
		this.UpdateModifiers(distanceTraveledRatio);
	}

	protected override Vector3 GetPosition()
	{
		return this.position;
	}

	protected override Quaternion GetRotation()
	{
		return this.rotation;
	}

	protected override float GetFieldOfView()
	{
		if (this.CurrentCameraModifier != null)
		{
			return this.CurrentCameraModifier.CurrentFieldOfView;
		}
		// Once a modifier has run, its last field of view stays in use, because the finished
		// modifier is kept as current.
		return this.Definition.FieldOfView;
	}

	protected override void Dispose(bool disposing)
	{
		if (!base.Disposed && disposing)
		{
			this.Path = null;
			this.currentArc = null;
			if (this.CurrentCameraModifier != null)
			{
				this.CurrentCameraModifier.Dispose();
				this.CurrentCameraModifier = null;
			}
			this.doneModifiers.Clear();
		}
		base.Dispose(disposing);
	}

	private Vector3 ComputeLookAtPosition(float distanceTraveledRatio)
	{
		// The offset is blended in the target's local space, so it turns with the target.
		Vector3 lookAtOffset = Vector3.Lerp(this.LookAtPositionStartOffset, this.LookAtPositionEndOffset, distanceTraveledRatio);
		return base.CameraTarget.position + base.CameraTarget.rotation * lookAtOffset;
	}

	private void UpdateShake(Vector3 baseDirection)
	{
		double now = Game.Time;
		if (this.shakeNextTime <= now)
		{
			this.shakeOffsetWanted = UnityEngine.Random.insideUnitSphere;
			// The double cross product flattens the random vector onto the plane perpendicular to
			// the unit look direction. The shake therefore swings the aim sideways and does not
			// push it along the view axis.
			this.shakeOffsetWanted = Vector3.Cross(baseDirection, Vector3.Cross(this.shakeOffsetWanted, baseDirection));
			this.shakeOffsetWanted *= this.shakeOffsetLengthMax;
			this.shakeNextTime = now + (double)UnityEngine.Random.Range(0.05f, 0.25f);
		}
		else if (Vector3.Distance(this.shakeOffsetWanted, this.shakeOffsetCurrent) < 0.001f)
		{
			this.shakeOffsetCurrent = this.shakeOffsetWanted;
			this.shakeDampingVelocity = Vector3.zero;
			return;
		}
		// With a 2.5 s smooth time and new targets every 0.05 to 0.25 s, the current shake rarely
		// reaches its target, which keeps the motion soft.
		this.shakeOffsetCurrent = Vector3.SmoothDamp(this.shakeOffsetCurrent, this.shakeOffsetWanted, ref this.shakeDampingVelocity, this.shakeDampingDuration);
	}

	private void UpdateModifiers(float distanceTraveledRatio)
	{
		if (this.Definition.CameraModifiers == null)
		{
			return;
		}
		for (int i = 0; i < this.Definition.CameraModifiers.Length; i++)
		{
			// If several modifiers pass their start in one frame, each replaces the last and array
			// order decides which stays. Each new one starts from the current field of view, so
			// there is no jump.
			if (this.Definition.CameraModifiers[i].StartDistanceRatio <= distanceTraveledRatio && !this.doneModifiers.Contains(this.Definition.CameraModifiers[i]))
			{
				this.CurrentCameraModifier = new CameraModifier(this.Definition.CameraModifiers[i], this.FieldOfView);
				this.doneModifiers.Add(this.Definition.CameraModifiers[i]);
			}
		}
		// Only the current modifier is stepped; a replaced one is dropped without Dispose.
		if (this.CurrentCameraModifier != null && !this.CurrentCameraModifier.IsFinished)
		{
			this.CurrentCameraModifier.Update();
		}
	}
}
