/*
 * Carries a descriptor name, a list of target entity GUIDs and a Remove flag, with no empire
 * index. They are written as the name, the length-prefixed targets, then the flag.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderApplyDescriptor : Cyrotor.Unity.Game.Orders.Order
{
    
    public static StaticString AuthenticationPath = "GameServer/OrderApplyDescriptor";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Server)]
    public GameEntityGUID[] Targets { get; private set; }

    [Flow(Control.Server)]
    public StaticString DescriptorName { get; private set; }

    [Flow(Control.Server)]
    public bool Remove { get; private set; }

    public OrderApplyDescriptor(StaticString descriptorName, GameEntityGUID[] targets, bool remove)
    {
        this.Targets = targets;
        this.DescriptorName = descriptorName;
        this.Remove = remove;
    }

    /// <summary>
    /// The flag comes after the variable-length target list, so Unpack reaches it only after
    /// reading exactly Targets.Length GUIDs. For three targets, that is 4 + 3 × 8 = 28 bytes
    /// between the name and the flag.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.DescriptorName);
        writer.Write(this.Targets.Length);
        for (int i = 0; i < this.Targets.Length; ++i)
        {
            writer.Write(this.Targets[i]);
        }
        writer.Write(this.Remove);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.DescriptorName = reader.ReadString();

        int length = reader.ReadInt32();
        this.Targets = new GameEntityGUID[length];
        for (int i = 0; i < this.Targets.Length; ++i)
        {
            this.Targets[i] = reader.ReadUInt64();
        }

        this.Remove = reader.ReadBoolean();
    }
}
