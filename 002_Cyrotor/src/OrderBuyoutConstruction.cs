/*
 * Asks to buy out a construction in a star system for one empire, paying with a named resource or
 * for free. BuyoutCost is not set by any constructor, but it has a public setter and travels with
 * the order, so a value set before Pack reaches the reader. Pack and Unpack share this order:
 * construction GUID, system GUID, cost, free flag, resource name. The construction GUID goes first
 * even though the constructor takes the system first.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBuyoutConstruction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutConstruction";

	public OrderBuyoutConstruction(int empireIndex, GameEntityGUID systemGUID, GameEntityGUID constructionGUID, StaticString resourceName, bool forFree = false)
		: base(empireIndex)
	{
		this.ConstructionGameEntityGUID = constructionGUID;
		this.ContextGUID = systemGUID;
		this.Free = forFree;
		this.ResourceName = resourceName;
	}

	/// <summary>
	/// The private raw-id overload leaves forFree at its default, so orders built this way are
	/// never free.
	/// </summary>
	private OrderBuyoutConstruction(int empireIndex, ulong systemGUID, ulong constructionGUID, string resourceName)
		: this(empireIndex, (GameEntityGUID)systemGUID, (GameEntityGUID)constructionGUID, (StaticString)resourceName)
	{
	}

	public GameEntityGUID ContextGUID { get; private set; }

	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public bool Free { get; private set; }

	public StaticString ResourceName { get; private set; }

	public override StaticString Path { get { return OrderBuyoutConstruction.AuthenticationPath; } }

	public float BuyoutCost { get; set; }

	public override string ToString()
	{
		return base.ToString() + string.Format(", system guid: {0:X8}, contruction guid: {1:X8}, resource name : {2}, buyout cost: {3}", this.ContextGUID, this.ConstructionGameEntityGUID, this.ResourceName, this.BuyoutCost);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
		writer.Write((ulong)this.ContextGUID);
		// BuyoutCost is written as a float and read back with ReadSingle.
		writer.Write(this.BuyoutCost);
		writer.Write(Free);
		writer.Write((string)ResourceName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
		this.BuyoutCost = reader.ReadSingle();
		this.Free = reader.ReadBoolean();
		this.ResourceName = reader.ReadString();
	}
}
