/*
 * Records a new diplomatic contract between two empires as an order: both empires' indices, the
 * number of options and each side's empire point investment. ContractGUID is left at its default
 * to be set later. Pack and Unpack move these six values in one fixed order after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates an empty contract of the given number of options between two empires, with the empire
/// points each side already invested. The server gives it its GUID.
/// </summary>
public class OrderCreateDiplomaticContract : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameClient/OrderCreateDiplomaticContract");

	/// <summary>
	/// Only the two empires' indices are kept. options defaults to 1 and both investments default
	/// to 0, so new OrderCreateDiplomaticContract(a, b) asks for a one-option contract with nothing
	/// invested on either side. The parameterless base constructor is used.
	/// </summary>
	public OrderCreateDiplomaticContract(Empire empireWhichInitiated, Empire empireWhichReceives, int options = 1, float empireWhichProposesEmpirePointInvestment = 0f, float empireWhichReceivesEmpirePointInvestment = 0f)
	{
		this.EmpireWhichInitiatedIndex = empireWhichInitiated.Index;
		this.EmpireWhichReceivesIndex = empireWhichReceives.Index;
		this.Options = options;
		this.EmpireWhichProposesEmpirePointInvestment = empireWhichProposesEmpirePointInvestment;
		this.EmpireWhichReceivesEmpirePointInvestment = empireWhichReceivesEmpirePointInvestment;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateDiplomaticContract.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ClientReadOnly)]
	public int EmpireWhichInitiatedIndex { get; private set; }

	[Order.Flow(Order.Control.ClientReadOnly)]
	public int EmpireWhichReceivesIndex { get; private set; }

	[Order.Flow(Order.Control.ClientReadOnly)]
	public int Options { get; private set; }

	[Order.Flow(Order.Control.ClientReadOnly)]
	public float EmpireWhichProposesEmpirePointInvestment { get; private set; }

	[Order.Flow(Order.Control.ClientReadOnly)]
	public float EmpireWhichReceivesEmpirePointInvestment { get; private set; }

	/// <summary>
	/// Not set by the constructor, but packed anyway, so a value set later travels with the order.
	/// </summary>
	public GameEntityGUID ContractGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireWhichInitiatedIndex);
		writer.Write(this.EmpireWhichReceivesIndex);
		writer.Write(this.Options);
		// Both investments go out as 32-bit floats and come back unchanged through ReadSingle.
		writer.Write(this.EmpireWhichProposesEmpirePointInvestment);
		writer.Write(this.EmpireWhichReceivesEmpirePointInvestment);
		// The cast to ulong matches the ReadUInt64 in Unpack.
		writer.Write((ulong)this.ContractGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireWhichInitiatedIndex = reader.ReadInt32();
		this.EmpireWhichReceivesIndex = reader.ReadInt32();
		this.Options = reader.ReadInt32();
		this.EmpireWhichProposesEmpirePointInvestment = reader.ReadSingle();
		this.EmpireWhichReceivesEmpirePointInvestment = reader.ReadSingle();
		this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		// Shows the contract GUID and the direction, from the initiating empire to the receiving
		// empire.
		return string.Format("{0} #{1} ({2} -> {3})", base.ToString(), this.ContractGUID, this.EmpireWhichInitiatedIndex, this.EmpireWhichReceivesIndex);
	}
}
