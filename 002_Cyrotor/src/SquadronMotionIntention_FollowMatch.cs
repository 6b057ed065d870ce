/*
 * Keeps a squadron pinned to a match's position for as long as the motion runs, and reports the
 * match GUID and position as its target.
 */
using System;
using UnityEngine;

public class SquadronMotionIntention_FollowMatch : SquadronMotionIntention
{
	private SquadronMatch match;

	public SquadronMotionIntention_FollowMatch(double startTime, BattleSimulationModule_Squadron squadron, SquadronMatch match) : this(startTime, -1.0, squadron, match)
	{
	}

	public SquadronMotionIntention_FollowMatch(double startTime, double endTime, BattleSimulationModule_Squadron squadron, SquadronMatch match) : base(startTime, endTime)
	{
		// The match must be non-null, since Update and the report both read its position.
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
			return SquadronMotionIntention.MotionType.FollowMatch;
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
		// Position is copied every tick, so the squadron follows the match as it moves; rotation
		// is left unchanged.
		squadron.SetPosition(this.match.Position);
	}

	/// <summary>
	/// base.Dispose sets disposed first, but the match is still released because the branch below
	/// tests disposing, not disposed.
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
