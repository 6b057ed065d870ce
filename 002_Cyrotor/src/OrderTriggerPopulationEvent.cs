/*
 * Carries an empire's request to trigger one or more population events against a context entity,
 * and serializes it for transport. Pack writes the base order fields, the empire index, the
 * context GUID as a 64-bit value, and then a count-prefixed list of definition names. Unpack reads
 * them back in the same order, so the two methods must change together.
 */
using System;
using System.IO;
using Cyrotor.Unity.Game.Orders;

public class OrderTriggerPopulationEvent : Cyrotor.Unity.Game.Orders.Order
{
	public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameServer/OrderTriggerPopulationEvent";

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderTriggerPopulationEvent.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ClientReadOnly)]
	public int EmpireIndex { get; private set; }
	[Order.Flow(Order.Control.ClientReadOnly)]
	public GameEntityGUID ContextGUID { get; private set; }
	[Order.Flow(Order.Control.ClientReadOnly)]
	public Cyrotor.StaticString[] PopulationEventDefinitions { get; private set; }

	/// <summary>
	/// Only the empire's index and the context's GUID are stored, not the objects themselves. The
	/// definitions array is kept by reference.
	/// </summary>
	public OrderTriggerPopulationEvent(Empire empire, Cyrotor.StaticString[] populationEventDefinitions, IGameEntity context)
	{
		this.EmpireIndex = empire.Index;
		this.PopulationEventDefinitions = populationEventDefinitions;
		this.ContextGUID = context.GUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndex);
		writer.Write((UInt64) ContextGUID);
		// The count prefix is what lets Unpack size its array. The array must not be null here,
		// because its Length is read.
		writer.Write(PopulationEventDefinitions.Length);
		for (int i = 0; i < PopulationEventDefinitions.Length; i++)
		{
			writer.Write(PopulationEventDefinitions[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		EmpireIndex = reader.ReadInt32();
		ContextGUID = (GameEntityGUID) reader.ReadUInt64();
		int populationEventDefinitionsLength = ReadCount(reader);
		PopulationEventDefinitions = new Cyrotor.StaticString[populationEventDefinitionsLength];
		for (int i = 0; i < PopulationEventDefinitions.Length; i++)
		{
			PopulationEventDefinitions[i] = reader.ReadString();
		}
	}

	/// <summary>
	/// Reads an element count and, on a seekable stream, rejects a count larger than the bytes
	/// left, since each written string takes at least one byte. For example, length 20, position 12
	/// and count 10 give 10 &gt; 8, which throws EndOfStreamException before anything is allocated.
	/// On a non-seekable stream the count is used as read.
	/// </summary>
	private static int ReadCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && count > stream.Length - stream.Position)
		{
			throw new EndOfStreamException();
		}
		return count;
	}
}
