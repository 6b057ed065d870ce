/*
 * Keeps a squadron on top of another battle entity, copying both its position and rotation each
 * tick until EndTime or an interrupt. Target exposes that entity, so the report names its
 * encounter GUID and position.
 */
using System;
using UnityEngine;

public class SquadronMotionIntention_FollowTarget : SquadronMotionIntention
{
	private IBattleSimulationEntity targetToFollow;

	public SquadronMotionIntention_FollowTarget(double startTime, BattleSimulationModule_Squadron squadron, IBattleSimulationEntity target, SquadronMetaFormationRole role, BattleSimulation simulation) : this(startTime, -1.0, squadron, target, role, simulation)
	{
	}

	public SquadronMotionIntention_FollowTarget(double startTime, double endTime, BattleSimulationModule_Squadron squadron, IBattleSimulationEntity target, SquadronMetaFormationRole role, BattleSimulation simulation) : base(startTime, endTime)
	{
		// The target must be non-null; the role and simulation arguments are accepted but not
		// kept.
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		this.targetToFollow = target;
	}

	public override SquadronMotionIntention.MotionType Type
	{
		get
		{
			return SquadronMotionIntention.MotionType.FollowTarget;
		}
	}

	public override IBattleSimulationEntity Target
	{
		get
		{
			return this.targetToFollow;
		}
	}

	public override EncounterReportInstruction_SquadronMotionIntention BuildReportInstruction(BattleSimulationModule_Squadron squadron)
	{
		GameEntityGUID target = GameEntityGUID.Zero;
		if (this.Target != null)
		{
			target = this.Target.EncounterEntityGUID;
		}
		EncounterReportInstruction_SquadronMotionIntention result = new EncounterReportInstruction_SquadronMotionIntention(this.StartTime, squadron, this.Type, this.EndTime, target, this.Target.Position);
		return result;
	}

	public override void Update(BattleSimulationModule_Squadron squadron, double currentTime)
	{
		base.Update(squadron, currentTime);
		if (!this.isRunning)
		{
			return;
		}
		// Position and rotation are snapped rather than interpolated, so any offset from the
		// target is gone after the first tick.
		squadron.SetPosition(this.targetToFollow.Position);
		squadron.SetRotation(this.targetToFollow.Rotation);
	}

	/// <summary>
	/// Clears the target after base.Dispose marks the intention disposed, so Target returns null
	/// afterwards.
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
			this.targetToFollow = null;
			this.disposed = true;
		}
	}
}
