/*
 * Requests that a fleet, given by GUID, be renamed, and carries the new name through Pack and
 * Unpack as a ulong followed by a length-prefixed string. The constructor rejects a null fleet but
 * stores the name as given.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderRenameFleet : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderRenameFleet";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID FleetGUID { get; set; }

	[Flow(Control.Write)]
	public string FleetName { get; private set; }

	public OrderRenameFleet(int empireIndex, Fleet fleet, string newFleetName)
		: base(empireIndex)
	{
		if (fleet == null)
		{
			throw new ArgumentNullException("fleet");
		}
		FleetGUID = fleet.GUID;
		FleetName = newFleetName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)FleetGUID);
		// BinaryWriter.Write(string) throws on a null string, so a null name fails at this point.
		writer.Write(FleetName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		FleetGUID = (GameEntityGUID)reader.ReadUInt64();
		FleetName = reader.ReadString();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, RenameFleet: {FleetName}, FleetGUID: {FleetGUID}";
	}
}
