/*
 * Receives peer-to-peer packets from both the client and the game-server networking interfaces on
 * every FixedUpdate. Each packet becomes an instance of the Message subclass registered for its
 * leading two-byte ID, and MessageReceived or GameServerMessageReceived is raised with the sender.
 * A class must be registered before its messages can be read; a packet whose ID has no registered
 * class is dropped without a log. Large messages arrive as ChunkDataMessage packets, which wait in
 * pendingDataMessage until a ChunkHeaderMessage lists their Guids; they are then joined and
 * unpacked as the inner type. Both interfaces share one pinned receive buffer, which grows when a
 * larger packet arrives and is released in OnDestroy.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace Cyrotor.Unity.Steam
{
    public class SteamNetworkingManager : Manager, ISteamNetworkingService
    {
        /// <summary>
        /// Starting size of the receive buffer in bytes. The buffer grows past this when a larger
        /// packet arrives and never shrinks afterwards.
        /// </summary>
        internal const uint ReceiveMessagesDefaultBufferSize = 1024;

        /// <summary>
        /// Chunk payloads that have arrived but have not yet been claimed by a header. Entries
        /// leave this list only when a header that lists them is rebuilt successfully.
        /// </summary>
        private readonly List<ChunkDataMessage> pendingDataMessage = new List<ChunkDataMessage>();
        /// <summary>
        /// ReadP2PPacket is given the pinned handle rather than the array, so this buffer and
        /// receiveMessagesBufferHandle must always be replaced together.
        /// </summary>
        private byte[] receiveMessagesBuffer;
        private GCHandle receiveMessagesBufferHandle;
        /// <summary>
        /// Maps a message ID to the class instantiated for it. Each ID has at most one class, and
        /// ID zero is refused.
        /// </summary>
        private Dictionary<int, Type> registeredMessageClassesByMessageIDs = new Dictionary<int, Type>();
        /// <summary>
        /// Sender of the most recent packet read; each ReadP2PPacket call overwrites it.
        /// </summary>
        private SteamID steamIDRemote;

        /// <summary>
        /// The pinned allocation made here is released by the Free in OnDestroy.
        /// </summary>
        public SteamNetworkingManager()
        {
            this.receiveMessagesBuffer = new byte[ReceiveMessagesDefaultBufferSize];
            this.receiveMessagesBufferHandle = GCHandle.Alloc(this.receiveMessagesBuffer, GCHandleType.Pinned);
        }

        public event EventHandler<SteamNetworkingMessageReceivedEventArgs> MessageReceived;

        public event EventHandler<SteamNetworkingMessageReceivedEventArgs> GameServerMessageReceived;

        protected ISteamService SteamService { get; private set; }

        protected ISteamServerService SteamServerService { get; private set; }

        protected SteamNetworking SteamNetworking { get; private set; }

        protected SteamNetworking SteamGameServerNetworking { get; private set; }

        /// <summary>
        /// Waits for ISteamService and then ISteamServerService and captures both networking
        /// interfaces. Only after that does it publish itself as ISteamNetworkingService, so
        /// consumers never see it before the chunk message classes are registered.
        /// </summary>
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            this.SetLastError(0, "Waiting for service dependencies...");
            yield return BindService<ISteamService>((ISteamService service) => this.SteamService = service);

            yield return this.BindService<ISteamServerService>((ISteamServerService service) => this.SteamServerService = service);

            this.SteamNetworking = SteamAPI.SteamNetworking;
            this.SteamGameServerNetworking = SteamAPI.SteamGameServerNetworking;

            // Register messages for ChunkHeaderMessage and ChunkDataMessage.
            this.RegisterMessageClass<ChunkHeaderMessage>();
            this.RegisterMessageClass<ChunkDataMessage>();

            Services.AddService<ISteamNetworkingService>(this);
        }

        public void RegisterMessageClass<T>() where T : Message, new()
        {
            this.RegisterMessageClass(typeof(T));
        }

        public void UnregisterMessageClass<T>() where T : Message, new()
        {
            this.UnregisterMessageClass(typeof(T));
        }

        /// <summary>
        /// Drains every waiting packet from each interface once per fixed step. The game-server
        /// pass reads the SteamAPI properties directly instead of the cached
        /// SteamGameServerNetworking, so it runs only while a game server exists at that moment.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (this.SteamNetworking != null)
            {
                ReceiveMessages(this.SteamNetworking, this.MessageReceived);
            }

            if (SteamAPI.SteamGameServer != null && SteamAPI.SteamGameServerNetworking != null)
            {
                ReceiveMessages(SteamAPI.SteamGameServerNetworking, this.GameServerMessageReceived);
            }
        }

        /// <summary>
        /// Releases the pin on whichever buffer is current. The handle is not allocated again
        /// afterwards, so ReceiveMessages must not run after this.
        /// </summary>
        protected override void OnDestroy()
        {
            this.receiveMessagesBufferHandle.Free();

            base.OnDestroy();
        }

        /// <summary>
        /// Packets shorter than the two-byte ID are dropped. The callback is raised only when
        /// TranslateMessage yields a complete message, so chunk pieces and failed rebuilds produce
        /// no event. bytes is the shared receive buffer, which can be longer than length; only
        /// length is checked here.
        /// </summary>
        private void ProcessMessage(ref byte[] bytes, uint length, SteamID steamIDRemote, EventHandler<SteamNetworkingMessageReceivedEventArgs> callback)
        {
            if (length < 2)
            {
                // Received a packet without any data, ignoring.
                return;
            }

            Message message;
            if (this.TranslateMessage(ref bytes, out message) && callback != null)
            {
                callback(this, new SteamNetworkingMessageReceivedEventArgs(message, steamIDRemote));
            }
        }

        /// <summary>
        /// length goes into IsP2PPacketAvailable as the current buffer size and comes back as the
        /// size of the waiting packet. For example, with the 1024-byte buffer and a 3000-byte
        /// packet waiting, the buffer is unpinned, replaced by a 3000-byte array and pinned again
        /// before the read. A failed read ends the loop for this frame, and any remaining packets
        /// are tried on the next FixedUpdate.
        /// </summary>
        private void ReceiveMessages(SteamNetworking steamNetworking, EventHandler<SteamNetworkingMessageReceivedEventArgs> callback)
        {
            uint length = (uint)this.receiveMessagesBuffer.Length;
            while (steamNetworking.IsP2PPacketAvailable(ref length, 0))
            {
                if (this.receiveMessagesBuffer.Length < length)
                {
                    // Match the buffer size to the message size.
                    this.receiveMessagesBufferHandle.Free();
                    this.receiveMessagesBuffer = new byte[length];
                    this.receiveMessagesBufferHandle = GCHandle.Alloc(this.receiveMessagesBuffer, GCHandleType.Pinned);
                }

                // The read writes the actual byte count back into length and the sender into
                // steamIDRemote.
                if (steamNetworking.ReadP2PPacket(ref this.receiveMessagesBufferHandle, (uint)this.receiveMessagesBuffer.Length, out length, out this.steamIDRemote, 0))
                {
                    this.ProcessMessage(ref this.receiveMessagesBuffer, length, this.steamIDRemote, callback);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Creates one instance through the parameterless constructor to learn the class's ID.
        /// Registering the same class again does nothing. The ArgumentExceptions for ID zero, or
        /// for an ID already held by another class, are raised inside the try, so, like a failing
        /// constructor, they are logged by the catch and never reach the caller; only a null
        /// argument throws out. Types not derived from Message are skipped without any log.
        /// </summary>
        private void RegisterMessageClass(Type messageClass)
        {
            if (messageClass == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                if (messageClass.IsSubclassOf(typeof(Message)))
                {
                    Message messageInstance = Activator.CreateInstance(messageClass) as Message;
                    if (messageInstance != null)
                    {
                        if (messageInstance.ID == 0)
                        {
                            throw new ArgumentException("Cannot register a message class when the message id is left at zero.");
                        }

                        if (registeredMessageClassesByMessageIDs.ContainsKey(messageInstance.ID))
                        {
                            if (registeredMessageClassesByMessageIDs[messageInstance.ID] != messageClass)
                            {
                                throw new ArgumentException(string.Format("Cannot register a message class when a different message class ('{0}') is already registered for the same message id ({1}).", registeredMessageClassesByMessageIDs[messageInstance.ID].ToString(), messageInstance.ID));
                            }
                        }
                        else
                        {
                            registeredMessageClassesByMessageIDs.Add(messageInstance.ID, messageClass);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.LogError("Exception caught: {0}", e.Message);
            }
        }

        /// <summary>
        /// The first two bytes hold the ID in network byte order. For example, bytes 0x01 0x02 read
        /// as 258 after NetworkToHostOrder on a little-endian host. The whole buffer is passed to
        /// Unpack. A ChunkDataMessage is parked and reported as not ready, a ChunkHeaderMessage is
        /// replaced by the rebuilt inner message, and any other message is returned as it is.
        /// </summary>
        private bool TranslateMessage(ref byte[] bytes, out Message message)
        {
            // Determine the type of message received.
            short messageID = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, 0));
            Type messageClass;
            if (this.registeredMessageClassesByMessageIDs.TryGetValue(messageID, out messageClass))
            {
                // Convert the incoming bytes to the message object.
                message = Activator.CreateInstance(messageClass) as Message;
                if (message != null)
                {
                    message.Unpack(bytes);

                    {
                        var chunk = message as ChunkDataMessage;
                        if (chunk != null)
                        {
                            this.pendingDataMessage.Add(chunk);
                            return false;
                        }
                    }

                    {
                        var header = message as ChunkHeaderMessage;
                        if (header != null)
                        {
                            Message fullMessage = this.RebuildMessageFromChunks(header);
                            message = fullMessage;
                            return fullMessage != null;
                        }
                    }

                    return true;
                }
            }

            message = null;
            return false;
        }

        /// <summary>
        /// Looks up each Guid from the header in pendingDataMessage in header order, so the order
        /// in which chunks arrive does not matter, only that all of them arrive before the header.
        /// A missing or empty chunk, a negative announced length, or a sum that differs from that
        /// length returns null and leaves every pending chunk in place. For example, chunks of
        /// 1024000, 1024000 and 452000 bytes must sum to a header Length of 2500000, and they are
        /// copied back to back at offsets 0, 1024000 and 2048000.
        /// </summary>
        private Message RebuildMessageFromChunks(ChunkHeaderMessage headerMessage)
        {
            Diagnostics.Log(Diagnostics.Flags.Network, "[Chunk] REBUILD> " + headerMessage);
            Type messageType;
            if (this.registeredMessageClassesByMessageIDs.TryGetValue(headerMessage.InnerMessageType, out messageType))
            {
                var fullMessage = Activator.CreateInstance(messageType) as Message;
                if (fullMessage != null)
                {
                    int currentPosition = 0;
                    long totalLength = 0;
                    var chunks = new List<ChunkDataMessage>(headerMessage.ChunkGuids.Count);

                    for (int chunkGuidIndex = 0; chunkGuidIndex < headerMessage.ChunkGuids.Count; ++chunkGuidIndex)
                    {
                        var chunk = this.pendingDataMessage.Find(match => match.Guid == headerMessage.ChunkGuids[chunkGuidIndex]);
                        if (chunk == null)
                        {
                            Diagnostics.LogError(Diagnostics.Flags.Network, "Missing chunk {0} . Cannot rebuild the original massage.", headerMessage.ChunkGuids[chunkGuidIndex]);
                            return null;
                        }

                        if (chunk.Binary == null)
                        {
                            Diagnostics.LogError(Diagnostics.Flags.Network, "Empty chunk {0} . Cannot rebuild the original massage.", headerMessage.ChunkGuids[chunkGuidIndex]);
                            return null;
                        }

                        chunks.Add(chunk);
                        totalLength += chunk.Binary.Length;
                    }

                    if (headerMessage.Length < 0 || totalLength != headerMessage.Length)
                    {
                        Diagnostics.LogError(Diagnostics.Flags.Network, "Chunk sizes ({0}) do not match the announced length ({1}). Cannot rebuild the original massage.", totalLength, headerMessage.Length);
                        return null;
                    }

                    // Copying waits until the total has been checked, so data is filled exactly
                    // and no Array.Copy can run past its end.
                    var data = new byte[headerMessage.Length];

                    foreach (var chunk in chunks)
                    {
                        Diagnostics.Log(Diagnostics.Flags.Network, "[Chunk] REBUILD> " + chunk);

                        Array.Copy(chunk.Binary, 0, data, currentPosition, chunk.Binary.Length);
                        // Chunks are removed only here, after validation, so a failed rebuild
                        // never uses them up.
                        this.pendingDataMessage.Remove(chunk);
                        currentPosition += chunk.Binary.Length;
                    }

                    fullMessage.Unpack(data);
                    return fullMessage;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike registration, exceptions from the constructor propagate to the caller. The entry
        /// for the class's ID is removed whichever class is registered under it.
        /// </summary>
        private void UnregisterMessageClass(Type messageClass)
        {
            if (messageClass == null)
            {
                throw new ArgumentNullException();
            }

            var messageInstance = Activator.CreateInstance(messageClass) as Message;
            if (messageInstance != null)
            {
                this.registeredMessageClassesByMessageIDs.Remove(messageInstance.ID);
            }
        }
    }
}
