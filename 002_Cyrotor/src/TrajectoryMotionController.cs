/*
 * Moves a point along a detailed Bezier path by distance, with a speed and a time scale applied
 * each frame. It also runs alterations that switch on and off as the distance crosses their
 * triggers. The definition supplies the path and the alteration definitions, and one alteration is
 * built per definition. Update starts, updates and ends the alterations, then advances the
 * distance, stopping at the checkpoint chosen by GoToNextCheckpoint, and then writes
 * PositionCurrent with TrajectoryOffset added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Math;
using UnityEngine;

[Serializable]
public class TrajectoryMotionController : IDisposable
{
	private bool disposed;

	private List<TrajectoryMotionControllerAlteration> alterations;

	private TrajectoryMotionControllerDefinition definition;

	private BezierPathDetailed.ArcData arcCurrent;

	private float distanceCurrent;

	private float speedCurrent;

	private float nextCheckpointStartingDistance;

	/// <summary>
	/// Unity's smoothed frame time scaled by DeltaTimeFactor. Update steps with it, so a factor of
	/// 0 halts movement and a factor of 2 doubles it.
	/// </summary>
	public float SmoothDeltaTime
	{
		get
		{
			return Time.smoothDeltaTime * this.DeltaTimeFactor;
		}
	}

	public float DeltaTime
	{
		get
		{
			return Time.deltaTime * this.DeltaTimeFactor;
		}
	}

	public float DeltaTimeFactor
	{
		get;
		set;
	}

	public BezierPathDetailedInterpolation Trajectory
	{
		get
		{
			if (this.definition != null)
			{
				return this.definition.BezierPath;
			}
			return null;
		}
	}

	public Vector3 TrajectoryOffset
	{
		get;
		set;
	}

	public float SpeedCurrent
	{
		get
		{
			return this.speedCurrent;
		}
		set
		{
			this.speedCurrent = value;
		}
	}

	public float DistanceCurrent
	{
		get
		{
			return this.distanceCurrent;
		}
	}

	public Vector3 PositionCurrent
	{
		get;
		private set;
	}

	public Quaternion RotationCurrent
	{
		get;
		set;
	}

	public List<TrajectoryMotionControllerAlteration> Alterations
	{
		get
		{
			return this.alterations;
		}
	}

	public TrajectoryMotionController(TrajectoryMotionControllerDefinition definition) : this(definition, Vector3.zero)
	{
	}

	public TrajectoryMotionController(TrajectoryMotionControllerDefinition definition, Vector3 trajectoryOffset)
	{
		if (definition == null)
		{
			throw new System.ArgumentNullException("definition");
		}
		this.definition = definition;
		this.distanceCurrent = 0f;
		// Motion starts at distance zero on the first arc of the path; this cached arc is passed
		// by reference to later curve lookups.
		this.arcCurrent = this.definition.BezierPath.GetArcByIndex(0);
		this.TrajectoryOffset = trajectoryOffset;
		this.BuildAlterations();
		this.PositionCurrent = this.arcCurrent.Position;
		this.RotationCurrent = this.arcCurrent.Rotation;
		this.DeltaTimeFactor = 1f;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void GetInitialPositionAndRotation(out Vector3 position, out Quaternion rotation)
	{
		this.definition.BezierPath.GetCurvePositionAndRotation(0f, out position, out rotation);
		position += this.TrajectoryOffset;
	}

	public void GetCurrentPositionAndRotation(out Vector3 position, out Quaternion rotation)
	{
		this.definition.BezierPath.GetCurvePositionAndRotation(this.distanceCurrent, ref this.arcCurrent, out position, out rotation);
		position += this.TrajectoryOffset;
	}

	public void AddAlteration(TrajectoryMotionControllerAlteration alteration)
	{
		if (this.alterations == null)
		{
			this.alterations = new List<TrajectoryMotionControllerAlteration>();
		}
		this.alterations.Add(alteration);
	}

	/// <summary>
	/// Sets the time scale and stores the start of the nearest checkpoint at or after the current
	/// distance, so a checkpoint that starts exactly here is chosen again. When there is none, the
	/// stored start becomes 0, Update stops clamping, and the method returns false.
	/// </summary>
	public bool GoToNextCheckpoint(float deltaTimeFactor)
	{
		this.DeltaTimeFactor = deltaTimeFactor;
		TrajectoryMotionControllerAlteration nextAlterationByType = this.GetNextAlterationByType(typeof(TrajectoryMotionControllerAlteration_Checkpoint), this.distanceCurrent, out this.nextCheckpointStartingDistance);
		return nextAlterationByType != null;
	}

	public bool Update()
	{
		if (this.Trajectory == null)
		{
			return false;
		}
		if (this.alterations != null)
		{
			for (int i = 0; i < this.alterations.Count; i++)
			{
				if (!this.alterations[i].IsActive && this.alterations[i].CanBeActivated(this))
				{
					this.alterations[i].Start(this);
				}
				if (this.alterations[i].IsActive)
				{
					this.alterations[i].Update(this);
				}
			}
		}
		Vector3 curvePosition;
		Quaternion curveRotation;
		// Example: at distance 10 with the checkpoint at 12, speed 5 and a scaled frame time of
		// 0.5, the step of 2.5 is cut to 2 and the distance lands on 12. Once there the gap is 0
		// and no clamp applies, so further travel depends on the DeltaTimeFactor that the
		// checkpoint alteration sets.
		float gapToCheckpoint = this.nextCheckpointStartingDistance - this.distanceCurrent;
		float stepDistance = this.SpeedCurrent * this.SmoothDeltaTime;
		if (gapToCheckpoint > 0f && stepDistance > gapToCheckpoint)
		{
			stepDistance = gapToCheckpoint;
		}
		this.distanceCurrent += stepDistance;
		bool result = this.Trajectory.GetCurvePositionAndRotation(this.distanceCurrent, ref this.arcCurrent, out curvePosition, out curveRotation);
		// Only the position is written here; RotationCurrent keeps whatever value its setter last
		// gave it.
		this.PositionCurrent = curvePosition + this.TrajectoryOffset;
		return result;
	}

	/// <summary>
	/// Matches the exact runtime type, so subclasses are skipped. Alterations without a trigger are
	/// ignored. When several share the smallest start that is not below distance, the first of them
	/// is kept.
	/// </summary>
	private TrajectoryMotionControllerAlteration GetNextAlterationByType(System.Type alterationType, float distance, out float alterationStartingDistance)
	{
		alterationStartingDistance = 0f;
		float bestDistance = float.MaxValue;
		TrajectoryMotionControllerAlteration result = null;
		for (int i = 0; this.alterations != null && i < this.alterations.Count; i++)
		{
			if (this.alterations[i].GetType() == alterationType)
			{
				TrajectoryMotionControllerAlterationDefinition.TriggerDefinition activationTrigger = this.alterations[i].Definition.ActivationTrigger;
				if (activationTrigger != null)
				{
					if (activationTrigger.StartingDistance >= distance && activationTrigger.StartingDistance < bestDistance)
					{
						bestDistance = activationTrigger.StartingDistance;
						alterationStartingDistance = bestDistance;
						result = this.alterations[i];
					}
				}
			}
		}
		return result;
	}

	private void BuildAlterations()
	{
		if (this.definition.AlterationDefinitions != null)
		{
			this.alterations = new List<TrajectoryMotionControllerAlteration>(this.definition.AlterationDefinitions.Count);
			for (int i = 0; i < this.definition.AlterationDefinitions.Count; i++)
			{
				this.alterations.Add(this.definition.AlterationDefinitions[i].BuildAlteration());
			}
		}
	}

	/// <summary>
	/// Only records the disposed flag; a call with false changes nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.disposed = true;
		}
	}
}
