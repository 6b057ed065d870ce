/*
 * Tells clients to switch to a given state, sent as that state type's assembly-qualified name.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerPostStateChangeMessage : GameServerMessage
{
    public string AssemblyQualifiedName
    {
        get;
        private set;
    }

    public GameServerPostStateChangeMessage() : base(GameServerMessageID.PostStateChange)
    {
    }

    public GameServerPostStateChangeMessage(Type type) : base(GameServerMessageID.PostStateChange)
    {
        // The name is taken once, at construction. A null type throws a NullReferenceException
        // here.
        this.AssemblyQualifiedName = type.AssemblyQualifiedName;
    }

    protected override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.AssemblyQualifiedName);
    }

    protected override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.AssemblyQualifiedName = reader.ReadString();
    }
}
