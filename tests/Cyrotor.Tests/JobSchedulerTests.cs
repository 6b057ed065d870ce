/*
 * Starts the job scheduler manager through its Ignite coroutine, registers a job that pauses once
 * before it finishes, and waits for the scheduler to call OnJobFinished. Releasing the manager is
 * expected to remove the scheduler service again, which the last assertion checks after the
 * finally block has run.
 */
using System.Threading;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The job scheduler service that saves and AI messages run on: a paused job runs again, then ends.
	public class JobSchedulerTests
	{
		private class TwoStepJob : IJob
		{
			public int Runs;
			public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();

			public JobScheduler.JobState CurrentJobState { get; set; }

			public JobScheduler.JobState Run()
			{
				this.Runs++;
				// First run: Runs becomes 1, which is below 2, so the job returns Paused. Second
				// run: Runs becomes 2, so it returns Done, and the scheduler is expected to finish
				// the job.
				return this.Runs < 2 ? JobScheduler.JobState.Paused : JobScheduler.JobState.Done;
			}

			public void OnJobFinished()
			{
				this.Finished.Set();
			}
		}

		[Fact]
		public void ARegisteredJobRunsUntilItIsDoneThenLeavesTheScheduler()
		{
			var manager = new GameObject("Jobs").AddComponent<JobSchedulerManager>();
			Coroutine.StartCoroutine(manager.Ignite()).RunUntilIsFinished();
			try
			{
				IJobSchedulerService jobs = Services.GetService<IJobSchedulerService>();
				var job = new TwoStepJob();
				jobs.RegisterJob(job);

				// Blocks for up to 5000 ms for the scheduler's signal. A timeout returns false and
				// fails the assertion instead of hanging the test run.
				Assert.True(job.Finished.Wait(5000));
				Assert.Equal(2, job.Runs);
				Assert.Equal(JobScheduler.JobState.Done, job.CurrentJobState);
				Assert.False(jobs.HasJobRunning);
			}
			finally
			{
				manager.Release();
			}

			Assert.Null(Services.GetService<IJobSchedulerService>());
		}
	}
}
