/*
 * Moves a squadron from its position and rotation at construction to those of a target entity,
 * blending both by the share of the StartTime to EndTime span that has passed. The move is
 * reported as a GoTo aimed at the target's GUID and position.
 */
using System;
using UnityEngine;

public class SquadronMotionIntention_ReachTarget : SquadronMotionIntention
{
	private IBattleSimulationEntity target;

	private Vector3 startingPosition;

	private Quaternion startingRotation;

	private float motionDuration;

	public SquadronMotionIntention_ReachTarget(double startTime, BattleSimulationModule_Squadron squadron, IBattleSimulationEntity target) : this(startTime, -1.0, squadron, target)
	{
	}

	public SquadronMotionIntention_ReachTarget(double startTime, double endTime, BattleSimulationModule_Squadron squadron, IBattleSimulationEntity target) : base(startTime, endTime)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		this.target = target;
		// The starting pose and the duration are captured once; the target's pose is read again
		// each tick, so the end point follows the target.
		this.startingPosition = squadron.Position;
		this.startingRotation = squadron.Rotation;
		this.motionDuration = (float)(this.EndTime - this.StartTime);
	}

	public override SquadronMotionIntention.MotionType Type
	{
		get
		{
			return SquadronMotionIntention.MotionType.GoTo;
		}
	}

	public override IBattleSimulationEntity Target
	{
		get
		{
			return this.target;
		}
	}

	public override EncounterReportInstruction_SquadronMotionIntention BuildReportInstruction(BattleSimulationModule_Squadron squadron)
	{
		GameEntityGUID target = GameEntityGUID.Zero;
		if (this.Target != null)
		{
			target = this.Target.EncounterEntityGUID;
		}
		return new EncounterReportInstruction_SquadronMotionIntention(this.StartTime, squadron, this.Type, this.EndTime, this.Target.EncounterEntityGUID, this.Target.Position);
	}

	public override void Update(BattleSimulationModule_Squadron squadron, double currentTime)
	{
		base.Update(squadron, currentTime);
		if (!this.isRunning)
		{
			return;
		}
		float elapsed = (float)(currentTime - this.StartTime);
		// Example: StartTime 10, EndTime 14 and currentTime 11 give t = 0.25, a quarter of the way
		// in both position and rotation; both Lerp calls clamp t to 0..1, and base.Update ends the
		// motion at time 14.
		float t = elapsed / this.motionDuration;
		squadron.SetPosition(Vector3.Lerp(this.startingPosition, this.target.Position, t));
		squadron.SetRotation(Quaternion.Lerp(this.startingRotation, this.target.Rotation, t));
	}

	public override string ToString()
	{
		return string.Format("{0} target={1}", base.ToString(), this.target.Name);
	}

	/// <summary>
	/// Releases the target after base.Dispose marks the intention disposed.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			this.target = null;
			this.disposed = true;
		}
	}
}
