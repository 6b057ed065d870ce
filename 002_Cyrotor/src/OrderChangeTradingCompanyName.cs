/*
 * Describes a request to rename a trading company, carrying its GUID and the new name. The name is
 * written before the GUID, and Unpack reads it back in that same order. Both properties are
 * publicly settable after construction.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderChangeTradingCompanyName : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderChangeTradingCompanyName";

    public OrderChangeTradingCompanyName(int empireIndex, GameEntityGUID tradingCompanyGuid, string tradingCompanyName)
        : base(empireIndex)
    {
        this.TradingCompanyGUID = tradingCompanyGuid;
        this.TradingCompanyName = tradingCompanyName;
    }

    public override StaticString Path
    {
        get { return OrderChangeTradingCompanyName.AuthenticationPath; }
    }

    [Flow(Order.Control.Serialize)]
    public GameEntityGUID TradingCompanyGUID { get; set; }

    [Flow(Order.Control.Serialize)]
    public string TradingCompanyName { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // The name comes first on the wire, the reverse of the constructor's order; Unpack reads a
        // string and then a UInt64 to match.
        writer.Write(this.TradingCompanyName);
        writer.Write(this.TradingCompanyGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.TradingCompanyName = reader.ReadString();
        this.TradingCompanyGUID = reader.ReadUInt64();
    }
}
