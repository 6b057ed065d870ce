/*
 * A count of population of one affinity in transit, whose PopulationDefinition is looked up by
 * affinity name. It can be saved through the attribute and element serializers, or packed to
 * binary as the affinity name followed by a 32-bit count; Unpack reads them back in the same
 * order. Dispose drops the definition reference once.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class TransitingPopulation : ISerializable, IPopulation, IDisposable
{
	public TransitingPopulation()
	{
		this.Count = 0;
		this.PopulationDefinition = null;
	}

	public TransitingPopulation(int count, StaticString affinityName, bool ignoreUnmovable = false)
	{
		this.Count = count;
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
		PopulationDefinition populationDefinition = null;
		// A missing definition is only logged, not thrown.
		if (!database.TryGetValue(affinityName, out populationDefinition))
		{
			Diagnostics.LogError("The PopulationDefinitions.xml does not define a population linked to the affinity {0}", new object[]
			{
				affinityName
			});
		}
		// An unmovable population is also only logged, and the definition is assigned anyway.
		if (!ignoreUnmovable && populationDefinition.IsUnmovable)
		{
			Diagnostics.LogError("Population {0} is unmovable", new object[]
			{
				affinityName
			});
		}
		this.PopulationDefinition = populationDefinition;
	}

	/// <summary>
	/// Same as the other constructor, with the parameters in swapped order.
	/// </summary>
	public TransitingPopulation(StaticString affinityName, int count, bool ignoreUnmovable = false) : this(count, affinityName, ignoreUnmovable)
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Count = serializer.SerializeAttribute<int>("Count", this.Count);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.PopulationDefinition = serializer.SerializeElement<DatabaseElementSerializer<PopulationDefinition>>("PopulationReference", new DatabaseElementSerializer<PopulationDefinition>(this.PopulationDefinition, Databases.GetDatabase<PopulationDefinition>(false))).Element;
	}

	public StaticString Affinity
	{
		get
		{
			// The affinity is the definition's Name, so a definition must be set.
			return this.PopulationDefinition.Name;
		}
	}

	public PopulationDefinition PopulationDefinition { get; private set; }

	public int Count { get; set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void Pack(BinaryWriter writer)
	{
		// Writes the name string first and then the count, for example "X" followed by 12; Unpack
		// depends on this order.
		writer.Write(this.Affinity.ToString());
		writer.Write(this.Count);
	}

	public void Unpack(BinaryReader reader)
	{
		string staticString = reader.ReadString();
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
		PopulationDefinition populationDefinition = null;
		// An unknown name is logged and leaves PopulationDefinition null, but the count is still
		// read.
		if (!database.TryGetValue(staticString, out populationDefinition))
		{
			Diagnostics.LogError("The PopulationDefinitions.xml does not define a population linked to the affinity {0}", new object[]
			{
				staticString
			});
		}
		this.PopulationDefinition = populationDefinition;
		this.Count = reader.ReadInt32();
	}

	private void Dispose(bool disposing)
	{
		// Repeated calls return at once; the disposed flag is set only when disposing is true.
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.PopulationDefinition = null;
			this.disposed = true;
		}
	}

	private bool disposed;
}
