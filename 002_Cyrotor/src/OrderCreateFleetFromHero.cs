/*
 * Packages a fleet creation at a node around an existing hero. The node and the hero's GUID are
 * inputs, and FleetGUID is an output that starts at Zero; all three are packed after the base
 * fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a fleet at a node and gives the hero its command; the preprocessor generates the
/// fleet's GUID.
/// </summary>
public class OrderCreateFleetFromHero : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleetFromHero";

	/// <summary>
	/// Only the hero's GUID is kept; FleetGUID is set to Zero explicitly.
	/// </summary>
	public OrderCreateFleetFromHero(int empireIndex, NodePosition position, Hero hero) : base(empireIndex)
	{
		this.Position = position;
		this.HeroGUID = hero.GUID;
		this.FleetGUID = GameEntityGUID.Zero;
	}

	public override StaticString Path
	{
		get { return OrderCreateFleetFromHero.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public NodePosition Position { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID HeroGUID { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID FleetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// NodePosition has its own Serialize and Deserialize pair, which must stay matched with
		// each other.
		NodePosition.Serialize(writer, this.Position);
		writer.Write(this.HeroGUID);
		writer.Write(this.FleetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Position = NodePosition.Deserialize(reader);
		this.HeroGUID = reader.ReadUInt64();
		this.FleetGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}: hero {1}, fleet {2} at {3}", base.ToString(), this.HeroGUID, this.FleetGUID, this.Position);
	}
}
