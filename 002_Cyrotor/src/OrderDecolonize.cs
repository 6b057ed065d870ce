/*
 * Carries the request to give up one colonized star system, with the inputs the poster sets and
 * the values filled in later. Pack writes the nine fields in declaration order, and Unpack reads
 * them back in that order with matching types: UInt64 for GUIDs, Boolean for flags, Int32 for the
 * captor index, UInt32 for the design model and Single for the refund. A field added to one method
 * must be added at the same place in the other.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives up a colonized star system. The preprocessor reserves the GUIDs of the colony ship it may
/// spawn (and of its design) and fixes the outpost buyout refund.
/// </summary>
public class OrderDecolonize : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDecolonize";

	public OrderDecolonize(int empireIndex, GameEntityGUID colonizedStarSystemGUID, bool spawnColonyShip, bool refoundOutpostBuyout) : base(empireIndex)
	{
		this.ColonizeStarSystemGUID = colonizedStarSystemGUID;
		this.SpawnColonyShip = spawnColonyShip;
		this.RefoundOutpostBuyout = refoundOutpostBuyout;
		// Starts at -1, meaning no empire captured the outpost; callers can set it afterwards
		// through the public setter.
		this.EmpireThatCapturedTheOutpostIndex = -1;
	}

	public override StaticString Path
	{
		get { return OrderDecolonize.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID ColonizeStarSystemGUID { get; private set; }

	/// <summary>
	/// Unlike ColonizeStarSystemGUID and RefoundOutpostBuyout, this input has a public setter and
	/// can be changed after construction.
	/// </summary>
	[Order.Flow(Order.Control.RequiredRead)]
	public bool SpawnColonyShip { get; set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public bool RefoundOutpostBuyout { get; private set; }

	/// <summary>
	/// The empire that captured the outpost, or -1: it picks the event the processor sends.
	/// </summary>
	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public int EmpireThatCapturedTheOutpostIndex { get; set; }

	/// <summary>
	/// The constructor never sets this or the four Determinist values below, so each starts at its
	/// type's default until it is assigned.
	/// </summary>
	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public uint ShipDesignModel { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ColonyShipGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ColonyFleetGUID { get; set; }

	/// <summary>
	/// The only Single in the order; it is packed last, after the four reserved identifiers.
	/// </summary>
	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public float RefoundOutpostBuyoutAmount { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ColonizeStarSystemGUID);
		writer.Write(this.SpawnColonyShip);
		writer.Write(this.RefoundOutpostBuyout);
		writer.Write(this.EmpireThatCapturedTheOutpostIndex);
		writer.Write(this.ShipDesignGUID);
		writer.Write(this.ShipDesignModel);
		writer.Write(this.ColonyShipGUID);
		writer.Write(this.ColonyFleetGUID);
		writer.Write(this.RefoundOutpostBuyoutAmount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizeStarSystemGUID = reader.ReadUInt64();
		this.SpawnColonyShip = reader.ReadBoolean();
		this.RefoundOutpostBuyout = reader.ReadBoolean();
		// Read back as a signed Int32, so the -1 default survives the round trip.
		this.EmpireThatCapturedTheOutpostIndex = reader.ReadInt32();
		this.ShipDesignGUID = reader.ReadUInt64();
		this.ShipDesignModel = reader.ReadUInt32();
		this.ColonyShipGUID = reader.ReadUInt64();
		this.ColonyFleetGUID = reader.ReadUInt64();
		this.RefoundOutpostBuyoutAmount = reader.ReadSingle();
	}

	public override string ToString()
	{
		// The refund amount follows its flag in parentheses, for example "refound outpost buyout
		// True (12.5)".
		return string.Format("{0}: star system {1}, spawn colony ship {2}, refound outpost buyout {3} ({4})", base.ToString(), this.ColonizeStarSystemGUID, this.SpawnColonyShip, this.RefoundOutpostBuyout, this.RefoundOutpostBuyoutAmount);
	}
}
