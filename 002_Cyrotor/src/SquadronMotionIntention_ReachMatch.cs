/*
 * Flies a squadron from where it stood at construction towards a match over the span from
 * StartTime to EndTime, turning it to face the match as it goes, and reports the move as a GoTo.
 */
using System;
using UnityEngine;

public class SquadronMotionIntention_ReachMatch : SquadronMotionIntention
{
	private SquadronMatch match;

	private Vector3 startingPosition;

	private float motionDuration;

	public SquadronMotionIntention_ReachMatch(double startTime, BattleSimulationModule_Squadron squadron, SquadronMatch match) : this(startTime, -1.0, squadron, match)
	{
	}

	public SquadronMotionIntention_ReachMatch(double startTime, double endTime, BattleSimulationModule_Squadron squadron, SquadronMatch match) : base(startTime, endTime)
	{
		if (match == null)
		{
			throw new ArgumentNullException("match");
		}
		this.match = match;
		// The start point and duration are fixed here, while the destination is read again each
		// tick, so a moving match bends the path.
		this.startingPosition = squadron.Position;
		this.motionDuration = (float)(this.EndTime - this.StartTime);
	}

	public override SquadronMotionIntention.MotionType Type
	{
		get
		{
			return SquadronMotionIntention.MotionType.GoTo;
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

	public override string ToString()
	{
		return string.Format("{0} destination={1}", base.ToString(), this.match.Position);
	}

	public override void Update(BattleSimulationModule_Squadron squadron, double currentTime)
	{
		base.Update(squadron, currentTime);
		if (!this.isRunning)
		{
			return;
		}
		float elapsed = (float)(currentTime - this.StartTime);
		// Fraction of the move done: StartTime 2, EndTime 6 and currentTime 3 give t = 0.25;
		// Vector3.Lerp clamps t to 0..1.
		float t = elapsed / this.motionDuration;
		Vector3 toMatch = this.match.Position - squadron.Position;
		// LookRotation is skipped once the squadron sits on the match, since a zero direction
		// gives it nothing to face.
		if (toMatch.sqrMagnitude >= float.Epsilon)
		{
			squadron.SetRotation(Quaternion.LookRotation(toMatch));
		}
		squadron.SetPosition(Vector3.Lerp(this.startingPosition, this.match.Position, t));
	}
}
