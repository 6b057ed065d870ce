/*
 * Carries a request to end one entity action, identified by its 64-bit id, and is the base of the
 * sleep-fleet and pirate-attack terminate orders.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTerminateEntityAction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfLabour/OrderEndEntityAction";

	[Flow(Control.Server)]
	public ulong EntityActionId { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTerminateEntityAction(int empireIndex, ulong entityActionId)
		: base(empireIndex)
	{
		EntityActionId = entityActionId;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EntityActionId);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Both subclasses call base.Unpack before reading their own fields, so this id comes
		// before those fields in the stream.
		EntityActionId = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, Entity index: {EntityActionId}";
	}
}
