/*
 * Base lifecycle for a squadron task. Construction at once replaces the squadron's motion
 * intention with one built by the task definition. Start, Cancel, Restore and Stop then move the
 * task through TaskState. Update does work only once the task is ending, and by default
 * UpdateEnding finishes it right away, interrupting the squadron's motion intention and marking
 * the task Finished.
 */
using System;

using Cyrotor.Unity.Framework;


/// <summary>
/// A job for a squadron. For instance: "Escort a target", "Reach a position", "Reach an encounter motion finality", etc.
/// </summary>
public class SquadronTask : IDisposable
{
	/// <summary>
	/// Start moves Pending to Running, and Cancel moves Pending or Running to BeingCancelled.
	/// Restore takes BeingCancelled back to Running. Stop moves any state except BeingFinished and
	/// Finished to BeingFinished. Either ending state becomes Finished on the next Update.
	/// </summary>
	public enum TaskState
	{
		Pending,
		Running,
		BeingCancelled,
		BeingFinished,
		Finished
	}


	protected bool disposed;


	public SquadronTask(SquadronTaskDefinition taskDefinition, BattleSimulationModule_Squadron squadron, SquadronMission parentMission, BattleSimulation simulation)
	{
		if (squadron == null)
		{
			throw new ArgumentNullException("squadron");
		}
		this.Definition = taskDefinition;

		// The intention is installed at construction, not at Start, and it may be null if the
		// definition builds none. A null taskDefinition throws here.
		squadron.CurrentMotionIntention = taskDefinition.BuildSquadronMotionIntention(squadron, parentMission, simulation);

		this.State = TaskState.Pending;
	}


	public SquadronTaskDefinition Definition { get; private set; }

	public TaskState State { get; private set; }

	public bool IsEnding
	{
		get
		{
			return (this.State == TaskState.BeingCancelled || this.State == TaskState.BeingFinished);
		}
	}

	public bool CanBeRestored
	{
		get
		{
			return this.State == TaskState.BeingCancelled;
		}
	}

	public bool CanBeCancelled
	{
		get
		{
			return (this.State == TaskState.Pending || this.State == TaskState.Running);
		}
	}


	public void Dispose()
	{
		this.Dispose(true);
	}

	public virtual bool Start(BattleSimulation simulation)
	{
		if(this.State == TaskState.Pending)
		{
			this.State = TaskState.Running;
			return true;
		}
		return false;
	}

	public virtual bool Restore()
	{
		if(this.CanBeRestored)
		{
			this.State = TaskState.Running;
			return true;
		}
		return false;
	}

	public virtual bool Stop()
	{
		// Stop also overrides a pending cancellation, turning BeingCancelled into BeingFinished.
		if(this.State == TaskState.Finished || this.State == TaskState.BeingFinished)
		{
			return false;
		}
		this.State = TaskState.BeingFinished;
		return true;
	}

	public virtual bool Cancel()
	{
		if (!this.CanBeCancelled)
		{
			return false;
		}
		this.State = TaskState.BeingCancelled;
		return true;
	}

	public virtual void Update(BattleSimulationModule_Squadron squadron, BattleSimulation simulation)
	{
		if (this.IsEnding)
		{
			this.UpdateEnding(squadron);
		}
	}

	public virtual double GetEstimatedCancellationDuration(double currentTime)
	{
		return 0.0;
	}

	public override string ToString()
	{
		return this.GetType().ToString();
	}

	protected virtual void UpdateEnding(BattleSimulationModule_Squadron squadron)
	{
		this.Finish(squadron);
	}

	protected virtual void Finish(BattleSimulationModule_Squadron squadron)
	{
		if (squadron.CurrentMotionIntention != null)
		{
			squadron.CurrentMotionIntention.Interrupt(squadron);
		}
		this.State = TaskState.Finished;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		if (disposing)
		{
			this.Definition = null;

			// The flag is set only on the disposing path, so a call with false leaves the task
			// open to a later dispose.
			this.disposed = true;
		}
	}
}
