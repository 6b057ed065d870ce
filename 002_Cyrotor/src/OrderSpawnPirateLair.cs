/*
 * Describes an order that spawns a pirate lair at a star system node for a target empire, and
 * carries the GUIDs of the lair and its hangar. Pack and Unpack move the empire index, the node
 * position and both GUIDs in one fixed order after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnPirateLair : Cyrotor.Unity.Game.Orders.Order
{
	public override StaticString Path
	{
		get
		{
			return OrderSpawnPirateLair.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public int TargetEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public NodePosition NodePosition { get; private set; }

	/// <summary>
	/// Not set by the constructor, so it keeps its default until assigned. Pack writes it
	/// regardless.
	/// </summary>
	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID LairGUID { get; set; }

	[Order.Flow(Order.Control.AllPlayers)]
	public GameEntityGUID HangarGUID { get; set; }

	/// <summary>
	/// Takes only the empire's index and the node's position, so the order holds no reference to
	/// either object. Both arguments must be non-null.
	/// </summary>
	public OrderSpawnPirateLair(MajorEmpire targetEmpire, StarSystemNode node)
	{
		this.TargetEmpireIndex = targetEmpire.Index;
		this.NodePosition = node.NodePosition;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetEmpireIndex);
		global::NodePosition.Serialize(writer, this.NodePosition);
		writer.Write((ulong)this.LairGUID);
		writer.Write((ulong)this.HangarGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetEmpireIndex = reader.ReadInt32();
		this.NodePosition = global::NodePosition.Deserialize(reader);
		this.LairGUID = reader.ReadUInt64();
		this.HangarGUID = reader.ReadUInt64();
	}

	public static StaticString AuthenticationPath = "GameServer/OrderSpawnPirateLair";
}
