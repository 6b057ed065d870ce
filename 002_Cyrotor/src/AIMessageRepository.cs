/*
 * Collects messages that senders hand over on any thread and treats them in batches whenever the
 * AI's job scheduler runs this repository. RegisterMessage appends to the received list under a
 * lock. StartMessageJobs registers the repository with the scheduler only while no run is in
 * progress. Run moves everything received so far into a working list under the same lock, then
 * treats that batch outside the lock. Release polls every millisecond until the job state leaves
 * Running, then drops the AI reference.
 */
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.Threading;
using System;
using System.Collections.Generic;
using System.Threading;

public abstract class AIMessageRepository<T> : IJob where T : Message
{
    protected AIMessageRepository()
    {
    }

    public Cyrotor.Unity.AI.AI AI { get; set; }

    public Cyrotor.WeakReference<Game> Game { get; set; }

    public JobScheduler.JobState CurrentJobState { get; set; }

    /// <summary>
    /// Touched only by Run, outside the lock, so treating a batch never blocks senders.
    /// </summary>
    private List<AIMessageHolder<T>> messageToTreat = new List<AIMessageHolder<T>>();

    /// <summary>
    /// Written by RegisterMessage and emptied by Run, always under messageCriticalSection.
    /// </summary>
    private List<AIMessageHolder<T>> messageReceived = new List<AIMessageHolder<T>>();

    private object messageCriticalSection = new object();

    public bool NeedRunning()
    {
        // True once any message is waiting to be batched.
        return this.messageReceived.Count > 0;
    }

    public virtual void Initialize()
    {
    }

    public void RegisterMessage(AIMessageHolder<T> message)
    {
        lock (this.messageCriticalSection)
        {
            this.messageReceived.Add(message);
        }
    }

    public virtual void StartMessageJobs()
    {
        // Registering again while a run is active is skipped; the pending messages stay in the
        // received list for a later run.
        if (!this.AreJobsFinished())
        {
            return;
        }
        this.AI.JobScheduler.Register(this);
    }

    public virtual bool AreJobsFinished()
    {
        if (this.CurrentJobState == JobScheduler.JobState.Running)
        {
            return false;
        }
        return true;
    }

    public virtual void Release()
    {
        while (!this.AreJobsFinished())
        {
            Thread.Sleep(1);
        }
        this.AI = null;
    }

    public virtual JobScheduler.JobState Run()
    {
        // We retrieve all messages received since the start of the last job, and try to handle them by batch.
        // This allow the sender to continue to stream message without having to wait for the job/processing to finish.
        lock (this.messageCriticalSection)
        {
            this.messageToTreat.AddRange(this.messageReceived);
            this.messageReceived.Clear();
        }
        this.TreatMessages(this.messageToTreat);
        this.messageToTreat.Clear();
        // Each run treats one batch and then reports Stopped.
        return JobScheduler.JobState.Stopped;
    }

    public void OnJobFinished()
    {
    }

    protected virtual void TreatMessages(List<AIMessageHolder<T>> messageToTreat)
    {
    }
}
