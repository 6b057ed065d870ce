/*
 * Collects AI module save data into an archive job asynchronously. SaveInArchiveAsync posts a save
 * request message to each module that accepts saves and queues the batch together with the archive
 * job. Update, called repeatedly, finds batches whose messages have all been released and writes
 * their streams into the archive. AIModuleController must be set before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;

public class AISaveRequestController
{
    #region Constants

    /// <summary>
    /// Prefix put in front of every saved file name inside the archive.
    /// </summary>
    private const string AIModulesFolderPath = "Endless Space 2/AI/";

    #endregion

    #region Fields

    private List<SaveRequest> saveRequestsWaitingToBeProcessed = new List<SaveRequest>();

    /// <summary>
    /// Scratch list reused by each save call; it is copied into the pending request and then
    /// emptied, so it holds nothing between calls.
    /// </summary>
    private List<SaveContentRequestMessage> saveRequestCacheList = new List<SaveContentRequestMessage>();

    #endregion

    #region Selectors

    public AIModuleController AIModuleController { get; set; }

    #endregion

    #region Methodes

    public void Initialize()
    {
    }

    public void Release()
    {
    }

    /// <summary>
    /// If no module accepts save requests, the queued batch has no messages and is ready on the
    /// next Update, which then only marks the AI provider as processed.
    /// </summary>
    public void SaveInArchiveAsync(IArchiveJobData archiveJobData)
    {
        if (archiveJobData == null)
        {
            throw new ArgumentNullException("archiveJob");
        }

        this.saveRequestCacheList.Clear();

        for (int i = 0; i < this.AIModuleController.AIModules.Count; i++)
        {
            ModuleProxy aiModuleProxy = this.AIModuleController.AIModules[i];

            if (!aiModuleProxy.AcceptSaveRequest)
            {
                continue;
            }

            SaveContentRequestMessage saveRequestMessage = new SaveContentRequestMessage();
            this.saveRequestCacheList.Add(saveRequestMessage);

            aiModuleProxy.PostToAI(saveRequestMessage);
        }

        // ToArray copies the messages, so clearing the scratch list afterwards leaves the request
        // intact.
        this.saveRequestsWaitingToBeProcessed.Add(new SaveRequest(archiveJobData, this.saveRequestCacheList.ToArray()));

        this.saveRequestCacheList.Clear();
    }

    public void Update()
    {
        // Ready requests are removed in place, and decrementing i keeps the element that shifts
        // into slot i from being skipped.
        for (int i = 0; i < this.saveRequestsWaitingToBeProcessed.Count; i++)
        {
            SaveRequest saveRequest = this.saveRequestsWaitingToBeProcessed[i];
            if (saveRequest.IsReadyToBeProcessed())
            {
                saveRequest.Process();
                this.saveRequestsWaitingToBeProcessed.RemoveAt(i);
                --i;
            }
        }
    }

    #endregion

    #region Nested Types

    private class SaveRequest
    {
        #region Fields

        private readonly IArchiveJobData archiveJobData;
        private SaveContentRequestMessage[] saveContentRequestMessageWaitingToBeProcessed;

        #endregion

        #region Constructors

        public SaveRequest(IArchiveJobData archiveJobData, SaveContentRequestMessage[] saveContentRequestMessages)
        {
            this.archiveJobData = archiveJobData;
            this.saveContentRequestMessageWaitingToBeProcessed = saveContentRequestMessages;
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Ready only when every message has reached the Released state; an empty batch is ready at
        /// once.
        /// </summary>
        public bool IsReadyToBeProcessed()
        {
            for (int i = 0; i < this.saveContentRequestMessageWaitingToBeProcessed.Length; i++)
            {
                if (this.saveContentRequestMessageWaitingToBeProcessed[i].State != MessageState.Released)
                {
                    return false;
                }
            }

            return true;
        }

        public void Process()
        {
            for (int i = 0; i < this.saveContentRequestMessageWaitingToBeProcessed.Length; i++)
            {
                SaveContentRequestMessage saveContentRequestMessage = this.saveContentRequestMessageWaitingToBeProcessed[i];

                // Streams and FileNames are paired by index, so file name j of a message goes with
                // stream j.
                for (int j = 0; j < saveContentRequestMessage.Streams.Length; j++)
                {
                    string fileName = saveContentRequestMessage.FileNames[j];

                    if (string.IsNullOrEmpty(fileName))
                    {
                        Cyrotor.Diagnostics.LogError("Invalid file name.");
                        continue;
                    }

                    MemoryStream stream = saveContentRequestMessage.Streams[j];

                    // Entries with an empty name or with a null or zero-length stream are logged
                    // and skipped, and the rest of the batch is still saved.
                    if (stream == null || stream.Length == 0)
                    {
                        Cyrotor.Diagnostics.LogError("Invalid stream.");
                        continue;
                    }

                    // For example, a file name 'a.bin' becomes the folder prefix followed by
                    // 'a.bin'.
                    string finalFilename = string.Format("{0}{1}", AIModulesFolderPath, fileName);
                    this.archiveJobData.AddOperation(finalFilename, stream);
                }
            }

            // Marks the AI provider as done even when some entries were skipped.
            this.archiveJobData.UpdateProcessedProviders(ArchiveJob.DataProviders.AI);
        }

        #endregion
    }

    #endregion
}
