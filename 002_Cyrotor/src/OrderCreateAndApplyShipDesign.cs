/*
 * Extends the ship design creation order with the GUID of one ship, which is appended after
 * everything the base order packs.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Creates a ship design, as OrderCreateShipDesign does, and retrofits a ship to it.
/// </summary>
public class OrderCreateAndApplyShipDesign : OrderCreateShipDesign
{
	/// <summary>
	/// new hides the base path, so this order authenticates under its own path, which Path returns.
	/// </summary>
	public static new StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateAndApplyShipDesign";

	public OrderCreateAndApplyShipDesign(int empireIndex, ShipDesign shipDesignReference, Ship ship) : base(empireIndex, shipDesignReference)
	{
		// Only the ship's GUID is kept.
		this.ShipGUID = ship.GUID;
	}

	public override StaticString Path
	{
		get { return OrderCreateAndApplyShipDesign.AuthenticationPath; }
	}

	[Flow(Control.RequiredRead)]
	public GameEntityGUID ShipGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Written after all base fields, so Unpack reads it last, after base.Unpack.
		writer.Write(this.ShipGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}, ship {1}", base.ToString(), this.ShipGUID);
	}
}
