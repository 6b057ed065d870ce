/*
 * Batches visibility changes into one server order, each naming an entity GUID, an empire index
 * and a visibility layer. Pack writes the operation count, then each operation as GUID, empire
 * index and a one-byte layer. Unpack reads them back in that order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateVisibility : Cyrotor.Unity.Game.Orders.Order
{
    public static new StaticString AuthenticationPath = "GameServer/OrderUpdateVisibility";

    [Cyrotor.Extensions.ObjectExtension.DumpableStruct]
    public struct VisibilityOperation
    {
        public GameEntityGUID GUID;
        public int EmpireIndex;
        public EntityVisibility.Layer Layer;

        public VisibilityOperation(GameEntityGUID guid, int empireIndex, EntityVisibility.Layer layer)
        {
            this.GUID = guid;
            this.EmpireIndex = empireIndex;
            this.Layer = layer;
        }
    }

    public OrderUpdateVisibility()
    {
        this.Operations = new List<VisibilityOperation>();
    }

    public override StaticString Path
    {
        get { return OrderUpdateVisibility.AuthenticationPath; }
    }

    public List<VisibilityOperation> Operations { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Operations.Count);
        for (int i = 0; i < this.Operations.Count; i++)
        {
            VisibilityOperation operation = this.Operations[i];
            writer.Write((ulong)operation.GUID);
            writer.Write(operation.EmpireIndex);
            // The layer is stored in a single byte, so only layer values from 0 to 255 survive the
            // round trip.
            writer.Write((byte)operation.Layer);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        int operationCount = reader.ReadInt32();
        // Unpack appends to the existing list rather than replacing it. A new list, sized to the
        // incoming count, is made only when none exists.
        if (this.Operations == null)
        {
            this.Operations = new List<VisibilityOperation>(operationCount);
        }
        for (int i = 0; i < operationCount; i++)
        {
            // C# evaluates arguments left to right, so the reads run in the same order as the
            // writes: GUID, then index, then layer.
            this.Operations.Add(new VisibilityOperation((GameEntityGUID)reader.ReadUInt64(), reader.ReadInt32(), (EntityVisibility.Layer)reader.ReadByte()));
        }
    }

    public override string ToString()
    {
        return string.Format("{0}", base.ToString());
    }
}
