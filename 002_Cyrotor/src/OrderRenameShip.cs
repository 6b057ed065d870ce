/*
 * Requests that a ship, given by GUID, be renamed, and serializes the GUID as a ulong followed by
 * the new name as a length-prefixed string. A null ship throws ArgumentNullException, and the name
 * is stored as passed.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderRenameShip : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderRenameShip";

	public override StaticString Path => OrderRenameShip.AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID ShipGUID { get; set; }

	[Flow(Control.Write)]
	public string ShipName { get; private set; }

	public OrderRenameShip(int empireIndex, Ship ship, string newShipName)
		: base(empireIndex)
	{
		if (ship == null)
		{
			throw new ArgumentNullException("ship");
		}
		ShipGUID = ship.GUID;
		ShipName = newShipName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)ShipGUID);
		// BinaryWriter.Write(string) throws on a null name, so packing fails in that case.
		writer.Write(ShipName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ShipGUID = (GameEntityGUID)reader.ReadUInt64();
		ShipName = reader.ReadString();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, RenameShip: {ShipName}, StarSystemGUID: {ShipGUID}";
	}
}
