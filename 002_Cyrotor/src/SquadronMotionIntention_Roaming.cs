/*
 * Motion with no movement of its own: the squadron stays where it is until EndTime or an interrupt
 * ends the motion, and the report carries a zero target GUID and the squadron's current position.
 */
using System;
using UnityEngine;

public class SquadronMotionIntention_Roaming : SquadronMotionIntention
{
	public SquadronMotionIntention_Roaming(double startTime, BattleSimulationModule_Squadron squadron) : this(startTime, -1.0, squadron)
	{
	}

	public SquadronMotionIntention_Roaming(double startTime, double endTime, BattleSimulationModule_Squadron squadron) : base(startTime, endTime)
	{
	}

	public override SquadronMotionIntention.MotionType Type
	{
		get
		{
			return SquadronMotionIntention.MotionType.Roaming;
		}
	}

	public override EncounterReportInstruction_SquadronMotionIntention BuildReportInstruction(BattleSimulationModule_Squadron squadron)
	{
		return new EncounterReportInstruction_SquadronMotionIntention(this.StartTime, squadron, this.Type, this.EndTime, GameEntityGUID.Zero, squadron.Position);
	}

	public override void Update(BattleSimulationModule_Squadron squadron, double currentTime)
	{
		// Only the base timeout check runs here; the squadron is not moved.
		base.Update(squadron, currentTime);
		if (!this.isRunning)
		{
			return;
		}
	}
}
