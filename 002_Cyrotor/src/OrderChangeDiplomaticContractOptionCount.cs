/*
 * Describes a request to change how many options a diplomatic contract has. The contract is
 * referenced by GUID, and Pack writes that GUID and then the count as a 32-bit integer after the
 * base data. Unpack restores them in the same order, and one constructor accepts the contract
 * object and keeps only its GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderChangeDiplomaticContractOptionCount : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderChangeDiplomaticContractOptionCount";

	[Flow(Order.Control.Serialize)]
	public GameEntityGUID ContractGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public int OptionCount
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractOptionCount.AuthenticationPath;
		}
	}

	/// <summary>
	/// Reads diplomaticContract.GUID, so a null contract fails here rather than with an
	/// ArgumentNullException.
	/// </summary>
	public OrderChangeDiplomaticContractOptionCount(DiplomaticContract diplomaticContract, int optionCount) : this(diplomaticContract.GUID, optionCount)
	{
	}

	/// <summary>
	/// The count is stored as given, with no range check.
	/// </summary>
	public OrderChangeDiplomaticContractOptionCount(GameEntityGUID contractGuid, int optionCount)
	{
		this.ContractGUID = contractGuid;
		this.OptionCount = optionCount;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.ContractGUID);
		writer.Write(this.OptionCount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = reader.ReadUInt64();
		this.OptionCount = reader.ReadInt32();
	}

	public override string ToString()
	{
		// The contract GUID is shown with the X8 hexadecimal format.
		return string.Format("{0}, ContractGUID {1:X8} OptionCount: {2}.", base.ToString(), this.ContractGUID, this.OptionCount);
	}
}
