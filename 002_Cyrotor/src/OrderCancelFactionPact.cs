/*
 * Describes a request by one empire to cancel a pact with another. Only the target index is added
 * to the serialized data, because the initiator is the base order's empire index.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCancelFactionPact : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfForeignAffairs/OrderCancelFactionPact";

	public override StaticString Path
	{
		get
		{
			return OrderCancelFactionPact.AuthenticationPath;
		}
	}

	/// <summary>
	/// No storage of its own: this always equals the base EmpireIndex, so it is carried by the base
	/// Pack and Unpack.
	/// </summary>
	public int InitiatorEmpireIndex
	{
		get
		{
			return base.EmpireIndex;
		}
	}

	public int TargetEmpireIndex
	{
		get;
		private set;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetEmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetEmpireIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}: To Empire#{1}", base.ToString(), this.TargetEmpireIndex);
	}

	public OrderCancelFactionPact(int initiatorIndex, int targetEmpireIndex) : base(initiatorIndex)
	{
		this.TargetEmpireIndex = targetEmpireIndex;
	}
}
