/*
 * Tells a client whether its connection is still pending, sent as one boolean after the base
 * message fields.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerInitiateConnectionResponseMessage : GameServerMessage
{
    public bool PendingConnection
    {
        get;
        private set;
    }

    public GameServerInitiateConnectionResponseMessage() : base(GameServerMessageID.InitiateConnectionResponse)
    {
    }

    public GameServerInitiateConnectionResponseMessage(bool pendingConnection) : base(GameServerMessageID.InitiateConnectionResponse)
    {
        this.PendingConnection = pendingConnection;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // BinaryWriter writes the boolean as a single byte, and Unpack reads it back from that
        // same position.
        writer.Write(this.PendingConnection);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.PendingConnection = reader.ReadBoolean();
    }
}
