/*
 * Carries a request to move population from one planet to another. It may also carry a population
 * to transfer and a population to remove first. Both planet GUIDs are checked at construction.
 * Each optional field is written after a presence flag, so a null value survives the round trip.
 * Pack and Unpack must keep the same order: source, target, flag and population, then flag and
 * name.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTransferPopulationFromPlanetToPlanet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTransferPopulationFromPlanetToPlanet";

	[Flow(Control.Server)]
	public GameEntityGUID SourcePlanetGUID { get; private set; }

	[Flow(Control.Server)]
	public GameEntityGUID TargetPlanetGUID { get; private set; }

	[Flow(Control.Server)]
	public TransitingPopulation PopulationToTransfer { get; private set; }

	[Flow(Control.Server)]
	public StaticString PopulationToRemoveFirst { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTransferPopulationFromPlanetToPlanet(int empireIndex, GameEntityGUID sourcePlanetGUID, GameEntityGUID targetPlanetGUID, TransitingPopulation populationToTransfer, StaticString populationToRemoveFirst)
		: base(empireIndex)
	{
		// An invalid GUID throws before any property is assigned, so no order is built with a bad
		// source or target.
		if (!sourcePlanetGUID.IsValid)
		{
			throw new ArgumentException("sourcePlanetGUID: game entity guid is not valid.");
		}
		if (!targetPlanetGUID.IsValid)
		{
			throw new ArgumentException("targetPlanetGUID: game entity guid is not valid.");
		}
		SourcePlanetGUID = sourcePlanetGUID;
		TargetPlanetGUID = targetPlanetGUID;
		PopulationToTransfer = populationToTransfer;
		PopulationToRemoveFirst = populationToRemoveFirst;
	}

	/// <summary>
	/// Builds the TransitingPopulation from the count and affinity name and forwards to the main
	/// constructor, so the same GUID checks run.
	/// </summary>
	public OrderTransferPopulationFromPlanetToPlanet(int empireIndex, GameEntityGUID sourcePlanetGUID, GameEntityGUID targetPlanetGUID, StaticString populationAffinityName, int populationToTransferCount, StaticString populationToRemoveFirst)
		: this(empireIndex, sourcePlanetGUID, targetPlanetGUID, new TransitingPopulation(populationToTransferCount, populationAffinityName), populationToRemoveFirst)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(SourcePlanetGUID);
		writer.Write(TargetPlanetGUID);
		// This boolean tells Unpack whether a packed population follows.
		writer.Write(PopulationToTransfer != null);
		if (PopulationToTransfer != null)
		{
			PopulationToTransfer.Pack(writer);
		}
		// Same pattern as above: the flag is written first, and the name follows only when it is
		// non-null.
		writer.Write(PopulationToRemoveFirst != null);
		if (PopulationToRemoveFirst != null)
		{
			writer.Write(PopulationToRemoveFirst.ToString());
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		SourcePlanetGUID = reader.ReadUInt64();
		TargetPlanetGUID = reader.ReadUInt64();
		// When the flag is false the property is not assigned here, so it keeps whatever value it
		// already had.
		if (reader.ReadBoolean())
		{
			PopulationToTransfer = new TransitingPopulation();
			PopulationToTransfer.Unpack(reader);
		}
		if (reader.ReadBoolean())
		{
			PopulationToRemoveFirst = reader.ReadString();
		}
	}
}
