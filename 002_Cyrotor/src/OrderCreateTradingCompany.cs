/*
 * Builds an order that founds a trading company with its headquarters at a given node. Only the
 * node position comes from the constructor; the definition name and both GUIDs are set through
 * setters. Pack writes the company GUID, definition name, headquarters GUID and node index after
 * the base data, and Unpack reads them in that sequence.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class OrderCreateTradingCompany : Order
{
	public OrderCreateTradingCompany(int empireIndex, NodePosition nodePosition) : base(empireIndex)
	{
		this.TradingCompanyHeadquartersNodePosition = nodePosition;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTradingCompany.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public NodePosition TradingCompanyHeadquartersNodePosition { get; set; }

	[Flow(Order.Control.CatastrophicSession)]
	public string TradingCompanyDefinitionName { get; set; }

	[Flow(Order.Control.Information | Order.Control.CatastrophicSession)]
	public GameEntityGUID TradingCompanyGUID { get; set; }

	[Flow(Order.Control.Information | Order.Control.CatastrophicSession)]
	public GameEntityGUID TradingCompanyHeadquartersGUID { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.TradingCompanyGUID);
		writer.Write(this.TradingCompanyDefinitionName);
		writer.Write((ulong)this.TradingCompanyHeadquartersGUID);
		// Only the node index is stored. Unpack reads it back with ReadInt16 and casts it to
		// NodePosition, so the width written here has to match that read.
		writer.Write(this.TradingCompanyHeadquartersNodePosition.NodeIndex);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.TradingCompanyGUID = reader.ReadUInt64();
		this.TradingCompanyDefinitionName = reader.ReadString();
		this.TradingCompanyHeadquartersGUID = reader.ReadUInt64();
		this.TradingCompanyHeadquartersNodePosition = (NodePosition)reader.ReadInt16();
	}

	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderCreateTradingCompany";
}
