/*
 * An order that sets the duration of each phase of an encounter, plus the start time and total
 * duration of the battle phases. The constructor rejects a null duration array. Pack writes the
 * GUID, a count-prefixed array of doubles, then the two times, and Unpack reads them back in that
 * order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterPhasesDuration : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderSetEncounterPhasesDuration";

	public OrderSetEncounterPhasesDuration(GameEntityGUID encounterGUID, double[] phasesDuration, double battlePhasesStartTime, double battlePhasesTotalDuration)
	{
		// Pack reads PhasesDuration.Length, so a null array is refused here with
		// ArgumentNullException.
		if (phasesDuration == null)
		{
			throw new ArgumentNullException("phasesDuration");
		}
		this.EncounterGUID = encounterGUID;
		this.PhasesDuration = phasesDuration;
		this.BattlePhasesStartTime = battlePhasesStartTime;
		this.BattlePhasesTotalDuration = battlePhasesTotalDuration;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterPhasesDuration.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public double[] PhasesDuration { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public double BattlePhasesStartTime { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public double BattlePhasesTotalDuration { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		writer.Write(this.PhasesDuration.Length);
		for (int i = 0; i < this.PhasesDuration.Length; i++)
		{
			writer.Write(this.PhasesDuration[i]);
		}
		writer.Write(this.BattlePhasesStartTime);
		writer.Write(this.BattlePhasesTotalDuration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		// Each duration is an eight-byte double, so three phases need 24 bytes after the count.
		// The two trailing doubles follow the array.
		int phaseCount = OrderSetEncounterPhasesDuration.ReadCount(reader, 8);
		this.PhasesDuration = new double[phaseCount];
		for (int i = 0; i < phaseCount; i++)
		{
			this.PhasesDuration[i] = reader.ReadDouble();
		}
		this.BattlePhasesStartTime = reader.ReadDouble();
		this.BattlePhasesTotalDuration = reader.ReadDouble();
	}

	/// <summary>
	/// Throws InvalidDataException for a negative count or, on a seekable stream, for a count whose
	/// size exceeds the bytes left.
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
