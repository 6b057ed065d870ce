/*
 * Records a generic encounter event: its type, the initiator and target GUIDs (Zero when absent),
 * and a caller-supplied associated action id. GetRealizationEvents turns it into a realization
 * event by looking up the event type in the DictionaryDefault mapping from the database, then
 * filtering on director interest and on whether the entities found are tracked by the director.
 * IsActive marks attack and squadron match phases, while IsImperative depends on the initiator and
 * on sub-instructions. Pack and Unpack carry the type and both GUIDs after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.IO;

public class EncounterReportInstruction_Event : EncounterReportInstruction
{
	public EncounterReportInstruction_Event()
	{
	}

	public EncounterReportInstruction_Event(double startTime, EncounterEventType eventType, IEncounterEntity initiator, IEncounterEntity target, uint associatedActionId) : base(startTime, associatedActionId)
	{
		this.EventType = eventType;
		if (initiator != null)
		{
			this.InitiatorEncounterGUID = initiator.EncounterEntityGUID;
		}
		else
		{
			this.InitiatorEncounterGUID = GameEntityGUID.Zero;
		}
		if (target != null)
		{
			this.TargetEncounterGUID = target.EncounterEntityGUID;
		}
		else
		{
			this.TargetEncounterGUID = GameEntityGUID.Zero;
		}
	}

	public override bool IsImperative
	{
		get
		{
			// True when there is no initiator (its GUID is Zero) or when the base holds at least
			// one sub-instruction. An event that has an initiator and no sub-instructions is not
			// imperative.
			return !(this.InitiatorEncounterGUID != GameEntityGUID.Zero) || base.SubInstructions.Count > 0;
		}
	}

	public override bool IsActive
	{
		get
		{
			// Only these eight event types count as active; every other type is inactive.
			return this.EventType == EncounterEventType.Attack_Preparation || this.EventType == EncounterEventType.Attack_Start || this.EventType == EncounterEventType.LastPhaseStart || this.EventType == EncounterEventType.Squadron_MatchImminent_Assault || this.EventType == EncounterEventType.Squadron_MatchImminent_Chase || this.EventType == EncounterEventType.Squadron_MatchImminent_Duel || this.EventType == EncounterEventType.Squadron_MatchAction_PrepareAttack || this.EventType == EncounterEventType.Squadron_MatchAction_Attack;
		}
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_Event.defaultName;
		}
	}

	public EncounterEventType EventType { get; private set; }

	public GameEntityGUID InitiatorEncounterGUID { get; private set; }

	public GameEntityGUID TargetEncounterGUID { get; private set; }

	/// <summary>
	/// Adds nothing when the database or dictionary is missing, the event type has no mapping, or
	/// the director ignores the event. An entity that is found but not tracked by the director
	/// suppresses the event, while an entity that is not found does not: it is passed as null.
	/// Unlike the battle effect, hit and spawn events, this one forwards the associated action id.
	/// </summary>
	public override void GetRealizationEvents(Director_Encounter director, IGalaxyEncounterEntityRepository entityRepository, ref List<EncounterRealizationEvent> eventsListToFill)
	{
		base.GetRealizationEvents(director, entityRepository, ref eventsListToFill);
		IDatabase<EncounterEventToRealizationEventDictionaryDefinition> database = Databases.GetDatabase<EncounterEventToRealizationEventDictionaryDefinition>(false);
		if (database == null)
		{
			return;
		}
		EncounterEventToRealizationEventDictionaryDefinition encounterEventToRealizationEventDictionaryDefinition = null;
		if (database.TryGetValue(EncounterReportInstruction_Event.realizationEventDictionaryName, out encounterEventToRealizationEventDictionaryDefinition))
		{
			StaticString staticString = null;
			if (encounterEventToRealizationEventDictionaryDefinition.TryGetRealizationEventName(this.EventType, out staticString))
			{
				if (!director.IsEventInterestingForDirector(staticString))
				{
					return;
				}
				IGalaxyEncounterEntity initiatorEncounterEntity = null;
				entityRepository.TryGetValue(this.InitiatorEncounterGUID, out initiatorEncounterEntity);
				if (initiatorEncounterEntity != null && !initiatorEncounterEntity.IsTrackedByDirector)
				{
					return;
				}
				IGalaxyEncounterEntity targetEncounterEntity = null;
				entityRepository.TryGetValue(this.TargetEncounterGUID, out targetEncounterEntity);
				if (targetEncounterEntity != null && !targetEncounterEntity.IsTrackedByDirector)
				{
					return;
				}
				eventsListToFill.Add(new EncounterRealizationEvent(staticString, initiatorEncounterEntity, targetEncounterEntity, this.StartTime, base.AssociatedActionId));
			}
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.EventType);
		writer.Write((ulong)this.InitiatorEncounterGUID);
		writer.Write((ulong)this.TargetEncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EventType = (EncounterEventType)reader.ReadInt32();
		this.InitiatorEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0} - {1}: initiator={2} target={3}", new object[]
		{
			base.DisplayInformation(offset),
			this.EventType,
			this.GetInitiatorName(),
			this.GetTargetName()
		});
	}

	/// <summary>
	/// Initiator and target are shown only as the text of their GUIDs.
	/// </summary>
	private string GetInitiatorName()
	{
		return this.InitiatorEncounterGUID.ToString();
	}

	private string GetTargetName()
	{
		return this.TargetEncounterGUID.ToString();
	}

	private static StaticString defaultName = "Event";

	/// <summary>
	/// Key of the single dictionary definition used to map event types to realization event names.
	/// </summary>
	private static StaticString realizationEventDictionaryName = "DictionaryDefault";
}
