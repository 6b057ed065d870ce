/*
 * Asks to buy a quantity of a tradable, identified by its UID, with a named currency, optionally
 * at a node position. Every constructor chains to the four-argument one, which sets NodePosition
 * to Invalid. The others then overwrite it when a position is given, or when a node index other
 * than -1 is given. Price, PriceShareForOwner and GeneratedGUID are outputs with public setters.
 * Pack and Unpack carry them ahead of the inputs: price, owner share, quantity, UID, currency,
 * generated GUID, node position.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;


public class OrderBuyoutTradable : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderBuyoutTradable";

    public OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, StaticString currencyName, NodePosition nodePosition)
		: this(empireIndex, tradableUID, quantity, currencyName)
	{
		// This runs after the chained constructor, so it replaces the Invalid position set there.
		this.NodePosition = nodePosition;
	}

    public OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, StaticString currencyName)
		: base(empireIndex)
	{
        Quantity = quantity;
        TradableUID = tradableUID;
        CurrencyName = currencyName;
		this.NodePosition = global::NodePosition.Invalid;
	}

	private OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, string currencyName, int nodeIndex)
		: this(empireIndex, tradableUID, quantity, (StaticString)currencyName)
	{
		// A node index of -1 maps to NodePosition.Invalid, and any other value, e.g. 5, becomes
		// new NodePosition(5).
		if (nodeIndex == -1)
			this.NodePosition = global::NodePosition.Invalid;
		else
			this.NodePosition = new NodePosition(nodeIndex);
	}

	private OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, string currencyName)
		: this(empireIndex, tradableUID, quantity, (StaticString)currencyName)
	{
	}

	public override StaticString Path { get { return OrderBuyoutTradable.AuthenticationPath; } }

	[Flow(Control.Output)]
	public float Price { get; set; }

	[Flow(Control.Output)]
	public float PriceShareForOwner { get; set; }

	[Flow(Control.Input)]
	public int Quantity { get; protected set; }

	[Flow(Control.Input)]
	public ulong TradableUID { get; private set; }

    [Flow(Control.Input)]
    public StaticString CurrencyName { get; private set; }

	[Flow(Control.Input)]
	public NodePosition NodePosition { get; private set; }

	[Flow(Control.Output)]
	public GameEntityGUID GeneratedGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The output prices are written first, whatever they hold, so the reader gets them even
		// before a handler fills them.
		writer.Write(Price);
		writer.Write(PriceShareForOwner);
        writer.Write(Quantity);
		writer.Write(this.TradableUID);
        writer.Write((string)CurrencyName);
		writer.Write((ulong)GeneratedGUID);
		// The node position is written last through NodePosition's own serializer, and Unpack
		// reads it last with the matching Deserialize.
		NodePosition.Serialize(writer, this.NodePosition);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		Price = reader.ReadSingle();
		PriceShareForOwner = reader.ReadSingle();
        Quantity= reader.ReadInt32();
		this.TradableUID = reader.ReadUInt64();
        CurrencyName = reader.ReadString();
		GeneratedGUID = (GameEntityGUID)reader.ReadUInt64();
		this.NodePosition = NodePosition.Deserialize(reader);
    }
}
