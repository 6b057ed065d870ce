/*
 * Asks the server to apply a named quest effect for a quest instance and an entity GUID, together
 * with a polymorphic QuestEffectContext. Pack records the context's concrete type name ahead of
 * its data, so that Unpack can recreate the right subclass.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

public class OrderApplyQuestEffect : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderApplyQuestEffect";

    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Server)]
    public StaticString EffectName { get; private set; }

    [Flow(Control.Server)]
    public QuestEffectContext Context { get; private set; }

    [Flow(Control.Server)]
    public GameEntityGUID GUID { get; private set; }

    [Flow(Control.Server)]
    public ulong QuestInstanceId { get; private set; }

    
    public OrderApplyQuestEffect(GameEntityGUID guid, ulong questInstanceId, StaticString effectName, QuestEffectContext context)
    {
        this.EffectName = effectName;
        this.Context = context;
        this.GUID = guid;
        this.QuestInstanceId = questInstanceId;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.EffectName);
        writer.Write(this.GUID);
        writer.Write(this.QuestInstanceId);
        writer.Write(this.Context.GetType().FullName);
        this.Context.Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EffectName = reader.ReadString();
        this.GUID = reader.ReadUInt64();
        this.QuestInstanceId = reader.ReadUInt64();

        // Type.GetType with a bare full name finds types only in the calling assembly or the core
        // library; for any other name it returns null.
        string typeName = reader.ReadString();
        Type contextType = Type.GetType(typeName);
        // Context is replaced only when the name resolves to a concrete QuestEffectContext
        // subtype. Otherwise Context keeps its current value and the context data is not read.
        if (contextType != null && typeof(QuestEffectContext).IsAssignableFrom(contextType) && !contextType.IsAbstract)
        {
            // The instance is allocated without running any constructor, so all its fields hold
            // their default values until its Unpack fills them.
            QuestEffectContext questEffectContext = FormatterServices.GetUninitializedObject(contextType) as QuestEffectContext;
            questEffectContext.Unpack(reader);
            this.Context = questEffectContext;
        }
    }
}
