/*
 * Describes a request to apply a batch of term changes to a diplomatic contract. It carries a flag
 * telling the preprocessor whether to simulate applying the terms. Pack writes the contract GUID,
 * a 32-bit count, each change through its own Pack, and finally the flag; Unpack rebuilds the list
 * in the same order. The constructor rejects a null contract and a null or empty change list, and
 * keeps its own copy of the list.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;

public class OrderChangeDiplomaticContractTermsCollection : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderChangeDiplomaticContractTermsCollection";

	[Flow(Order.Control.Serialize)]
	public GameEntityGUID ContractGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public List<DiplomaticTermChange> DiplomaticTermChanges
	{
		get;
		private set;
	}

	[Flow(Order.Control.Serialize)]
	public bool SimulateTermsApplicationOnPreprocessor
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractTermsCollection.AuthenticationPath;
		}
	}

	public OrderChangeDiplomaticContractTermsCollection(DiplomaticContract contract, List<DiplomaticTermChange> diplomaticTermChanges, bool simulateTermsApplicationOnPreprocessor = false)
	{
		if (contract == null)
		{
			throw new ArgumentNullException("contract");
		}
		// An empty list is rejected just like a null one, both with ArgumentNullException, so
		// every order built here holds at least one change.
		if (diplomaticTermChanges == null || diplomaticTermChanges.Count == 0)
		{
			throw new ArgumentNullException("diplomaticTermChanges");
		}
		this.ContractGUID = contract.GUID;
		// Copies the list, so adding or removing items in the caller's list later does not change
		// this order, though the items themselves are shared.
		this.DiplomaticTermChanges = new List<DiplomaticTermChange>(diplomaticTermChanges);
		this.SimulateTermsApplicationOnPreprocessor = simulateTermsApplicationOnPreprocessor;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.ContractGUID);
		// The count prefix tells Unpack how many changes follow; each change writes its own fields
		// through DiplomaticTermChange.Pack.
		writer.Write(this.DiplomaticTermChanges.Count);
		for (int i = 0; i < this.DiplomaticTermChanges.Count; i++)
		{
			DiplomaticTermChange diplomaticTermChange = this.DiplomaticTermChanges[i];
			diplomaticTermChange.Pack(writer);
		}
		writer.Write(this.SimulateTermsApplicationOnPreprocessor);
	}

	public override string ToString()
	{
		// Only the contract GUID is shown; the term changes and the flag are left out.
		return base.ToString() + string.Format(", ContractGUID {0:X8}.", this.ContractGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.ContractGUID = reader.ReadUInt64();
		// A negative count throws InvalidDataException; a count of 0 leaves an empty list and goes
		// straight to reading the flag.
		int capacity = reader.ReadInt32();
		if (capacity < 0)
		{
			throw new InvalidDataException("Invalid diplomatic term change count.");
		}
		this.DiplomaticTermChanges = new List<DiplomaticTermChange>();
		for (int i = 0; i < capacity; i++)
		{
			// The list starts empty, so index i is always the element just added, and each change
			// fills itself from the reader.
			this.DiplomaticTermChanges.Add(new DiplomaticTermChange());
			this.DiplomaticTermChanges[i].Unpack(reader);
		}
		this.SimulateTermsApplicationOnPreprocessor = reader.ReadBoolean();
	}
}
