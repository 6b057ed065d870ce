/*
 * Requests the MakeACoup senator interaction against one senator for an empire, on the
 * DepartmentOfDomesticAffairs path. The layout is the target GUID, then a count of rebellion star
 * systems and their GUIDs; Pack writes them and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderExecuteSenatorInteraction_MakeACoup : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfDomesticAffairs/OrderExecuteSenatorInteraction_MakeACoup");

    public static StaticString SenatorInteractionName = new StaticString("SenatorInteractionMakeACoup");

    public OrderExecuteSenatorInteraction_MakeACoup(int empireIndex, GameEntityGUID targetedSenator)
        : base(empireIndex)
    {
        this.TargetedSenator = targetedSenator;
        // The empty array lets Pack read Length before any rebellion systems are assigned; the
        // list must be non-null when packing.
        this.RebellionStarSystemsGUID = new GameEntityGUID[0];
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.Server)]
    public GameEntityGUID TargetedSenator { get; private set; }

    [Flow(Order.Control.DataBase)]
    public GameEntityGUID[] RebellionStarSystemsGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.TargetedSenator);
        // Each system costs 8 bytes after the 4-byte count, so one system makes the payload 8 + 4
        // + 8 = 20 bytes after the base data.
        writer.Write(this.RebellionStarSystemsGUID.Length);
        for (int i = 0; i < this.RebellionStarSystemsGUID.Length; i++)
        {
            writer.Write((ulong)this.RebellionStarSystemsGUID[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.TargetedSenator = (GameEntityGUID)reader.ReadUInt64();

        this.RebellionStarSystemsGUID = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < this.RebellionStarSystemsGUID.Length; i++)
        {
            this.RebellionStarSystemsGUID[i] = (GameEntityGUID)reader.ReadUInt64();
        }
    }
}
