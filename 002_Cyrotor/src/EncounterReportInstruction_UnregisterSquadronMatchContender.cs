/*
 * Report instruction recording that a contender leaves a squadron match. The register instruction
 * keeps the full contender setup, but this one keeps only the contender's entity GUID next to the
 * match GUID.
 */
using System;
using System.IO;

public class EncounterReportInstruction_UnregisterSquadronMatchContender : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_UnregisterSquadronMatchContender()
    {
    }
    public EncounterReportInstruction_UnregisterSquadronMatchContender(double startTime, GameEntityGUID matchGUID, ISquadronMatchContender contender)
        : base(startTime, 0)
    {
        this.MatchGUID = matchGUID;
        // contender is not null-checked, so a null contender throws when its GUID is read.
        this.ContenderGUID = contender.EncounterEntityGUID;
    }

    #endregion

    #region Properties

    public GameEntityGUID MatchGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_UnregisterSquadronMatchContender.defaultName; } }
    public GameEntityGUID ContenderGUID { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "UnregisterSquadronMatchContender";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // Two 64-bit GUIDs follow the base data, the match first and the contender second.
        writer.Write((UInt64)this.MatchGUID);
        writer.Write((UInt64)this.ContenderGUID);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.MatchGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
    }
    protected override string DisplayInformation(string offset)
    {
        // The labels are the same as in the register instruction, so both kinds of entry read
        // alike in a log.
        return string.Format("{0}: match={1} contender={2}", new object[] { base.DisplayInformation(offset), this.MatchGUID, this.ContenderGUID });
    }
}
