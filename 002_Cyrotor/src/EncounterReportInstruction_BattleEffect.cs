/*
 * Records one battle effect change in an encounter report: the effect name, its state, and the
 * encounter GUIDs of the initiator and target. GetRealizationEvents looks the effect up in the
 * battle effect database, maps its state to a realization event name, and adds one event for the
 * director when that name exists and the director finds it interesting. Pack and Unpack carry the
 * fields after the base instruction's data, in one fixed order that both must keep.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.IO;

public class EncounterReportInstruction_BattleEffect : EncounterReportInstruction
{
	public EncounterReportInstruction_BattleEffect()
	{
	}

	/// <summary>
	/// A null initiator or target is stored as GameEntityGUID.Zero rather than rejected, and the
	/// associated action id given to the base is always 0.
	/// </summary>
	public EncounterReportInstruction_BattleEffect(double startTime, StaticString battleEffectName, BattleEffectState battleEffectState, IEncounterEntity initiator, IEncounterEntity target) : base(startTime, 0U)
	{
		this.BattleEffectName = battleEffectName;
		this.BattleEffectState = battleEffectState;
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

	/// <summary>
	/// Once the effect reaches Finished the instruction is never imperative; in every other state
	/// it takes the base value.
	/// </summary>
	public override bool IsImperative
	{
		get
		{
			return this.BattleEffectState != BattleEffectState.Finished && base.IsImperative;
		}
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_BattleEffect.defaultName;
		}
	}

	public StaticString BattleEffectName { get; private set; }

	public BattleEffectState BattleEffectState { get; private set; }

	public GameEntityGUID InitiatorEncounterGUID { get; private set; }

	public GameEntityGUID TargetEncounterGUID { get; private set; }

	/// <summary>
	/// Adds nothing when the database is missing, the name is unknown, the state has no event name,
	/// or the director ignores that event. A failed entity lookup leaves that entity null, and the
	/// event is still added.
	/// </summary>
	public override void GetRealizationEvents(Director_Encounter director, IGalaxyEncounterEntityRepository entityRepository, ref List<EncounterRealizationEvent> eventsListToFill)
	{
		base.GetRealizationEvents(director, entityRepository, ref eventsListToFill);
		IDatabase<BattleEffectDefinition> database = Databases.GetDatabase<BattleEffectDefinition>(false);
		if (database == null)
		{
			return;
		}
		BattleEffectDefinition battleEffectDefinition = null;
		if (database.TryGetValue(this.BattleEffectName, out battleEffectDefinition))
		{
			StaticString staticString = battleEffectDefinition.GetRealizationEventNameByState(this.BattleEffectState);
			if (staticString == null)
			{
				return;
			}
			if (!director.IsEventInterestingForDirector(staticString))
			{
				return;
			}
			IGalaxyEncounterEntity initiatorEntity = null;
			entityRepository.TryGetValue(this.InitiatorEncounterGUID, out initiatorEntity);
			IGalaxyEncounterEntity targetEntity = null;
			entityRepository.TryGetValue(this.TargetEncounterGUID, out targetEntity);
			eventsListToFill.Add(new EncounterRealizationEvent(staticString, initiatorEntity, targetEntity, this.StartTime, 0U));
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name is written as an empty string, which Unpack turns back into null, so null
		// and empty names both read back as null.
		if (this.BattleEffectName != null)
		{
			writer.Write(this.BattleEffectName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		// The order here (name, state as int, initiator, then target as 64-bit values) must match
		// Unpack exactly.
		writer.Write((int)this.BattleEffectState);
		writer.Write((ulong)this.InitiatorEncounterGUID);
		writer.Write((ulong)this.TargetEncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		string text = reader.ReadString();
		if (!string.IsNullOrEmpty(text))
		{
			this.BattleEffectName = text;
		}
		else
		{
			this.BattleEffectName = null;
		}
		this.BattleEffectState = (BattleEffectState)reader.ReadInt32();
		this.InitiatorEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0} - {1}: state={2} initiator={3} target={4}", new object[]
		{
			base.DisplayInformation(offset),
			this.BattleEffectName,
			this.BattleEffectState,
			this.InitiatorEncounterGUID,
			this.TargetEncounterGUID
		});
	}

	private static StaticString defaultName = "BattleEffect";
}
