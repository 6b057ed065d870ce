/*
 * Carries a definition name, a list of target entity GUIDs and one extra GUID for a node effect,
 * with no empire index. Only GUID has a public setter, and its Flow attribute combines Local and
 * Server.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderApplyNodeEffect : Cyrotor.Unity.Game.Orders.Order
{
    
    public static StaticString AuthenticationPath = "GameServer/OrderApplyNodeEffect";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public GameEntityGUID[] Targets { get; private set; }

    [Flow(Control.Local)]
    public StaticString DefinitionName { get; private set; }

    [Flow(Control.Local | Control.Server)]
    public GameEntityGUID GUID { get; set; }

    public OrderApplyNodeEffect(StaticString definitionName, GameEntityGUID[] targets)
    {
        this.Targets = targets;
        this.DefinitionName = definitionName;
    }

    /// <summary>
    /// Chains to the two-argument constructor and then sets GUID. When the shorter constructor is
    /// used instead, GUID keeps its default value, and Pack still writes that value.
    /// </summary>
    public OrderApplyNodeEffect(StaticString definitionName, GameEntityGUID[] targets, GameEntityGUID guid) : this(definitionName, targets)
    {
        this.GUID = guid;
    }

    /// <summary>
    /// GUID is written last, after the length-prefixed targets, and Unpack reads it back with
    /// ReadUInt64.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.DefinitionName);
        writer.Write(this.Targets.Length);
        for (int i = 0; i < this.Targets.Length; ++i)
        {
            writer.Write(this.Targets[i]);
        }
        writer.Write(this.GUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.DefinitionName = reader.ReadString();

        int length = reader.ReadInt32();
        this.Targets = new GameEntityGUID[length];
        for (int i = 0; i < this.Targets.Length; ++i)
        {
            this.Targets[i] = reader.ReadUInt64();
        }
        this.GUID = reader.ReadUInt64();
    }
}
