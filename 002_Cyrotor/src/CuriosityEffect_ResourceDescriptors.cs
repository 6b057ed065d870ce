/*
 * Holds a set of simulation descriptors that a curiosity adds to a planet's resource deposit, and
 * saves that set by name. On write, SerializeElements turns the descriptors into a list of names.
 * On read, it looks each name up in the descriptor database and keeps only the ones it finds.
 * AddDescriptor ignores duplicates and Release empties the set. ApplyEffect hands the set to the
 * last deposit of the planet that controls the curiosity, and it returns null in every case.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class CuriosityEffect_ResourceDescriptors : CuriosityEffect
{
	private List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();

	/// <summary>
	/// One scratch list shared by all instances; each SerializeElements call clears it and then
	/// replaces it with what the serializer returns.
	/// </summary>
	private static List<StaticString> descriptorSerializationList = new List<StaticString>();


	public CuriosityEffect_ResourceDescriptors()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		
		descriptorSerializationList.Clear();

		if (serializer.Mode == Serializer.SerializationMode.Write && this.descriptors != null)
		{
			for (int i = 0; i < this.descriptors.Count; i++)
			{
				descriptorSerializationList.Add(this.descriptors[i].Name);
			}
		}

		// In write mode this writes the names gathered above; in read mode it returns the names
		// read from the save, which the block below resolves.
		descriptorSerializationList = serializer.SerializeElement<StaticString>("Descriptors", descriptorSerializationList, "Descriptor");

		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			Cyrotor.Unity.Framework.IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			SimulationDescriptor descriptor = null;

			this.descriptors.Clear();

			for (int i = 0; i < descriptorSerializationList.Count; i++)
			{
				// Names missing from the database, or every name when there is no database, are
				// dropped without a log, so a loaded effect can hold fewer descriptors than were
				// saved.
				if (database != null && database.TryGetValue(descriptorSerializationList[i], out descriptor))
				{
					this.descriptors.Add(descriptor);
				}
			}
		}
	}

	public void AddDescriptor(SimulationDescriptor descriptor)
	{
		if (!this.descriptors.Contains(descriptor))
		{
			this.descriptors.Add(descriptor);
		}
	}

	public void Release()
	{
		this.descriptors.Clear();
	}

	public override CuriosityEffectInfo ApplyEffect(Empire empire, ICuriosityController curiosityController, int applicationSeed)
	{
		// Only a planet takes this effect; any other controller gets null and nothing changes.
		Planet planet = curiosityController as Planet;
		if (planet == null)
		{
			return null;
		}

		if (planet.ResourceDeposits != null && planet.ResourceDeposits.Count > 0)
		{
			// Only the last deposit in the list receives the descriptors; a planet with no
			// deposits is left as it is.
			planet.AddDesriptorsOnResourceDeposit(planet.ResourceDeposits[planet.ResourceDeposits.Count - 1], this.descriptors);
		}

		return null;
	}

	public override void Load()
	{
	}
}
