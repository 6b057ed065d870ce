/*
 * Records a medal awarded to one encounter entity, storing the entity's GUID and the medal name.
 * Pack writes the GUID and then the name, storing a null name as an empty string, and Unpack turns
 * an empty string back into null.
 */
using Cyrotor;
using System;
using System.IO;

public class EncounterReportInstruction_Medal : EncounterReportInstruction
{
	public EncounterReportInstruction_Medal()
	{
	}

	/// <summary>
	/// A null entity throws ArgumentNullException; a null medal name is allowed.
	/// </summary>
	public EncounterReportInstruction_Medal(double startTime, IEncounterEntity entity, StaticString medalName) : base(startTime, 0U)
	{
		if (entity == null)
		{
			throw new ArgumentNullException("entity");
		}
		this.EntityEncounterGUID = entity.EncounterEntityGUID;
		this.MedalName = medalName;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_Medal.defaultName;
		}
	}

	public GameEntityGUID EntityEncounterGUID { get; private set; }

	public StaticString MedalName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EntityEncounterGUID);
		if (this.MedalName != null)
		{
			writer.Write(this.MedalName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		string text = reader.ReadString();
		if (!string.IsNullOrEmpty(text))
		{
			this.MedalName = text;
		}
		else
		{
			this.MedalName = null;
		}
	}

	protected override string DisplayInformation(string offset)
	{
		// A null medal name formats as empty text.
		return string.Format("{0}: target={1} medal={2}", base.DisplayInformation(offset), this.EntityEncounterGUID, this.MedalName);
	}

	private static StaticString defaultName = "Medal";
}
