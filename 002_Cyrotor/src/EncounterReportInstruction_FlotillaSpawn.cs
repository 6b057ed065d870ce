/*
 * Records that an entity's flotilla spawns, storing the entity's GUID and the delay before it
 * arrives. GetRealizationEvents emits an Arrival realization event dated at the start time plus
 * that delay, if the director is interested in it. Pack and Unpack carry the GUID and then the
 * delay.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.IO;

public class EncounterReportInstruction_FlotillaSpawn : EncounterReportInstruction
{
	public EncounterReportInstruction_FlotillaSpawn()
	{
	}

	/// <summary>
	/// The arrivalDuration argument is stored as DelayBeforeArrival, an offset from startTime
	/// rather than an absolute time.
	/// </summary>
	public EncounterReportInstruction_FlotillaSpawn(double startTime, IEncounterEntity entity, double arrivalDuration) : base(startTime, 0U)
	{
		if (entity == null)
		{
			throw new ArgumentNullException("entity");
		}
		this.EntityEncounterGUID = entity.EncounterEntityGUID;
		this.DelayBeforeArrival = arrivalDuration;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_FlotillaSpawn.defaultName;
		}
	}

	public GameEntityGUID EntityEncounterGUID { get; private set; }

	public double DelayBeforeArrival { get; private set; }

	public override void GetRealizationEvents(Director_Encounter director, IGalaxyEncounterEntityRepository entityRepository, ref List<EncounterRealizationEvent> eventsListToFill)
	{
		base.GetRealizationEvents(director, entityRepository, ref eventsListToFill);
		if (!director.IsEventInterestingForDirector(EncounterReportInstruction_FlotillaSpawn.arrivalRealizationEventName))
		{
			return;
		}
		IGalaxyEncounterEntity value = null;
		entityRepository.TryGetValue(this.EntityEncounterGUID, out value);
		// For example, a start time of 12.0 and a delay of 3.5 date the event at 15.5. An entity
		// that is not found still produces an event, with a null entity.
		double arrivalTime = this.StartTime + this.DelayBeforeArrival;
		eventsListToFill.Add(new EncounterRealizationEvent(EncounterReportInstruction_FlotillaSpawn.arrivalRealizationEventName, value, arrivalTime, 0U));
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EntityEncounterGUID);
		writer.Write(this.DelayBeforeArrival);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DelayBeforeArrival = reader.ReadDouble();
	}

	protected override string DisplayInformation(string offset)
	{
		// Shows the computed arrival time, not the delay.
		return string.Format("{0}: target={1} at={2:000.00}", base.DisplayInformation(offset), this.EntityEncounterGUID, this.StartTime + this.DelayBeforeArrival);
	}

	private static StaticString defaultName = "FlotillaSpawn";

	private static StaticString arrivalRealizationEventName = "Arrival";
}
