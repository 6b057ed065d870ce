/*
 * Base for pooled jobs that handle one AI message each. Run calls the subclass's ProcessMessage
 * once, logs any exception and always reports Done. OnJobFinished hands the job back to its pool
 * through the callback, and ResetForReuse clears the held message.
 */
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.Pooling;
using Cyrotor.AI.Common.Threading;
using System;

public abstract class PoolableMessageJob<T> : IPoolable, IJob
	where T : Message
{
	protected PoolableMessageJob() { }

	public JobScheduler.JobState CurrentJobState { get; set; }

	public AIMessageHolder<T> MessageHolder { get; set; }

	protected abstract void ProcessMessage();

	public Action<IPoolable> NeedPoolReleaseCallback { get; set; }

	public JobScheduler.JobState Run()
	{
		try
		{
			this.ProcessMessage();
		}
		catch (Exception ex)
		{
			Diagnostics.LogException(ex);
		}

		// Always Done, so a message gets one attempt and is never retried, even after an
		// exception.
		return JobScheduler.JobState.Done;
	}

	public void ResetForReuse()
	{
		// Drops the sender and message references so a pooled job holds neither.
		this.MessageHolder = default(AIMessageHolder<T>);
	}

	public void OnJobFinished()
	{
		if (this.NeedPoolReleaseCallback != null)
			this.NeedPoolReleaseCallback(this);
	}
}
