/*
 * Requests that a star system node, given by GUID, be renamed. It serializes the GUID as a ulong
 * and then the new name as a length-prefixed string, in the order Unpack reads them. A null node
 * is rejected with ArgumentNullException.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderRenameStarSystem : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderRenameStarSystem";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID SystemGUID { get; set; }

	[Flow(Control.Write)]
	public string SystemName { get; private set; }

	public OrderRenameStarSystem(int empireIndex, StarSystemNode starSystem, string newSystemName)
		: base(empireIndex)
	{
		if (starSystem == null)
		{
			throw new ArgumentNullException("starSystem");
		}
		SystemGUID = starSystem.GUID;
		SystemName = newSystemName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)SystemGUID);
		// BinaryWriter.Write(string) throws when the name is null, so a null system name makes
		// Pack fail.
		writer.Write(SystemName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		SystemGUID = (GameEntityGUID)reader.ReadUInt64();
		SystemName = reader.ReadString();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, RenameStarSystem: {SystemName}, StarSystemGUID: {SystemGUID}";
	}
}
