/*
 * Records a salvo hitting a target: the salvo, weapon and target GUIDs (Zero for any that is
 * missing) and the theoretical damage. GetRealizationEvents emits a Hit realization event between
 * weapon and target when the director is interested. Pack and Unpack carry the three GUIDs and
 * then the damage as a float, in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.IO;

public class EncounterReportInstruction_Hit : EncounterReportInstruction
{
	public EncounterReportInstruction_Hit()
	{
	}

	public EncounterReportInstruction_Hit(double startTime, IEncounterEntity salvo, IEncounterEntity weapon, IEncounterEntity target, float theoreticalDamages) : base(startTime, 0U)
	{
		if (salvo != null)
		{
			this.SalvoEncounterGUID = salvo.EncounterEntityGUID;
		}
		else
		{
			this.SalvoEncounterGUID = GameEntityGUID.Zero;
		}
		if (weapon != null)
		{
			this.WeaponEncounterGUID = weapon.EncounterEntityGUID;
		}
		else
		{
			this.WeaponEncounterGUID = GameEntityGUID.Zero;
		}
		if (target != null)
		{
			this.TargetEncounterGUID = target.EncounterEntityGUID;
		}
		else
		{
			this.TargetEncounterGUID = GameEntityGUID.Zero;
		}
		this.TheoreticalDamages = theoreticalDamages;
	}

	/// <summary>
	/// Always imperative, whatever the base would say.
	/// </summary>
	public override bool IsImperative
	{
		get
		{
			return true;
		}
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_Hit.defaultName;
		}
	}

	public GameEntityGUID SalvoEncounterGUID { get; private set; }

	public GameEntityGUID WeaponEncounterGUID { get; private set; }

	public GameEntityGUID TargetEncounterGUID { get; private set; }

	public float TheoreticalDamages { get; private set; }

	public override void GetRealizationEvents(Director_Encounter director, IGalaxyEncounterEntityRepository entityRepository, ref List<EncounterRealizationEvent> eventsListToFill)
	{
		base.GetRealizationEvents(director, entityRepository, ref eventsListToFill);
		if (!director.IsEventInterestingForDirector(EncounterReportInstruction_Hit.hitRealizationEventName))
		{
			return;
		}
		// The weapon, not the salvo, is passed as the event's initiator, and the salvo GUID plays
		// no part here. Entities that are not found are passed as null, and the event is still
		// added.
		IGalaxyEncounterEntity weaponEntity = null;
		entityRepository.TryGetValue(this.WeaponEncounterGUID, out weaponEntity);
		IGalaxyEncounterEntity targetEntity = null;
		entityRepository.TryGetValue(this.TargetEncounterGUID, out targetEntity);
		eventsListToFill.Add(new EncounterRealizationEvent(EncounterReportInstruction_Hit.hitRealizationEventName, weaponEntity, targetEntity, this.StartTime, 0U));
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.SalvoEncounterGUID);
		writer.Write((ulong)this.WeaponEncounterGUID);
		writer.Write((ulong)this.TargetEncounterGUID);
		// The damage is packed and unpacked, but neither GetRealizationEvents nor
		// DisplayInformation uses it.
		writer.Write(this.TheoreticalDamages);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SalvoEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.WeaponEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TheoreticalDamages = reader.ReadSingle();
	}

	protected override string DisplayInformation(string offset)
	{
		// The initiator label shows the salvo GUID.
		return string.Format("{0}: initiator={1} weapon={2} target={3}", new object[]
		{
			base.DisplayInformation(offset),
			this.SalvoEncounterGUID,
			this.WeaponEncounterGUID,
			this.TargetEncounterGUID
		});
	}

	private static StaticString defaultName = "Hit";

	/// <summary>
	/// Same text as the instruction name, but one names the instruction and this one the
	/// realization event checked with the director.
	/// </summary>
	private static StaticString hitRealizationEventName = "Hit";
}
