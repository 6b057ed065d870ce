/*
 * Sends Message objects to one peer through a given SteamNetworking interface, and accepts or
 * closes the session with that peer. A packed message up to MaxPacketSize goes out as one pinned
 * packet. Anything larger is split into ChunkDataMessage pieces, which are sent first, followed by
 * a ChunkHeaderMessage listing their Guids that SteamNetworkingManager uses to rebuild the message
 * on receipt.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cyrotor.Unity.Steam
{
    public class SteamNetworkingProxy
    {
        public const bool RoleAuthority = true;

        /// <summary>
        /// 1,048,576 bytes. A packed message of exactly this size still goes out as a single
        /// packet.
        /// </summary>
        private const int MaxPacketSize = 1024 * 1024;
        /// <summary>
        /// Payload size per chunk, 24,576 bytes below MaxPacketSize, so each chunk takes the
        /// single-packet branch whenever its packed form stays within that limit.
        /// </summary>
        private const int MaxChunkSize = 1024000;

        /// <summary>
        /// Chunks built for the current large send; the queue is filled completely before any chunk
        /// is sent.
        /// </summary>
        private readonly Queue<ChunkDataMessage> messageQueue = new Queue<ChunkDataMessage>();

        private byte[] bytes;

        private GCHandle handle;

        public SteamNetworkingProxy(SteamNetworking steamNetworking, bool role)
        {
            this.Role = role;
            this.SteamNetworking = steamNetworking;
        }

        public bool Role { get; private set; }
       
        internal SteamNetworking SteamNetworking { get; private set; }

        public bool AcceptP2PSessionWithUser(SteamID steamIDRemote)
        {
            if (this.SteamNetworking == null)
            {
                throw new InvalidOperationException("The steam networking is null.");
            }

            return this.SteamNetworking.AcceptP2PSessionWithUser(steamIDRemote);
        }

        public void CloseP2PSessionWithUser(SteamID steamID)
        {
            this.SteamNetworking.CloseP2PSessionWithUser(steamID);
        }

        /// <summary>
        /// Returns true only if every packet was sent; in the chunk branch, result is ANDed across
        /// all chunk sends and the header. The recursive chunk sends reuse the bytes and handle
        /// fields, which is why every chunk payload is copied out before the first one is sent.
        /// </summary>
        public bool SendP2PMessage(SteamID steamIDRemote, Message message, SteamNetworking.EP2PSend sendMode = SteamNetworking.EP2PSend.k_EP2PSendReliable)
        {
            if (this.SteamNetworking == null)
            {
                throw new InvalidOperationException("The steam networking is null.");
            }

            bool result = false;
            this.handle = default(GCHandle);
            this.bytes = message.Pack();

            if (this.bytes.Length <= MaxPacketSize)
            {
                try
                {
                    this.handle = GCHandle.Alloc(this.bytes, GCHandleType.Pinned);
                    result = this.SteamNetworking.SendP2PPacket(steamIDRemote, this.handle.AddrOfPinnedObject(), (uint)this.bytes.Length, sendMode);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    this.handle.Free();
                }
            }
            else
            {
                var header = new ChunkHeaderMessage(message.ID, this.bytes.Length);
                var p = 0;
                var c = 0;
                // c limits the split to 1001 chunks. For a 2,500,000-byte message, the loop cuts
                // chunks of 1024000, 1024000 and 452000 bytes.
                while (p < this.bytes.Length && c++ <= 1000)
                {
                    var size = this.bytes.Length - p;
                    if (size > MaxChunkSize)
                    {
                        size = MaxChunkSize;
                    }

                    var chunk = new ChunkDataMessage(size);
                    Array.Copy(this.bytes, p, chunk.Binary, 0, size);

                    this.messageQueue.Enqueue(chunk);
                    header.ChunkGuids.Add(chunk.Guid);
                    p += size;
                }

                result = true;
                while (this.messageQueue.Count > 0)
                {
                    var chunk = this.messageQueue.Dequeue();
                    Diagnostics.Log(Diagnostics.Flags.Network, "[Chunk] SEND> " + chunk);
                    result &= this.SendP2PMessage(steamIDRemote, chunk, sendMode);
                }

                Diagnostics.Log(Diagnostics.Flags.Network, "[Chunk] SEND> " + header);
                // The header goes last, so all of its chunks are already pending when the receiver
                // tries to rebuild the message.
                result &= this.SendP2PMessage(steamIDRemote, header, sendMode);
            }

            return result;
        }
    }
}
