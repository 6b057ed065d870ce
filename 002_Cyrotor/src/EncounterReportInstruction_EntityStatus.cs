/*
 * Records a status change for one encounter entity, stored as the entity's GUID and an
 * EncounterEntityStatus value. Pack writes the GUID and then the status as an int, and Unpack
 * reads them back in that order.
 */
using Cyrotor;
using System;
using System.IO;

public class EncounterReportInstruction_EntityStatus : EncounterReportInstruction
{
	public EncounterReportInstruction_EntityStatus()
	{
	}

	/// <summary>
	/// A null entity throws ArgumentNullException before any field is set.
	/// </summary>
	public EncounterReportInstruction_EntityStatus(double startTime, IEncounterEntity entity, EncounterEntityStatus status) : base(startTime, 0U)
	{
		if (entity == null)
		{
			throw new ArgumentNullException("entity");
		}
		this.EntityEncounterGUID = entity.EncounterEntityGUID;
		this.EntityStatus = status;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_EntityStatus.defaultName;
		}
	}

	public GameEntityGUID EntityEncounterGUID { get; private set; }

	public EncounterEntityStatus EntityStatus { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EntityEncounterGUID);
		// The status travels as its underlying int, so changing the enum's values would change how
		// stored reports are read.
		writer.Write((int)this.EntityStatus);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.EntityStatus = (EncounterEntityStatus)reader.ReadInt32();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}: target={1} status={2}", base.DisplayInformation(offset), this.EntityEncounterGUID, this.EntityStatus);
	}

	private static StaticString defaultName = "EntityStatus";
}
