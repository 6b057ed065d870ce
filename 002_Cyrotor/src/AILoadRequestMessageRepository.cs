/*
 * Answers AI requests to load serialized content, by reading it from the archive that the current
 * save was loaded from. For each batch, the archive named by the save descriptor's SourceFileName
 * is opened once. Each message is first tried under its FileName, then under its FileNameFallback,
 * inside the AI folder, and any stream found is attached to the message. The archive is closed
 * before senders are notified in a second pass. With no descriptor, no source file or a missing
 * file, every message is still marked processed, but no Stream is set.
 */
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.AI.Common.Pooling;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using System.IO;

public class AILoadRequestMessageRepository : AIMessageRepository<LoadContentRequestMessage>
{
    /// <summary>
    /// Joined to the requested name without a separator, so a FileName of "x.bin" is looked up as
    /// this prefix followed by "x.bin".
    /// </summary>
    private const string AIModulesFolderPath = "Endless Space 2/AI/";

    #region Methods

    protected override void TreatMessages(List<AIMessageHolder<LoadContentRequestMessage>> messageToTreat)
    {
        base.TreatMessages(messageToTreat);

        // An empty batch returns before the serialization service is looked up or any archive is
        // opened.
        if (messageToTreat.Count <= 0)
            return;

        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();

        Archive archive = null;
        // A null descriptor or a null SourceFileName leaves archive null, so the messages below
        // get no stream.
        string sourceFileName = gameSerializationService.GameSaveDescriptor != null ? gameSerializationService.GameSaveDescriptor.SourceFileName : null;
        if (sourceFileName != null)
        {
            if (File.Exists(sourceFileName) == false)
            {
                global::Cyrotor.Diagnostics.LogError("Invalid archive file path, the archive source file '{0}' must exists.", sourceFileName);
            }
            else
            {
                Diagnostics.Log(Diagnostics.Flags.AI, "Open archive {0}", sourceFileName);
                archive = Archive.Open(sourceFileName, ArchiveMode.ReadOnly);
            }
        }

        for (int i = 0; i < messageToTreat.Count; i++)
        {
            AIMessageHolder<LoadContentRequestMessage> loadContentRequestMessage = messageToTreat[i];
            loadContentRequestMessage.Message.Process();

            if (archive != null)
            {
                MemoryStream fileStream;
                // The fallback name is tried only when the primary name is not found. If both are
                // missing, Stream is left untouched.
                if (this.TryGetStream(loadContentRequestMessage.Message.FileName, archive, out fileStream))
                {
                    Diagnostics.Log(Diagnostics.Flags.AI, "Get ai serialization file from archive: '{0}'.", loadContentRequestMessage.Message.FileName);
                    loadContentRequestMessage.Message.Stream = fileStream;
                }
                else if (this.TryGetStream(loadContentRequestMessage.Message.FileNameFallback, archive, out fileStream))
                {
                    Diagnostics.Log(Diagnostics.Flags.AI, "Get ai fallback serialization file from archive: '{0}'.", loadContentRequestMessage.Message.FileNameFallback);
                    loadContentRequestMessage.Message.Stream = fileStream;
                }
            }

            // Processed is called for every message, whether or not a stream was found.
            loadContentRequestMessage.Message.Processed();
        }

        if (archive != null)
        {
            Diagnostics.Log(Diagnostics.Flags.AI, "Close archive {0}", sourceFileName);
            archive.Dispose();
        }

        // Senders are notified only after every message is processed and the archive has been
        // disposed. Each slot is then cleared.
        for (int i = 0; i < messageToTreat.Count; i++)
        {
            AIMessageHolder<LoadContentRequestMessage> loadContentRequestMessage = messageToTreat[i];
            loadContentRequestMessage.Sender.OnMessageProcessed(loadContentRequestMessage.Message);
            messageToTreat[i] = default(AIMessageHolder<LoadContentRequestMessage>);
        }
    }

    /// <summary>
    /// Prefixes fileName with AIModulesFolderPath and looks the result up in the archive. It
    /// returns false when the archive has no such entry.
    /// </summary>
    private bool TryGetStream(string fileName, Archive archive, out MemoryStream stream)
    {
        string filePath = string.Format("{0}{1}", AIModulesFolderPath, fileName);
        return archive.TryGet(filePath, out stream);
    }

    #endregion
}
