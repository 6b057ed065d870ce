/*
 * Report instruction recording that a contender became active in a squadron match; it stores the
 * match GUID and the contender's encounter entity GUID. When packing, it writes both GUIDs as
 * UInt64 after the base data, and it appends them to the base display line.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EncounterReportInstruction_ActivateSquadronMatchContender : EncounterReportInstruction
{
	private static StaticString defaultName = "ActivateSquadronMatchContender";

	public EncounterReportInstruction_ActivateSquadronMatchContender()
	{
	}

	public EncounterReportInstruction_ActivateSquadronMatchContender(double startTime, GameEntityGUID matchGUID, ISquadronMatchContender contender)
		: base(startTime)
	{
		this.MatchGUID = matchGUID;
		// Only the contender's GUID is kept, not the contender object.
		this.ContenderGUID = contender.EncounterEntityGUID;
	}

	public override StaticString Name
	{
		get
		{
			return defaultName;
		}
	}

	public GameEntityGUID MatchGUID { get; private set; }
	public GameEntityGUID ContenderGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// Written in the order Unpack reads: match first, then contender.
		writer.Write((ulong)this.MatchGUID);
		writer.Write((ulong)this.ContenderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.MatchGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}: match={1} contender={2}", base.DisplayInformation(offset), this.MatchGUID, this.ContenderGUID);
	}
}
