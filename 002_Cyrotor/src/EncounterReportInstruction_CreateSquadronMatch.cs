/*
 * Records the creation of a squadron match: its GUID, match type, starting position, two contender
 * setups, and the leader's GUID, which is Zero when there is no leader. Pack writes the position
 * as three separate floats and hands each contender to SquadronMatchContenderSetup.PackContender.
 * Unpack reads everything back in the same order, rebuilding the Vector3 from x, y and z.
 */
using Cyrotor;
using System.IO;
using UnityEngine;

public class EncounterReportInstruction_CreateSquadronMatch : EncounterReportInstruction
{
	public EncounterReportInstruction_CreateSquadronMatch()
	{
	}

	/// <summary>
	/// Contender setups are stored as given; only the leader is reduced to a GUID. The associated
	/// action id is always 0.
	/// </summary>
	public EncounterReportInstruction_CreateSquadronMatch(double startTime, GameEntityGUID matchGUID, SquadronMatch.MatchType matchType, Vector3 startingPosition, SquadronMatchContenderSetup contender1, SquadronMatchContenderSetup contender2, IEncounterEntity leader) : base(startTime, 0U)
	{
		this.MatchGUID = matchGUID;
		this.MatchType = matchType;
		this.StartingPosition = startingPosition;
		this.Contender1 = contender1;
		this.Contender2 = contender2;
		if (leader != null)
		{
			this.LeaderEncounterGUID = leader.EncounterEntityGUID;
		}
		else
		{
			this.LeaderEncounterGUID = GameEntityGUID.Zero;
		}
	}

	public override StaticString Name
	{
		get
		{
			return EncounterReportInstruction_CreateSquadronMatch.defaultName;
		}
	}

	public GameEntityGUID MatchGUID { get; private set; }

	public SquadronMatch.MatchType MatchType { get; private set; }

	public Vector3 StartingPosition { get; private set; }

	public GameEntityGUID LeaderEncounterGUID { get; private set; }

	public SquadronMatchContenderSetup Contender1 { get; private set; }

	public SquadronMatchContenderSetup Contender2 { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.MatchGUID);
		writer.Write((int)this.MatchType);
		// Vector3 is written one component at a time because BinaryWriter has no overload for it.
		writer.Write(this.StartingPosition.x);
		writer.Write(this.StartingPosition.y);
		writer.Write(this.StartingPosition.z);
		// Contender 1 must come before contender 2, and both before the leader GUID, to mirror
		// Unpack.
		SquadronMatchContenderSetup.PackContender(this.Contender1, writer);
		SquadronMatchContenderSetup.PackContender(this.Contender2, writer);
		writer.Write((ulong)this.LeaderEncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MatchGUID = (GameEntityGUID)reader.ReadUInt64();
		this.MatchType = (SquadronMatch.MatchType)reader.ReadInt32();
		float x = reader.ReadSingle();
		float y = reader.ReadSingle();
		float z = reader.ReadSingle();
		this.StartingPosition = new Vector3(x, y, z);
		this.Contender1 = SquadronMatchContenderSetup.UnpackContender(reader);
		this.Contender2 = SquadronMatchContenderSetup.UnpackContender(reader);
		this.LeaderEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}: match={1} type={2} leader={3}", new object[]
		{
			base.DisplayInformation(offset),
			this.MatchGUID,
			this.MatchType,
			this.LeaderEncounterGUID
		});
	}

	private static StaticString defaultName = "CreateSquadronMatch";
}
