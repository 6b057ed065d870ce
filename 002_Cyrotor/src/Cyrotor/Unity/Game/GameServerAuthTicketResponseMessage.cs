/*
 * Reports a Steam auth ticket verdict to a client together with the server's Steam ID. Pack writes
 * the ID as a 64-bit value, using 0 when SteamIDServer is null, then the response as a 32-bit
 * integer. Unpack reads them in the same order and always builds a new SteamID, so a null ID
 * arrives as a SteamID of 0.
 */
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Game
{
    using System.Runtime.CompilerServices;
    using Cyrotor.Interop.Steamworks;

    public class GameServerAuthTicketResponseMessage : GameServerMessage
    {
        public GameServerAuthTicketResponseMessage()
            :
            base(GameServerMessageID.AuthTicketResponse)
        {
        }

        public GameServerAuthTicketResponseMessage(SteamID steamIDServer, EAuthSessionResponse response)
            : base(GameServerMessageID.AuthTicketResponse)
        {
            this.Response = response;
            this.SteamIDServer = steamIDServer;
        }

        public SteamID SteamIDServer { get; private set; }

        public EAuthSessionResponse Response { get; set; }

        protected override void Pack(BinaryWriter writer)
        {
            base.Pack(writer);

            writer.Write(SteamIDServer != null ? (ulong) SteamIDServer : 0ul);
            writer.Write((int)this.Response);
        }

        protected override void Unpack(BinaryReader reader)
        {
            base.Unpack(reader);

            this.SteamIDServer = new SteamID(reader.ReadUInt64());
            this.Response = (EAuthSessionResponse)reader.ReadInt32();
        }
    }
}
