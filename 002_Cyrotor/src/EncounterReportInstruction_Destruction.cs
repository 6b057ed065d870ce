/*
 * Records the destruction of one encounter entity, storing its GUID and how long the destruction
 * lasts. Pack writes the duration before the GUID, and Unpack must read them in that same order.
 */
using Cyrotor;
using System;
using System.IO;

public class EncounterReportInstruction_Destruction : EncounterReportInstruction
{
	public EncounterReportInstruction_Destruction()
	{
	}

	/// <summary>
	/// A null entity throws ArgumentNullException. The duration is stored as given, with no range
	/// check.
	/// </summary>
	public EncounterReportInstruction_Destruction(double startTime, IEncounterEntity entity, double destructionDuration) : base(startTime, 0U)
	{
		if (entity == null)
		{
			throw new ArgumentNullException("entity");
		}
		this.EntityEncounterGUID = entity.EncounterEntityGUID;
		this.DestructionDuration = destructionDuration;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_Destruction.defaultName;
		}
	}

	public double DestructionDuration { get; private set; }

	public GameEntityGUID EntityEncounterGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DestructionDuration);
		writer.Write((ulong)this.EntityEncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DestructionDuration = reader.ReadDouble();
		this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	protected override string DisplayInformation(string offset)
	{
		// The duration is shown with three integer digits and two decimals, so 2.5 prints as
		// 002.50.
		return string.Format("{0}: entity={1} duration={2:000.00}", base.DisplayInformation(offset), this.EntityEncounterGUID, this.DestructionDuration);
	}

	private static StaticString defaultName = "Destruction";
}
