/*
 * Requests that a planet, given by GUID, be renamed, and serializes the GUID as a ulong followed
 * by the new name as a length-prefixed string. A null planet is rejected with
 * ArgumentNullException, and the name is stored without checks.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderRenamePlanet : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderRenamePlanet";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID PlanetGUID { get; set; }

	[Flow(Control.Write)]
	public string PlanetName { get; private set; }

	public OrderRenamePlanet(int empireIndex, Planet planet, string newPlanetName)
		: base(empireIndex)
	{
		if (planet == null)
		{
			throw new ArgumentNullException("planet");
		}
		PlanetGUID = planet.GUID;
		PlanetName = newPlanetName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)PlanetGUID);
		// BinaryWriter.Write(string) throws if the name is null, so the order cannot be packed in
		// that case.
		writer.Write(PlanetName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		PlanetGUID = (GameEntityGUID)reader.ReadUInt64();
		PlanetName = reader.ReadString();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, RenamePlanet: {PlanetName}, PlanetGUID: {PlanetGUID}";
	}
}
