using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a fleet at a node with one ship of each given design. The preprocessor generates each
/// ship's GUID, and the fleet's when the poster gave none.
/// </summary>
public class OrderCreateFleet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleet";

	public OrderCreateFleet(int empireIndex, NodePosition position, ShipDesign[] shipDesigns) : this(empireIndex, position, GameEntityGUID.Zero, shipDesigns)
	{
	}

	/// <summary>
	/// The poster chose the fleet's GUID, so that a later order can name the fleet.
	/// </summary>
	public OrderCreateFleet(int empireIndex, NodePosition position, GameEntityGUID fleetGUID, ShipDesign[] shipDesigns) : base(empireIndex)
	{
		this.Position = position;
		this.FleetGUID = fleetGUID;
		this.ShipDescriptors = new OrderCreateFleet.ShipDescriptor[(shipDesigns != null) ? shipDesigns.Length : 0];
		for (int i = 0; i < this.ShipDescriptors.Length; i++)
		{
			this.ShipDescriptors[i] = new OrderCreateFleet.ShipDescriptor(shipDesigns[i].GUID);
		}
	}

	public override StaticString Path
	{
		get { return OrderCreateFleet.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public NodePosition Position { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID FleetGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public OrderCreateFleet.ShipDescriptor[] ShipDescriptors { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		NodePosition.Serialize(writer, this.Position);
		writer.Write(this.FleetGUID);
		writer.Write(this.ShipDescriptors.Length);
		for (int i = 0; i < this.ShipDescriptors.Length; i++)
		{
			writer.Write(this.ShipDescriptors[i].ShipDesignGUID);
			writer.Write(this.ShipDescriptors[i].ShipGUID);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Position = NodePosition.Deserialize(reader);
		this.FleetGUID = reader.ReadUInt64();
		this.ShipDescriptors = new OrderCreateFleet.ShipDescriptor[reader.ReadInt32()];
		for (int i = 0; i < this.ShipDescriptors.Length; i++)
		{
			this.ShipDescriptors[i] = new OrderCreateFleet.ShipDescriptor(reader.ReadUInt64());
			this.ShipDescriptors[i].ShipGUID = reader.ReadUInt64();
		}
	}

	public override string ToString()
	{
		return string.Format("{0}: fleet {1} at {2}, {3} ships", base.ToString(), this.FleetGUID, this.Position, this.ShipDescriptors.Length);
	}

	/// <summary>
	/// A ship to create: the design it is built from and the GUID the preprocessor gives it.
	/// </summary>
	public class ShipDescriptor
	{
		public ShipDescriptor(GameEntityGUID shipDesignGUID)
		{
			this.ShipDesignGUID = shipDesignGUID;
			this.ShipGUID = GameEntityGUID.Zero;
		}

		public GameEntityGUID ShipDesignGUID { get; private set; }

		public GameEntityGUID ShipGUID { get; set; }
	}
}
