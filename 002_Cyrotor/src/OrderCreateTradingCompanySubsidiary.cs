/*
 * Builds an order that creates a subsidiary tied to a trading company structure at a node. The
 * node position comes from the constructor and the structure GUID comes through its setter. Pack
 * writes the GUID and the node index after the base data, and Unpack reads them in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class OrderCreateTradingCompanySubsidiary : Order
{
	public OrderCreateTradingCompanySubsidiary(int empireIndex, NodePosition tradingCompanyStructureNodePosition) : base(empireIndex)
	{
		this.TradingCompanyStructureNodePosition = tradingCompanyStructureNodePosition;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTradingCompanySubsidiary.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public NodePosition TradingCompanyStructureNodePosition { get; set; }

	[Flow(Order.Control.Information | Order.Control.CatastrophicSession)]
	public GameEntityGUID TradingCompanyStructureGUID { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.TradingCompanyStructureGUID);
		// Unpack reads this index with ReadInt16 and casts it back to NodePosition, so both sides
		// depend on the same width.
		writer.Write(this.TradingCompanyStructureNodePosition.NodeIndex);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.TradingCompanyStructureGUID = reader.ReadUInt64();
		this.TradingCompanyStructureNodePosition = (NodePosition)reader.ReadInt16();
	}

	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderCreateTradingCompanySubsidiary";
}
