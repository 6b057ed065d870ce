/*
 * Keeps a bounded pool of reusable in-memory streams, each with a paired writer and reader, and
 * hands them out to messages. Free holders are tracked by index in a queue guarded by a lock, and
 * a holder puts its index back in the queue when its reader raises its freed event.
 * GetUnusedStreamHolder blocks, polling every millisecond, until a holder is free or release
 * begins. Initialize must run first, and Release makes waiting callers return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.AI.Common.IO;

public class AIStreamHolderController
{
    #region Constants

    /// <summary>
    /// Upper bound on holders; Initialize creates all of them up front.
    /// </summary>
    private const int StreamHolderMaxCount = 200;

    #endregion

    #region Fields

    /// <summary>
    /// Read outside the lock by the polling loop in GetUnusedStreamHolder.
    /// </summary>
    private bool isReleasing = false;

    private readonly Queue<int> availableStreamIndexes = new Queue<int>();
    private List<StreamHolders> streamHolders = new List<StreamHolders>();
    private object criticalSection = new object();

    #endregion

    #region Selectors

    /// <summary>
    /// True while at least one holder's index is out of the queue, that is, handed out and not yet
    /// freed; with 200 holders and 197 queued indexes, three are in use.
    /// </summary>
    public bool IsAnyStreamWorking
    {
        get { return !(this.availableStreamIndexes.Count == this.streamHolders.Count); }
    }

    #endregion

    #region Methodes

    public void Initialize()
    {
        for (int i = 0; i < StreamHolderMaxCount; ++i)
        {
            StreamHolders streamHolder = new StreamHolders(i);
            this.streamHolders.Add(streamHolder);
            this.availableStreamIndexes.Enqueue(i);
            streamHolder.StreamHasBeenFreed += this.OnStreamIsFreeChanged;
        }
    }

    public void Release()
    {
        // Setting the flag first makes waiting and later callers return null rather than take
        // holders that are about to be closed.
        this.isReleasing = true;

        lock (this.criticalSection)
        {
            this.availableStreamIndexes.Clear();

            for (int j = 0; j < this.streamHolders.Count; j++)
            {
                this.streamHolders[j].StreamHasBeenFreed -= this.OnStreamIsFreeChanged;
                this.streamHolders[j].Close();
            }

            this.streamHolders.Clear();
        }
    }

    public void CheckUsedStream()
    {
    }

    public StreamHolders GetUnusedStreamHolder(Message synchronizationMessage)
    {
        StreamHolders streamHolder = null;

        lock (this.criticalSection)
        {
            if (this.isReleasing)
            {
                return null;
            }

            // A new holder is created only while fewer than the maximum exist; once Initialize has
            // filled the pool this branch is skipped and holders come from the queue.
            if (this.streamHolders.Count < StreamHolderMaxCount)
            {
                streamHolder = new StreamHolders(this.streamHolders.Count);
                streamHolder.StreamHasBeenFreed += this.OnStreamIsFreeChanged;
                this.streamHolders.Add(streamHolder);
            }
            else if (this.availableStreamIndexes.Count > 0)
            {
                int streamHolderIndex = this.availableStreamIndexes.Dequeue();
                streamHolder = this.streamHolders[streamHolderIndex];
            }
        }

        // When no holder was free, sleeps 1 ms at a time and takes the lock again on each pass,
        // until a freed index appears or release begins.
        while (streamHolder == null)
        {
            System.Threading.Thread.Sleep(1);
            if (this.isReleasing)
            {
                return null;
            }

            lock (this.criticalSection)
            {
                if (this.availableStreamIndexes.Count > 0)
                {
                    int streamHolderIndex = this.availableStreamIndexes.Dequeue();
                    streamHolder = this.streamHolders[streamHolderIndex];
                }
            }
        }

        // Marks the reader as used so it can later raise its freed event; the message itself is
        // not stored.
        streamHolder.AllocateTo(synchronizationMessage);

        return streamHolder;
    }

    /// <summary>
    /// Runs when a holder's reader is freed; putting the index back in the queue makes that holder
    /// available to the next request.
    /// </summary>
    private void OnStreamIsFreeChanged(object sender, EventArgs args)
    {
        StreamHolders streamHolder = sender as StreamHolders;

        lock (this.criticalSection)
        {
            this.availableStreamIndexes.Enqueue(streamHolder.Index);
        }
    }

    #endregion

    #region Nested Types

    public class StreamHolders
    {
        #region Events

        public event EventHandler StreamHasBeenFreed;

        #endregion

        #region Fields

        private readonly MemoryStream memoryStream;

        private readonly TextWriter streamWriter;

        private readonly FreeableTextReader streamReader;

        #endregion

        #region Constructors

        public StreamHolders(int index)
        {
            this.memoryStream = new MemoryStream();
            this.streamWriter = new StreamWriter(this.memoryStream);
            this.streamReader = new FreeableTextReader(new StreamReader(this.memoryStream));
            this.streamReader.HasBeenFreed += this.OnStreamHasBeenFreed;
            this.Index = index;
        }

        #endregion

        #region Selectors

        public int Index { get; private set; }

        #endregion

        #region Methodes

        public void Close()
        {
            this.streamReader.Close();
            this.streamWriter.Close();
            this.memoryStream.Close();
        }

        public void AllocateTo(Message message)
        {
            this.streamReader.SetAsUsed();
        }

        public bool IsFree()
        {
            return this.streamReader.IsFree;
        }

        /// <summary>
        /// Rewinds and truncates the shared stream before writing, which discards any earlier
        /// content.
        /// </summary>
        public TextWriter GetStreamWriter()
        {
            this.memoryStream.Seek(0, SeekOrigin.Begin);
            this.memoryStream.SetLength(0L);
            return this.streamWriter;
        }

        /// <summary>
        /// Rewinds to the start so the reader sees everything written since the last truncation;
        /// text still buffered inside the StreamWriter is not yet in the stream.
        /// </summary>
        public FreeableTextReader GetStreamReader()
        {
            this.memoryStream.Seek(0, SeekOrigin.Begin);
            return this.streamReader;
        }

        /// <summary>
        /// Re-raises the reader's freed event with the holder as sender, which the pool uses to
        /// find the holder's index.
        /// </summary>
        private void OnStreamHasBeenFreed(object sender, EventArgs args)
        {
            if (this.StreamHasBeenFreed != null)
            {
                this.StreamHasBeenFreed(this, EventArgs.Empty);
            }
        }

        #endregion
    }

    #endregion
}
