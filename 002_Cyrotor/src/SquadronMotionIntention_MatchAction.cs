/*
 * Holds a squadron on a match's position while the motion runs, reporting it under the MatchAction
 * type with the match GUID and position.
 */
using System;
using UnityEngine;

public class SquadronMotionIntention_MatchAction : SquadronMotionIntention
{
	/// <summary>
	/// The match supplies both the position copied each tick and the GUID reported as the target.
	/// </summary>
	private SquadronMatch match;

	public SquadronMotionIntention_MatchAction(double startTime, BattleSimulationModule_Squadron squadron, SquadronMatch match) : this(startTime, -1.0, squadron, match)
	{
	}

	public SquadronMotionIntention_MatchAction(double startTime, double endTime, BattleSimulationModule_Squadron squadron, SquadronMatch match) : base(startTime, endTime)
	{
		if (match == null)
		{
			throw new ArgumentNullException("match");
		}
		this.match = match;
	}

	public override SquadronMotionIntention.MotionType Type
	{
		get
		{
			return SquadronMotionIntention.MotionType.MatchAction;
		}
	}

	public override EncounterReportInstruction_SquadronMotionIntention BuildReportInstruction(BattleSimulationModule_Squadron squadron)
	{
		GameEntityGUID target = GameEntityGUID.Zero;
		if (this.match != null)
		{
			target = this.match.MatchGUID;
		}
		return new EncounterReportInstruction_SquadronMotionIntention(this.StartTime, squadron, this.Type, this.EndTime, target, this.match.Position);
	}

	public override void Update(BattleSimulationModule_Squadron squadron, double currentTime)
	{
		base.Update(squadron, currentTime);
		if (!this.isRunning)
		{
			return;
		}
		// Only position follows the match; rotation stays as earlier motions left it.
		squadron.SetPosition(this.match.Position);
	}

	/// <summary>
	/// A second Dispose returns at the disposed check, so the match is released once.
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
			this.match = null;
			this.disposed = true;
		}
	}
}
