/*
 * Describes an order that starts the automated delivery fleet action on a fleet toward a
 * destination system. It adds only the destination GUID, which is serialized after the fields of
 * the base entity action.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderStartAutomatedFleetAction : OrderEntityAction
{
	public override StaticString Path
	{
		get
		{
			return OrderStartAutomatedFleetAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerAndClientToServer)]
	public GameEntityGUID DestinationSystemGUID { get; private set; }

	/// <summary>
	/// The action definition is fixed to
	/// AutomatedDeliveryFleetActionDefinition.ActionDefinitionReference. Callers choose only the
	/// empire, the fleet entity and the destination.
	/// </summary>
	public OrderStartAutomatedFleetAction(int empireIndex, GameEntityGUID fleetGUID, GameEntityGUID destinationSystemGUID) : base(empireIndex, AutomatedDeliveryFleetActionDefinition.ActionDefinitionReference, fleetGUID)
	{
		this.DestinationSystemGUID = destinationSystemGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack reads this 8-byte value right after the base fields, matching this position.
		writer.Write((ulong)this.DestinationSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DestinationSystemGUID = reader.ReadUInt64();
	}

	public static StaticString AuthenticationPath = "DeparmentOfLabour/OrderStartAutomatedFleetAction";
}
