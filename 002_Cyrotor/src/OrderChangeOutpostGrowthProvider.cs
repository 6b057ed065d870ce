/*
 * Describes a request to change which colony supplies growth to an outpost, naming both by GUID.
 * Pack writes the outpost GUID and then the colony GUID, and Unpack reads them back as 64-bit
 * unsigned values in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderChangeOutpostGrowthProvider : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderChangeOutpostGrowthProvider";

	public override StaticString Path
	{
		get
		{
			return OrderChangeOutpostGrowthProvider.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Serialize)]
	public GameEntityGUID OutpostGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public GameEntityGUID ColonyGUID
	{
		get;
		private set;
	}

	public OrderChangeOutpostGrowthProvider(int empireIndex, GameEntityGUID outpostGUID, GameEntityGUID colonyGUID) : base(empireIndex)
	{
		this.OutpostGUID = outpostGUID;
		this.ColonyGUID = colonyGUID;
	}

	/// <summary>
	/// Casts raw 64-bit ids to GameEntityGUID and forwards them to the public constructor.
	/// </summary>
	private OrderChangeOutpostGrowthProvider(int empireIndex, ulong outpostGuid, ulong colonoyGuid) : this(empireIndex, (GameEntityGUID)outpostGuid, (GameEntityGUID)colonoyGuid)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.OutpostGUID);
		writer.Write(this.ColonyGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.OutpostGUID = reader.ReadUInt64();
		this.ColonyGUID = reader.ReadUInt64();
	}
}
