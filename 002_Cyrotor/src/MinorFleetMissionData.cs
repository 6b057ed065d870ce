/*
 * Pairs a fleet mission definition with the ship designs it needs. Both are saved as database
 * references by name, not as full objects. On write, each ship design is turned into a named
 * reference. On read, the references are resolved back into ShipDesignDefinition instances.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class MinorFleetMissionData : ISerializable
{
	public ShipDesignDefinition[] NeededShips { get; private set; }

	public FleetMissionDefinition FleetMissionDefinition { get; private set; }

	public MinorFleetMissionData()
	{
	}

	public MinorFleetMissionData(ShipDesignDefinition[] neededShips, FleetMissionDefinition fleetMissionDefinition)
	{
		Game.AssertNotNull(neededShips);
		Game.Assert(neededShips.Length > 0);
		// Clone copies the array, so later changes to the caller's array do not reach this object.
		// The definitions inside are shared.
		this.NeededShips = (neededShips.Clone() as ShipDesignDefinition[]);
		this.FleetMissionDefinition = fleetMissionDefinition;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The mission is stored as a database reference and reassigned from the serializer's
		// result.
		this.FleetMissionDefinition = serializer.SerializeElement<DatabaseElementSerializer<FleetMissionDefinition>>("FleetMissionDefinition", new DatabaseElementSerializer<FleetMissionDefinition>(this.FleetMissionDefinition, Databases.GetDatabase<FleetMissionDefinition>(false)));
		XmlNamedReference[] shipReferences = null;
		// The reference array is built only when writing, which needs NeededShips to be set. On
		// read it starts null and the serializer fills it.
		if (serializer.Mode == Serializer.SerializationMode.Write)
		{
			shipReferences = new XmlNamedReference[this.NeededShips.Length];
			for (int i = 0; i < this.NeededShips.Length; i++)
			{
				shipReferences[i] = new XmlNamedReference(this.NeededShips[i].Name);
			}
		}
		shipReferences = serializer.SerializeElement<XmlNamedReference>("NeededShipReferences", shipReferences);
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			ShipDesignDefinition[] neededShips = null;
			// The named references are resolved into definitions, which replace NeededShips.
			XmlNamedReference.GetInstancesFromXmlReferences<ShipDesignDefinition>(shipReferences, ref neededShips);
			this.NeededShips = neededShips;
		}
	}
}
