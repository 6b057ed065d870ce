/*
 * Declares a job scheduler service that registers and unregisters IJob instances. It reports
 * active, waiting, minimum and maximum thread counts, whether a job is running, and a JobStatus
 * list.
 */
using System.Collections.Generic;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Framework;

public interface IJobSchedulerService : IService
{
    int NumberOfActiveThreads { get; }

    int MinimumNumberOfThread { get; }

    int MaximumNumberOfThread { get; }

    int NumberOfWaitingThread { get; }

    bool HasJobRunning { get; }

    List<JobStatus> JobStatus { get; }

    void RegisterJob(IJob job);

    void UnregisterJob(IJob job);
}
