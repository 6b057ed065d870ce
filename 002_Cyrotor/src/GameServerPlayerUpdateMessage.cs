/*
 * Tells clients about a change to one player, identified by Steam ID: a state update, a join or a
 * leave. The message also carries a type name, an empire index and a display name. Pack writes the
 * fields in a fixed order: the 64-bit ID, the action byte, the type-name string, the 32-bit empire
 * index and the name string. Unpack must read them in exactly that order.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerPlayerUpdateMessage : GameServerMessage
{
    /// <summary>
    /// Sent as a byte. None is 0, which is the value a message built with the parameterless
    /// constructor carries until Unpack runs.
    /// </summary>
    public enum PlayerAction : byte
    {
        None,
        StateUpdate,
        Joined,
        Left
    }

    public SteamID SteamIDUser
    {
        get;
        private set;
    }

    public GameServerPlayerUpdateMessage.PlayerAction Action
    {
        get;
        private set;
    }

    public string AssemblyQualifiedName
    {
        get;
        private set;
    }

    public int EmpireIndex
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public GameServerPlayerUpdateMessage() : base(GameServerMessageID.PlayerUpdate)
    {
    }

    public GameServerPlayerUpdateMessage(SteamID steamIDUser, string assemblyQualifiedName, GameServerPlayerUpdateMessage.PlayerAction action = GameServerPlayerUpdateMessage.PlayerAction.StateUpdate) : base(GameServerMessageID.PlayerUpdate)
    {
        this.SteamIDUser = steamIDUser;
        this.Action = action;
        this.AssemblyQualifiedName = assemblyQualifiedName;
        // Name starts as an empty string because BinaryWriter throws when asked to write a null
        // string.
        this.Name = string.Empty;
    }

    public GameServerPlayerUpdateMessage(SteamID steamIDUser, GameServerPlayerUpdateMessage.PlayerAction action) : base(GameServerMessageID.PlayerUpdate)
    {
        this.SteamIDUser = steamIDUser;
        this.Action = action;
        // This overload carries no type name and sends an empty string in its place. EmpireIndex
        // stays 0 unless it is set afterwards.
        this.AssemblyQualifiedName = string.Empty;
        this.Name = string.Empty;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.SteamIDUser);
        writer.Write((byte)this.Action);
        writer.Write(this.AssemblyQualifiedName);
        writer.Write(this.EmpireIndex);
        writer.Write(this.Name);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // Rebuilds the SteamID from the raw 64-bit value that Pack wrote through its ulong cast.
        this.SteamIDUser = new SteamID(reader.ReadUInt64());
        this.Action = (GameServerPlayerUpdateMessage.PlayerAction)reader.ReadByte();
        this.AssemblyQualifiedName = reader.ReadString();
        this.EmpireIndex = reader.ReadInt32();
        this.Name = reader.ReadString();
    }
}
