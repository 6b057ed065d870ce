/*
 * Asks to buy out a named improvement for a trading company entity and carries back stock amounts
 * per resource. The constructor fills only the inputs, and ResourceStocks is an output. Pack
 * writes the company GUID, the improvement name, then a stock count and name/amount pairs. Unpack
 * reads the same sequence and rebuilds each ConstructionResourceStock from its pair.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBuyoutTradingCompanyImprovement : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderBuyoutTradingCompanyImprovement";

	public OrderBuyoutTradingCompanyImprovement(int empireIndex, GameEntityGUID tradingCompanyGuid, string tradingCompanyImprovementDefinitionName)
		: base(empireIndex)
	{
		TradingCompanyGUID = tradingCompanyGuid;
		this.TradingCompanyImprovementDefinitionName = tradingCompanyImprovementDefinitionName;
	}

	private OrderBuyoutTradingCompanyImprovement(int empireIndex, ulong tradingCompanyGuid, string tradingCompanyImprovementDefinitionName)
		: this(empireIndex, (GameEntityGUID)tradingCompanyGuid, tradingCompanyImprovementDefinitionName)
	{
	}

	public override StaticString Path
	{
        get { return OrderBuyoutTradingCompanyImprovement.AuthenticationPath; }
	}

	[Flow(Control.Output)]
	public ConstructionResourceStock[] ResourceStocks { get; set; }

	[Flow(Control.Input)]
	public GameEntityGUID TradingCompanyGUID { get; protected set; }

	[Flow(Control.Input)]
	public string TradingCompanyImprovementDefinitionName { get; protected set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)TradingCompanyGUID);
		// BinaryWriter.Write(string) throws on null, so the improvement name must be set before
		// packing.
		writer.Write(TradingCompanyImprovementDefinitionName);
		// A null stock array is sent as a zero count and comes back as an empty array, not null.
		if (ResourceStocks == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(ResourceStocks.Length);
			for (int i = 0; i < ResourceStocks.Length; i++)
			{
				// Only PropertyName and Stock are written. For example, one property with a stock
				// of 12.5 is written as that name and then 12.5, which Unpack reads back as a
				// float.
				writer.Write((string)ResourceStocks[i].PropertyName);
				writer.Write(ResourceStocks[i].Stock);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		TradingCompanyGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TradingCompanyImprovementDefinitionName = reader.ReadString();
		int countStockPropertyNames = reader.ReadInt32();
		// The array is sized from the count read, so a zero count gives an empty array.
		ResourceStocks = new ConstructionResourceStock[countStockPropertyNames];
		for (int i = 0; i < ResourceStocks.Length; i++)
		{
			string stockPropertyName = reader.ReadString();
			float stock = reader.ReadSingle();
            ResourceStocks[i] = new ConstructionResourceStock(stockPropertyName, stock);
		}
	}
}
