namespace Cyrotor.AI.Common.Threading
{
	/// <summary>
	/// Work that the job scheduler runs on one of its threads. Run does one step and answers the
	/// job's state: Paused runs it again, any other state ends it and OnJobFinished is called.
	/// </summary>
	public interface IJob
	{
		JobScheduler.JobState CurrentJobState { get; set; }

		JobScheduler.JobState Run();

		void OnJobFinished();
	}
}
