/*
 * Describes a request to cancel an entity action by its 64-bit id, with a flag saying whether to
 * refund. Pack appends the id and then the flag, and Unpack reads an UInt64 and then a Boolean in
 * that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCancelEntityAction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfLabour/OrderCancelEntityAction";

	public override StaticString Path
	{
		get
		{
			return OrderCancelEntityAction.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Serialize)]
	public ulong EntityActionId
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public bool Refund
	{
		get;
		private set;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EntityActionId);
		writer.Write(this.Refund);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityActionId = reader.ReadUInt64();
		this.Refund = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}, Entity index: {1}, Refund: {2}", base.ToString(), this.EntityActionId, this.Refund);
	}

	/// <summary>
	/// Refund defaults to false, so a refund happens only when the caller asks for one; the
	/// entityIndex argument is stored as EntityActionId.
	/// </summary>
	public OrderCancelEntityAction(int empireIndex, ulong entityIndex, bool refund = false) : base(empireIndex)
	{
		this.EntityActionId = entityIndex;
		this.Refund = refund;
	}
}
