/*
 * Records which ship pays for a fleet action, the resource costs it pays and the movement points
 * it spends. The static Serialize and Deserialize pair uses a fixed binary layout, which both
 * sides must read and write in the same order: ship GUID as ulong, cost count as int, each cost's
 * resource name and value, then the movement points. The attribute and element methods store each
 * serializer call's return value back into the property.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.IO;

public class FleetActionShipComputedCosts : ISerializable
{
	public GameEntityGUID ShipGUID { get; private set; }

	public EntityActionComputedCost[] ComputedCosts { get; private set; }

	public float MovementPointsCost { get; private set; }

	public FleetActionShipComputedCosts(GameEntityGUID shipGUID, EntityActionComputedCost[] computedCosts, float movementPointsCost)
	{
		this.ShipGUID = shipGUID;
		this.ComputedCosts = computedCosts;
		this.MovementPointsCost = movementPointsCost;
	}

	/// <summary>
	/// Used only by Deserialize, which fills the properties afterwards.
	/// </summary>
	private FleetActionShipComputedCosts()
	{
	}

	public static void Serialize(BinaryWriter writer, FleetActionShipComputedCosts expeditionComputedCosts)
	{
		writer.Write((ulong)expeditionComputedCosts.ShipGUID);
		// ComputedCosts must not be null. ComputeShipCost always supplies an array, possibly
		// empty.
		writer.Write(expeditionComputedCosts.ComputedCosts.Length);
		for (int i = 0; i < expeditionComputedCosts.ComputedCosts.Length; i++)
		{
			writer.Write((string)expeditionComputedCosts.ComputedCosts[i].ResourceName);
			writer.Write(expeditionComputedCosts.ComputedCosts[i].Value);
		}
		writer.Write(expeditionComputedCosts.MovementPointsCost);
	}

	public static FleetActionShipComputedCosts Deserialize(BinaryReader reader)
	{
		FleetActionShipComputedCosts fleetActionShipComputedCosts = new FleetActionShipComputedCosts();
		fleetActionShipComputedCosts.ShipGUID = (GameEntityGUID)reader.ReadUInt64();
		int costCount = reader.ReadInt32();
		// The count read from the stream sizes the array; a count of zero gives an empty array.
		fleetActionShipComputedCosts.ComputedCosts = new EntityActionComputedCost[costCount];
		for (int i = 0; i < costCount; i++)
		{
			StaticString resourceName = (StaticString)reader.ReadString();
			float value = reader.ReadSingle();
			fleetActionShipComputedCosts.ComputedCosts[i] = new EntityActionComputedCost(resourceName, value);
		}
		fleetActionShipComputedCosts.MovementPointsCost = reader.ReadSingle();
		return fleetActionShipComputedCosts;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.ShipGUID = serializer.SerializeAttribute<GameEntityGUID>("ShipGUID", this.ShipGUID);
		this.MovementPointsCost = serializer.SerializeAttribute<float>("MovementPointsCost", this.MovementPointsCost);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.ComputedCosts = serializer.SerializeElement<EntityActionComputedCost>("ComputedCosts", this.ComputedCosts);
	}
}
