/*
 * An order that applies one EncounterContenderState to a list of contenders in an encounter, each
 * identified by an empire index and a group index. The public constructors either take a ready
 * list or build a one-element list through the private constructor, which starts an empty list.
 * Pack writes the encounter GUID, the state as an int, then a count followed by each entry's own
 * Pack. Unpack reads the same layout back and validates the count first.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterContendersState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderSetEncounterContenderState";

	/// <summary>
	/// The parameters come as group then empire here, while EncounterContenderData takes empire
	/// then group.
	/// </summary>
	public OrderSetEncounterContendersState(GameEntityGUID encounterGUID, int groupIndex, int empireIndex, EncounterContenderState contenderState) : this(encounterGUID, contenderState)
	{
		OrderSetEncounterContendersState.EncounterContenderData item = new OrderSetEncounterContendersState.EncounterContenderData(empireIndex, groupIndex);
		this.ContendersData.Add(item);
	}

	public OrderSetEncounterContendersState(GameEntityGUID encounterGUID, OrderSetEncounterContendersState.EncounterContenderData contenderData, EncounterContenderState contenderState) : this(encounterGUID, contenderState)
	{
		this.ContendersData.Add(contenderData);
	}

	/// <summary>
	/// Keeps the caller's list itself rather than a copy, so later changes to that list show up in
	/// this order.
	/// </summary>
	public OrderSetEncounterContendersState(GameEntityGUID encounterGUID, List<OrderSetEncounterContendersState.EncounterContenderData> contendersData, EncounterContenderState contenderState)
	{
		this.EncounterGUID = encounterGUID;
		this.ContenderState = contenderState;
		this.ContendersData = contendersData;
	}

	private OrderSetEncounterContendersState(GameEntityGUID encounterGUID, EncounterContenderState contenderState)
	{
		this.EncounterGUID = encounterGUID;
		this.ContenderState = contenderState;
		this.ContendersData = new List<OrderSetEncounterContendersState.EncounterContenderData>();
	}

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterContendersState.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public List<OrderSetEncounterContendersState.EncounterContenderData> ContendersData { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public EncounterContenderState ContenderState { get; private set; }

	/// <summary>
	/// A single contender entry, sent as two Int32 values (eight bytes on the wire) with the empire
	/// index first.
	/// </summary>
	public class EncounterContenderData
	{
		/// <summary>
		/// The -1 values mark an entry that is not yet filled; Unpack overwrites both.
		/// </summary>
		public EncounterContenderData()
		{
			this.EmpireIndex = -1;
			this.GroupIndex = -1;
		}

		public EncounterContenderData(int empireIndex, int groupIndex)
		{
			this.EmpireIndex = empireIndex;
			this.GroupIndex = groupIndex;
		}

		public int EmpireIndex { get; private set; }

		public int GroupIndex { get; private set; }

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.EmpireIndex);
			writer.Write(this.GroupIndex);
		}

		public void Unpack(BinaryReader reader)
		{
			this.EmpireIndex = reader.ReadInt32();
			this.GroupIndex = reader.ReadInt32();
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		writer.Write((int)this.ContenderState);
		writer.Write(this.ContendersData.Count);
		for (int i = 0; i < this.ContendersData.Count; i++)
		{
			this.ContendersData[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.ContenderState = (EncounterContenderState)reader.ReadInt32();
		// Each entry is two Int32 values, so a count of 3 needs 24 bytes remaining in a seekable
		// stream.
		int contenderCount = OrderSetEncounterContendersState.ReadCount(reader, 8);
		// Entries are appended to any list already present. A fresh list, pre-sized to the count,
		// is made only when none exists.
		if (this.ContendersData == null)
		{
			this.ContendersData = new List<OrderSetEncounterContendersState.EncounterContenderData>(contenderCount);
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderSetEncounterContendersState.EncounterContenderData encounterContenderData = new OrderSetEncounterContendersState.EncounterContenderData();
			encounterContenderData.Unpack(reader);
			this.ContendersData.Add(encounterContenderData);
		}
	}

	/// <summary>
	/// Rejects a negative count, or one whose byte size outruns the rest of a seekable stream. Long
	/// arithmetic avoids overflow.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream baseStream = reader.BaseStream;
		if (count < 0 || (baseStream.CanSeek && (long)count * elementSize > baseStream.Length - baseStream.Position))
		{
			throw new InvalidDataException();
		}
		return count;
	}
}
