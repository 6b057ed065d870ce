/*
 * Base for repositories that hand each message to a pooled job on the AI job scheduler, instead of
 * answering it inline. Subclasses provide new jobs through InstanciateMessageJob, and can adjust
 * them through InitializeJob or look at the batch first through PretreatMessages. AreJobsFinished
 * stays false while any job instance is out of the pool. Initialize must run before TreatMessages,
 * because it creates the pool.
 */
using System.Collections.Generic;
using Cyrotor.AI.Common;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.Pooling;
using Cyrotor.AI.Common.Threading;

public abstract class AIMessageJobPoolRepository<T, U> : AIMessageRepository<U> where T : PoolableMessageJob<U>, new() where U : Message
{
    private Pool<T> pool;

    #region Methods

    public override void Initialize()
    {
        base.Initialize();

        this.pool = new Pool<T>(this.InstanciateMessageJob);
    }

    public override bool AreJobsFinished()
    {
        if (base.AreJobsFinished() == false)
            return false;

        // OverallCount counts every instance the pool has created and CurrentStackSize counts
        // those sitting in it. For example, 5 created with 3 stacked means 2 jobs are still out,
        // so the answer is false.
        if (this.pool.OverallCount != this.pool.CurrentStackSize)
            return false;

        return true;
    }

    protected abstract T InstanciateMessageJob();

    protected virtual void InitializeJob(T job, AIMessageHolder<U> message)
    {
        job.CurrentJobState = JobScheduler.JobState.Pooled;
        job.MessageHolder = message;
    }

    /// <summary>
    /// Unlike the other repositories, this one does not call base.TreatMessages and does not clear
    /// the slots. Messages with a null Message get no job.
    /// </summary>
    protected override void TreatMessages(List<AIMessageHolder<U>> messageToTreat)
    {
        this.PretreatMessages(messageToTreat);

        for (int i = 0; i < messageToTreat.Count; i++)
        {
            AIMessageHolder<U> message = messageToTreat[i];
            if (message.Message == null)
                continue;

            // The instance comes from the pool, or from InstanciateMessageJob through the pool,
            // and InitializeJob resets it to Pooled with this message before it is registered.
            T job = pool.GetInstance();
            this.InitializeJob(job, message);
            this.AI.JobScheduler.Register(job);
        }
    }

    protected virtual void PretreatMessages(List<AIMessageHolder<U>> messageToTreat)
    {
    }

    #endregion
}
