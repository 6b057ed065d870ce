/*
 * Captures a salvo at launch for the encounter report, copying out of live simulation objects the
 * data needed to replay it. This covers the salvo definition name from the launcher's weapon
 * module, hit time, projectile count, shooting duration, maximum health, accuracy, the miss flag,
 * the line-of-sight index, and the GUIDs and types of weapon, salvo, target and sub-target. The
 * constructor throws when the salvo, its launcher, its target or its salvo definition is missing.
 * Pack and Unpack then carry only these copied values, in a fixed order.
 */
using Cyrotor;
using System;
using System.IO;

public class EncounterReportInstruction_CreateSalvo : EncounterReportInstruction
{
	public EncounterReportInstruction_CreateSalvo()
	{
	}

	/// <summary>
	/// Unlike most instructions here it forwards a caller-supplied associated action id to the
	/// base. Shooting duration is read from the launcher's weapon properties, while maximum health
	/// and accuracy are read from the salvo's own properties.
	/// </summary>
	public EncounterReportInstruction_CreateSalvo(double startTime, BattleSimulationSalvo salvo, int lineOfSightIndex, uint associatedActionId) : base(startTime, associatedActionId)
	{
		if (salvo == null)
		{
			throw new ArgumentNullException("salvo");
		}
		if (salvo.Launcher == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The salvo's launcher is null.");
		}
		if (salvo.Target == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The salvo's target is null.");
		}
		SalvoDefinition salvoDefinition = salvo.Launcher.WeaponModuleDefinition.GetSalvoDefinition();
		if (salvoDefinition == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("Trying to generate a salvo creation instruction without having a salvo definition.");
		}
		this.SalvoDefinitionName = salvoDefinition.Name;
		this.HitTime = salvo.HitTime;
		this.ProjectilesCount = salvo.ProjectilesCount;
		this.ShootingDuration = salvo.Launcher.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ShootingDuration);
		this.WeaponEncounterGUID = salvo.Launcher.EncounterEntityGUID;
		this.SalvoEncounterGUID = salvo.EncounterEntityGUID;
		this.TargetEncounterGUID = salvo.Target.EncounterEntityGUID;
		this.TargetType = salvo.Target.Type;
		this.SubTargetEncounterGUID = salvo.SubTarget.EncounterEntityGUID;
		this.SubTargetType = salvo.SubTarget.Type;
		this.SalvoMaxmumHealth = salvo.GetPropertyValue(SimulationProperties.Salvo.MaximumHealth);
		this.Miss = salvo.Miss;
		this.accuracy = salvo.GetPropertyValue(SimulationProperties.ShipModule_Weapon.Accuracy);
		this.LineOfSightIndex = lineOfSightIndex;
	}

	/// <summary>
	/// Always reported as active, whatever the base would say.
	/// </summary>
	public override bool IsActive
	{
		get
		{
			return true;
		}
	}

	public override bool IsImperative
	{
		get
		{
			return base.IsImperative;
		}
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_CreateSalvo.defaultName;
		}
	}

	public StaticString SalvoDefinitionName { get; private set; }

	public double HitTime { get; private set; }

	public bool Miss { get; private set; }

	public int ProjectilesCount { get; private set; }

	public double ShootingDuration { get; private set; }

	public float SalvoMaxmumHealth { get; private set; }

	public GameEntityGUID WeaponEncounterGUID { get; private set; }

	public GameEntityGUID SalvoEncounterGUID { get; private set; }

	public GameEntityGUID TargetEncounterGUID { get; private set; }

	public EncounterEntityType TargetType { get; private set; }

	public GameEntityGUID SubTargetEncounterGUID { get; private set; }

	public EncounterEntityType SubTargetType { get; private set; }

	public int LineOfSightIndex { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null definition name is written as an empty string and read back as null.
		if (this.SalvoDefinitionName != null)
		{
			writer.Write(this.SalvoDefinitionName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		// Miss is written before ShootingDuration, which differs from the order the properties are
		// declared in. The full sequence (hit time, miss, shooting duration, count, the GUID and
		// type block, health, accuracy, line of sight) must match Unpack field for field.
		writer.Write(this.HitTime);
		writer.Write(this.Miss);
		writer.Write(this.ShootingDuration);
		writer.Write(this.ProjectilesCount);
		writer.Write((ulong)this.WeaponEncounterGUID);
		writer.Write((ulong)this.SalvoEncounterGUID);
		writer.Write((ulong)this.TargetEncounterGUID);
		writer.Write((int)this.TargetType);
		writer.Write((ulong)this.SubTargetEncounterGUID);
		writer.Write((int)this.SubTargetType);
		writer.Write(this.SalvoMaxmumHealth);
		writer.Write(this.accuracy);
		writer.Write(this.LineOfSightIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		string text = reader.ReadString();
		if (!string.IsNullOrEmpty(text))
		{
			this.SalvoDefinitionName = text;
		}
		else
		{
			this.SalvoDefinitionName = null;
		}
		this.HitTime = reader.ReadDouble();
		this.Miss = reader.ReadBoolean();
		this.ShootingDuration = reader.ReadDouble();
		this.ProjectilesCount = reader.ReadInt32();
		this.WeaponEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.SalvoEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetType = (EncounterEntityType)reader.ReadInt32();
		this.SubTargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.SubTargetType = (EncounterEntityType)reader.ReadInt32();
		this.SalvoMaxmumHealth = reader.ReadSingle();
		this.accuracy = reader.ReadSingle();
		this.LineOfSightIndex = reader.ReadInt32();
	}

	protected override string DisplayInformation(string offset)
	{
		// Placeholders are numbered by argument position, not by their order in the text: accuracy
		// and miss are arguments 9 and 10 but appear first. Hit time is padded to three integer
		// digits and two decimals, so 7.5 shows as 007.50.
		return string.Format("{0} - {1}#{2}: accuracy={9} miss={10} hitTime={3:000.00} weapon={4} target={5}#{6} subTarget={7}#{8}", new object[]
		{
			base.DisplayInformation(offset),
			this.SalvoDefinitionName,
			this.SalvoEncounterGUID,
			this.HitTime,
			this.GetWeaponName(),
			this.TargetType,
			this.TargetEncounterGUID,
			this.SubTargetType,
			this.SubTargetEncounterGUID,
			this.accuracy,
			this.Miss
		});
	}

	/// <summary>
	/// Shows the weapon only as the text of its GUID.
	/// </summary>
	private string GetWeaponName()
	{
		return this.WeaponEncounterGUID.ToString();
	}

	private static StaticString defaultName = "CreateSalvo";

	/// <summary>
	/// Has no public property; it is packed, unpacked and shown in DisplayInformation only.
	/// </summary>
	private float accuracy;
}
