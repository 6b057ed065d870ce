/*
 * Describes a redistribution of population across one star system as a list of affinity, planet
 * and count entries. AddPopulation merges entries that share an affinity and a planet, so entries
 * added through it stay unique per pair. Pack writes the system GUID, a count and each descriptor.
 * Unpack reverses this, checking the count first and reusing the existing list when one is
 * present.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;

public class OrderReorganizePopulationsOnSystem : Order
{
	[ObjectExtension.DumpableStruct]
	public struct PlanetPopulationDescriptor
	{
		public StaticString AffinityName;

		public GameEntityGUID PlanetGUID;

		public int Count;

		public PlanetPopulationDescriptor(StaticString affinityName, GameEntityGUID planetGuid, int count)
		{
			AffinityName = affinityName;
			PlanetGUID = planetGuid;
			Count = count;
		}

		public static PlanetPopulationDescriptor Unpack(BinaryReader reader)
		{
			return new PlanetPopulationDescriptor((StaticString)reader.ReadString(), (GameEntityGUID)reader.ReadUInt64(), reader.ReadInt32());
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write((string)AffinityName);
			writer.Write((ulong)PlanetGUID);
			writer.Write(Count);
		}
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderReorganizePopulationsOnSystem";

	public override StaticString Path => AuthenticationPath;

	public GameEntityGUID StarSystemGUID { get; private set; }

	public List<PlanetPopulationDescriptor> PopulationDescriptors { get; set; }

	public OrderReorganizePopulationsOnSystem(int empireIndex, GameEntityGUID starSystemGUID)
		: base(empireIndex)
	{
		StarSystemGUID = starSystemGUID;
		PopulationDescriptors = new List<PlanetPopulationDescriptor>();
	}

	/// <summary>
	/// The descriptor is a struct, so the matching entry is copied out, updated and written back.
	/// For example, adding 3 to an existing entry of 2 stores 5, while a new pair appends an entry
	/// of 3.
	/// </summary>
	public void AddPopulation(StaticString affinityName, GameEntityGUID planetGUID, int count)
	{
		bool merged = false;
		for (int i = 0; i < PopulationDescriptors.Count; i++)
		{
			if (PopulationDescriptors[i].AffinityName != affinityName || PopulationDescriptors[i].PlanetGUID != planetGUID)
			{
				continue;
			}
			PlanetPopulationDescriptor value = PopulationDescriptors[i];
			value.Count += count;
			PopulationDescriptors[i] = value;
			merged = true;
			break;
		}
		if (!merged)
		{
			PopulationDescriptors.Add(new PlanetPopulationDescriptor(affinityName, planetGUID, count));
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)StarSystemGUID);
		writer.Write(PopulationDescriptors.Count);
		for (int i = 0; i < PopulationDescriptors.Count; i++)
		{
			PopulationDescriptors[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		StarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		// The minimum descriptor size is 13 bytes: one byte for an empty string's length prefix,
		// eight for the GUID and four for the count. With 40 bytes remaining, at most 3
		// descriptors are allowed.
		int descriptorCount = ReadCount(reader, 1 + sizeof(ulong) + sizeof(int));
		// Reuses an existing list, clearing stale entries, and allocates a presized list only when
		// none exists.
		if (PopulationDescriptors == null)
		{
			PopulationDescriptors = new List<PlanetPopulationDescriptor>(descriptorCount);
		}
		else
		{
			PopulationDescriptors.Clear();
		}
		for (int i = 0; i < descriptorCount; i++)
		{
			PopulationDescriptors.Add(PlanetPopulationDescriptor.Unpack(reader));
		}
	}

	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize))
		{
			throw new InvalidDataException("Invalid element count.");
		}
		return count;
	}

	public override string ToString()
	{
		return $"{base.ToString()}: System #{StarSystemGUID}";
	}
}
