/*
 * Describes a request to move a diplomatic contract to a new state, optionally for one option
 * index, together with the empire point cost charged to each side. The state travels as a 32-bit
 * integer and the costs as 4-byte floats after the GUID and option index. Unpack reads these five
 * values in the order Pack writes them, and only the public constructor rejects a null contract.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderChangeDiplomaticContractState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderChangeDiplomaticContractState";

	[Flow(Order.Control.Serialize)]
	public GameEntityGUID ContractGUID
	{
		get;
		private set;
	}

	/// <summary>
	/// Marked optional for the flow; it defaults to 0 when not given to the public constructor.
	/// </summary>
	[Flow(Order.Control.Serialize, IsOptional = true)]
	public int OptionIndex
	{
		get;
		set;
	}

	[Flow(Order.Control.Handle)]
	public DiplomaticContractState DiplomaticContractNewState
	{
		get;
		set;
	}

	/// <summary>
	/// Neither constructor sets either cost, so both stay 0 until assigned, while Pack still writes
	/// them.
	/// </summary>
	[Flow(Order.Control.UpdateAndHandle)]
	public float EmpireWhichProposesEmpirePointCost
	{
		get;
		set;
	}

	[Flow(Order.Control.UpdateAndHandle)]
	public float EmpireWhichReceivesEmpirePointCost
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractState.AuthenticationPath;
		}
	}

	public OrderChangeDiplomaticContractState(DiplomaticContract contract, DiplomaticContractState newState, int optionIndex = 0)
	{
		if (contract == null)
		{
			throw new ArgumentNullException("contract");
		}
		this.ContractGUID = contract.GUID;
		this.OptionIndex = optionIndex;
		this.DiplomaticContractNewState = newState;
	}

	/// <summary>
	/// Any integer is accepted and cast straight to the enum, so a value with no named member
	/// passes through unchanged.
	/// </summary>
	protected OrderChangeDiplomaticContractState(ulong contractGuid, int newStateIndex, int optionIndex)
	{
		this.ContractGUID = contractGuid;
		this.OptionIndex = optionIndex;
		this.DiplomaticContractNewState = (DiplomaticContractState)newStateIndex;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.ContractGUID);
		writer.Write(this.OptionIndex);
		// Written as a 32-bit integer to match the ReadInt32 and cast in Unpack.
		writer.Write((int)this.DiplomaticContractNewState);
		writer.Write(this.EmpireWhichProposesEmpirePointCost);
		writer.Write(this.EmpireWhichReceivesEmpirePointCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = reader.ReadUInt64();
		this.OptionIndex = reader.ReadInt32();
		this.DiplomaticContractNewState = (DiplomaticContractState)reader.ReadInt32();
		this.EmpireWhichProposesEmpirePointCost = reader.ReadSingle();
		this.EmpireWhichReceivesEmpirePointCost = reader.ReadSingle();
	}

	public override string ToString()
	{
		// The option index is not part of this text.
		return base.ToString() + string.Format(", ContractGUID {0:X8} DiplomaticContractNewState: {1} Empire which proposes empire point cost: {2} Empire which receives empire point cost: {3}.", new object[]
		{
			this.ContractGUID,
			this.DiplomaticContractNewState,
			this.EmpireWhichProposesEmpirePointCost,
			this.EmpireWhichReceivesEmpirePointCost
		});
	}
}
