/*
 * Gathers named memory streams as archive entries and writes them into one Deflate-compressed
 * archive at FilePath. Streams come from a pool keyed by this job, and UpdateProcessedProviders
 * collects one flag per data provider; once Descriptor, Game and AI have all reported, the job
 * registers itself with the scheduler service exactly once. Run builds the archive under a
 * temporary name and then moves it onto FilePath, reporting through onCompletion or
 * exceptionHandler. Whatever the outcome, Run releases the pooled streams and returns Dead, so the
 * job does its work in a single run.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.AI;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml.Serialization;

public class ArchiveJob : IJob, IJobDebugInfo, IArchiveJobData
{
    /// <summary>
    /// Process-wide counter appended to the temporary file name and incremented on each Run across
    /// all instances, so successive runs write to "save.sav.0.tmp", "save.sav.1.tmp" and so on.
    /// </summary>
    private static int id = 0;

    private readonly IMemoryStreamPool memoryStreamPool;

    private readonly Action<string> onCompletion;

    private readonly Action<global::System.Exception> exceptionHandler;

    /// <summary>
    /// Union of the provider flags reported so far; it only grows, because UpdateProcessedProviders
    /// ORs new flags in.
    /// </summary>
    private ArchiveJob.DataProviders processedProviders;

    private int usedStreams;

    /// <summary>
    /// Stops RegisterJob from being called a second time when providers report again after all
    /// three are in.
    /// </summary>
    private bool jobRegistered = false;

    /// <summary>
    /// An empty filePath is rejected as well as a null one, while both callbacks are optional and
    /// are checked for null before each use.
    /// </summary>
    public ArchiveJob(string filePath, IMemoryStreamPool memoryStreamPool, Action<string> onCompletion = null, Action<global::System.Exception> exceptionHandler = null)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            throw new System.ArgumentNullException("filePath");
        }

        if (memoryStreamPool == null)
        {
            throw new System.ArgumentNullException("memoryStreamPool");
        }

        this.FilePath = filePath;
        this.memoryStreamPool = memoryStreamPool;
        this.onCompletion = onCompletion;
        this.exceptionHandler = exceptionHandler;
        this.Operations = new List<ArchiveJob.Operation>();
        this.processedProviders = ArchiveJob.DataProviders.None;
    }

    /// <summary>
    /// All is the union of the three provider bits (1 | 2 | 4 = 7), the value
    /// UpdateProcessedProviders waits for.
    /// </summary>
    [Flags]
    public enum DataProviders
    {
        None = 0,
        Descriptor = 1,
        Game = 2,
        AI = 4,
        All = 7,
    }

    public string FilePath { get; private set; }

    public List<ArchiveJob.Operation> Operations { get; private set; }

    /// <summary>
    /// Fraction from 0 to 1 of operations written so far; Run resets it to 0 at its start.
    /// </summary>
    public float Progress { get; private set; }

    public JobScheduler.JobState CurrentJobState { get; set; }

    public string DebugInfoString
    {
        // The percentage is truncated, not rounded: Progress 0.456 on "C:/saves/a.sav" shows
        // "a.sav 45%".
        get { return string.Format("{0} {1}%", System.IO.Path.GetFileName(this.FilePath), (int)(this.Progress * 100)); }
    }

    /// <summary>
    /// The pool is handed this job as the owner, so ReleaseStreams can later return every stream
    /// taken here in one call.
    /// </summary>
    public MemoryStream GetStream()
    {
        this.usedStreams++;
        return this.memoryStreamPool.GetStream(this);
    }

    public void ReleaseStreams()
    {
        int released = this.memoryStreamPool.ReleaseStreams(this);
    }

    public void UpdateProcessedProviders(ArchiveJob.DataProviders provider)
    {
        this.processedProviders |= provider;
        // Order and repeats do not matter: Descriptor then Game gives 3 and nothing happens; AI
        // then raises it to 7, the job registers and the flag blocks any later registration.
        if (!jobRegistered && (this.processedProviders & ArchiveJob.DataProviders.All) == ArchiveJob.DataProviders.All)
        {
            IJobSchedulerService jobSchedulerService = Services.GetService<IJobSchedulerService>();
            jobSchedulerService.RegisterJob(this);
            jobRegistered = true;
        }
    }

    public void AddOperation(string filename, MemoryStream stream)
    {
        if (this.Operations == null)
        {
            this.Operations = new List<ArchiveJob.Operation>();
        }

        // Adds made from several callers are serialized on the list itself.
        lock (this.Operations)
        {
            this.Operations.Add(new ArchiveJob.Operation(filename, stream));
        }
    }

    public JobScheduler.JobState Run()
    {
        this.Progress = 0f;

        try
        {
            if (File.Exists(this.FilePath))
            {
                File.Delete(this.FilePath);
            }

            // The archive is written under the temporary name first, so FilePath only receives a
            // finished file through the move below.
            string sourceFileName = string.Format("{0}.{1}.tmp", this.FilePath, ArchiveJob.id++);
            if (File.Exists(sourceFileName))
            {
                File.Delete(sourceFileName);
            }

            // The using block disposes the archive before the move, so the temporary file is
            // closed by the time it is renamed.
            using (global::Cyrotor.IO.Archive archive = global::Cyrotor.IO.Archive.Open(sourceFileName, global::Cyrotor.IO.ArchiveMode.Create))
            {
                for (int i = 0; i < this.Operations.Count; i++)
                {
                    archive.Add(this.Operations[i].Filename, this.Operations[i].Stream, global::Cyrotor.IO.CompressionMethod.Deflate);
                    // With 4 operations Progress reads 0.25, 0.5, 0.75 and 1; with none the loop
                    // is skipped and Progress stays 0 until it is set to 1 after the move.
                    this.Progress = (i + 1) / (float)this.Operations.Count;
                }
            }

            // File.Move throws when the destination already exists, so any file that has reached
            // FilePath is removed just before the move.
            if (File.Exists(this.FilePath))
            {
                File.Delete(this.FilePath);
            }

            File.Move(sourceFileName, this.FilePath);
            this.Progress = 1f;

            if (this.onCompletion != null)
            {
                onCompletion(this.FilePath);
            }
        }
        catch (global::System.Exception exception)
        {
            if (this.exceptionHandler != null)
            {
                this.exceptionHandler(exception);
            }
            else
            {
                Diagnostics.LogError("An exception was raised when saving the game '{0}'", this.FilePath);
                Diagnostics.LogException(exception);
            }
        }
        finally
        {
            // Runs on success and on failure alike, so pooled streams are always returned and the
            // scheduler always receives Dead.
            this.ReleaseStreams();

            this.CurrentJobState = JobScheduler.JobState.Dead;
        }

        return this.CurrentJobState;
    }

    public void OnJobFinished()
    {
    }

    /// <summary>
    /// Pairs an archive entry name with the stream whose contents are written under that name.
    /// </summary>
    public struct Operation
    {
        public string Filename;

        public MemoryStream Stream;

        public Operation(string filename, MemoryStream stream)
        {
            this.Filename = filename;
            this.Stream = stream;
        }
    }
}
