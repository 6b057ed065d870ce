namespace Cyrotor.AI.Common.Threading
{
	/// <summary>
	/// A registered job as the scheduler last saw it.
	/// </summary>
	public class JobStatus
	{
		public JobStatus(IJob job, JobScheduler.JobState currentJobState)
		{
			this.Job = job;
			this.CurrentJobState = currentJobState;
		}

		public IJob Job { get; private set; }

		public JobScheduler.JobState CurrentJobState { get; private set; }
	}
}
