/*
 * Wraps a JobScheduler as a framework manager and publishes itself as the IJobSchedulerService.
 * BindServices creates and initializes the scheduler, applies the thread values 2 and 4,
 * subscribes to its exception event and only then registers the service. The status properties and
 * the job methods need BindServices to have run first. Releasing reverses this by unsubscribing,
 * releasing and clearing the scheduler, then removing the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Framework;

public class JobSchedulerManager : Cyrotor.Unity.Framework.Manager, IJobSchedulerService, IService
{
	/// <summary>
	/// Null before BindServices and again after Releasing.
	/// </summary>
	private JobScheduler jobScheduler;

	public JobSchedulerManager()
	{
	}

	public List<JobStatus> JobStatus
	{
		get
		{
			return jobScheduler.JobStatus;
		}
	}

	public int NumberOfActiveThreads
	{
		get
		{
			return jobScheduler.NumberOfActiveThreads;
		}
	}

	public int MinimumNumberOfThread
	{
		get
		{
			return jobScheduler.MinimumNumberOfThread;
		}
	}

	public int MaximumNumberOfThread
	{
		get
		{
			return jobScheduler.MaximumNumberOfThread;
		}
	}

	public int NumberOfWaitingThread
	{
		get
		{
			return jobScheduler.NumberOfWaitingThread;
		}
	}

	public bool HasJobRunning
	{
		get
		{
			return jobScheduler.HasJobRunning();
		}
	}

	/// <summary>
	/// A null job fails here with the parameter name, before it reaches the scheduler.
	/// </summary>
	public void RegisterJob(IJob job)
	{
		if (job == null)
		{
			throw new ArgumentNullException("job");
		}

		this.jobScheduler.Register(job);
	}

	public void UnregisterJob(IJob job)
	{
		if (job == null)
		{
			throw new ArgumentNullException("job");
		}

		this.jobScheduler.Unregister(job);
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		jobScheduler = new JobScheduler();

		jobScheduler.Initialize();
		jobScheduler.ChangeNumberOfThread(2, 4);

		jobScheduler.ExceptionRaised += this.JobScheduler_ExceptionRaised;

		// Registered last, so no consumer can get the service before the scheduler is set up.
		Services.AddService<IJobSchedulerService>(this);
	}

	protected override void Releasing()
	{
		base.Releasing();

		// The guard lets Releasing run when binding never happened; the service is removed either
		// way.
		if (jobScheduler != null)
		{
			jobScheduler.ExceptionRaised -= this.JobScheduler_ExceptionRaised;
			jobScheduler.Release();

			jobScheduler = null;
		}

		Services.RemoveService<IJobSchedulerService>();
	}

	/// <summary>
	/// Logs the exception type first, then the full exception.
	/// </summary>
	private void JobScheduler_ExceptionRaised(object sender, JobExceptionEventArgs e)
	{
		Diagnostics.Log("JobScheduler raised an exception: {0}.", new object[] { e.Exception.GetType() });
		Diagnostics.LogException(e.Exception);
	}
}
