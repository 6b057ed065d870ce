/*
 * Base class for a squadron's time-bounded motion. Each subclass supplies a motion type, a report
 * instruction and per-tick movement, while this class ends the motion once the current time
 * reaches EndTime and raises MotionFinished. Subclasses call base.Update first and then check
 * isRunning, so nothing moves on the tick the motion ends.
 */
using System;
using Cyrotor;

public abstract class SquadronMotionIntention : IDisposable
{
	public enum MotionType
	{
		Roaming,
		GoTo,
		FollowTarget,
		FollowMatch,
		MatchAction,
		MatchRepositioning
	}

	protected bool disposed;

	protected bool isRunning;

	public event EventHandler MotionFinished;

	public virtual IBattleSimulationEntity Target
	{
		get
		{
			return null;
		}
	}

	public double StartTime { get; private set; }

	public double EndTime { get; private set; }

	public abstract SquadronMotionIntention.MotionType Type { get; }

	/// <summary>
	/// An EndTime of -1 means open-ended: Update never ends it, and only Interrupt does.
	/// </summary>
	public SquadronMotionIntention(double startTime) : this(startTime, -1.0)
	{
	}

	public SquadronMotionIntention(double startTime, double endTime)
	{
		this.StartTime = startTime;
		this.EndTime = endTime;
		this.isRunning = true;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public virtual void Update(BattleSimulationModule_Squadron squadron, double currentTime)
	{
		if (!this.isRunning)
		{
			return;
		}
		// Example: with EndTime 5.0 the motion ends on the first update at time 5.0 or later; a
		// negative EndTime skips this check.
		if (this.EndTime >= 0.0 && currentTime >= this.EndTime)
		{
			this.End(squadron);
		}
	}

	public virtual void Interrupt(BattleSimulationModule_Squadron squadron)
	{
		this.End(squadron);
	}

	public abstract EncounterReportInstruction_SquadronMotionIntention BuildReportInstruction(BattleSimulationModule_Squadron squadron);

	public override string ToString()
	{
		return string.Format("{0}: startTime={1:000.00} endTime={2:000.00}", this.Type, this.StartTime, this.EndTime);
	}

	protected virtual void End(BattleSimulationModule_Squadron squadron)
	{
		this.isRunning = false;
		if (this.MotionFinished != null)
		{
			this.MotionFinished(this, null);
		}
	}

	protected virtual void Dispose(bool disposing)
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
