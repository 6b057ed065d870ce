/*
 * Carries a request to transfer a number of people of one affinity out of a source planet's
 * spaceport. It writes the affinity, the count and the planet GUID, in that order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferSpaceportPopulation : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTransferSpaceportPopulation";

	[Flow(Control.Server)]
	public StaticString PopulationAffinity { get; private set; }

	[Flow(Control.Server)]
	public int PopulationCount { get; private set; }

	[Flow(Control.Server)]
	public GameEntityGUID SourcePlanetGUID { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTransferSpaceportPopulation(int empireIndex, StaticString populationAffinity, int populationCount, GameEntityGUID sourcePlanetGUID)
		: base(empireIndex)
	{
		// An invalid source GUID throws, so neither constructor produces an order without a valid
		// planet.
		if (!sourcePlanetGUID.IsValid)
		{
			throw new ArgumentException("sourcePlanetGUID: game entity guid is not valid.");
		}
		PopulationAffinity = populationAffinity;
		PopulationCount = populationCount;
		SourcePlanetGUID = sourcePlanetGUID;
	}

	/// <summary>
	/// Converts a raw string and ulong into the typed values and forwards them, so the same GUID
	/// check applies.
	/// </summary>
	private OrderTransferSpaceportPopulation(int empireIndex, string populationAffinity, int populationCount, ulong planet)
		: this(empireIndex, (StaticString)populationAffinity, populationCount, (GameEntityGUID)planet)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)PopulationAffinity);
		writer.Write(PopulationCount);
		writer.Write(SourcePlanetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		PopulationAffinity = reader.ReadString();
		PopulationCount = reader.ReadInt32();
		SourcePlanetGUID = reader.ReadUInt64();
	}
}
