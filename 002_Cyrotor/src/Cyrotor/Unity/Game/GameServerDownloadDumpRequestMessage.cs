/*
 * Requests a dump download for a turn and a tag. Pack writes the turn as a 16-bit integer, so only
 * turns from -32768 to 32767 survive the round trip, then writes the tag as a length-prefixed
 * string. Unpack reads both back in that order.
 */
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Game
{
    using System;
    using System.Runtime.CompilerServices;

    public class GameServerDownloadDumpRequestMessage : GameServerMessage
    {
        public GameServerDownloadDumpRequestMessage() :
            base(GameServerMessageID.DownloadDumpRequest)
        {
        }

        public GameServerDownloadDumpRequestMessage(int turn, string tag)
            : base(GameServerMessageID.DownloadDumpRequest)
        {
            this.Turn = turn;
            this.Tag = tag;
        }

        public int Turn { get; private set; }

        public string Tag { get; private set; }

        protected override void Pack(BinaryWriter writer)
        {
            base.Pack(writer);

            writer.Write((Int16)this.Turn);
            writer.Write(this.Tag);
        }

        protected override void Unpack(BinaryReader reader)
        {
            base.Unpack(reader);

            this.Turn = reader.ReadInt16();
            this.Tag = reader.ReadString();
        }
    }
}
