/*
 * Records the removal of a squadron match identified only by its GUID. Pack writes the GUID as a
 * 64-bit value after the base instruction's data, and Unpack reads it back.
 */
using Cyrotor;
using System.IO;

public class EncounterReportInstruction_DestroySquadronMatch : EncounterReportInstruction
{
	public EncounterReportInstruction_DestroySquadronMatch()
	{
	}

	/// <summary>
	/// No entity is involved: the caller passes the match GUID directly, and the associated action
	/// id is always 0.
	/// </summary>
	public EncounterReportInstruction_DestroySquadronMatch(double startTime, GameEntityGUID matchGUID) : base(startTime, 0U)
	{
		this.MatchGUID = matchGUID;
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_DestroySquadronMatch.defaultName;
		}
	}

	public GameEntityGUID MatchGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.MatchGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MatchGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}: match={1}", base.DisplayInformation(offset), this.MatchGUID);
	}

	private static StaticString defaultName = "DestroySquadronMatch";
}
