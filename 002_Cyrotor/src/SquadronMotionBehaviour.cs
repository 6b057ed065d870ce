/*
 * Base class for timed squadron motions. Start marks the motion running, Update adds to the
 * elapsed time and calls End once startTime plus elapsed reaches endTime, and Interrupt ends it
 * early. A negative endTime, which is the default of the two-argument constructor, turns off the
 * automatic end. IsFinished is true whenever the motion is not running, including before Start.
 */
using System;
using UnityEngine;

public abstract class SquadronMotionBehaviour : IDisposable
{
	protected bool isRunning;

	protected bool disposed;

	protected GalaxyEncounterModule_Squadron squadron;

	protected double startTime;

	protected double endTime;

	protected double elapsedTime;

	public SquadronMotionBehaviour(GalaxyEncounterModule_Squadron squadron, double startTime) : this(squadron, startTime, -1.0)
	{
	}

	public SquadronMotionBehaviour(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime)
	{
		this.squadron = squadron;
		this.startTime = startTime;
		this.endTime = endTime;
	}

	public bool IsFinished
	{
		get
		{
			return !this.isRunning;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public virtual void Start()
	{
		this.isRunning = true;
	}

	public virtual void Update(double deltaTime)
	{
		if (!this.isRunning)
		{
			return;
		}
		// Example: with start 10 and end 12, four updates of 0.5 end the motion on the fourth.
		if (this.endTime >= 0.0)
		{
			this.elapsedTime += deltaTime;
			if (this.startTime + this.elapsedTime >= this.endTime)
			{
				this.End();
			}
		}
	}

	public virtual void Interrupt()
	{
		this.End();
	}

	protected virtual void End()
	{
		this.isRunning = false;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.squadron = null;
			this.disposed = true;
		}
	}
}
