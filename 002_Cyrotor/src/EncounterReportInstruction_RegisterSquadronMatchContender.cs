/*
 * Report instruction recording that a contender joins a squadron match identified by GUID. It
 * keeps the whole contender setup object. After writing the match GUID, it leaves the setup's
 * serialization to the static pack and unpack methods of SquadronMatchContenderSetup.
 */
using System;
using System.IO;

public class EncounterReportInstruction_RegisterSquadronMatchContender : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_RegisterSquadronMatchContender()
    {
    }
    public EncounterReportInstruction_RegisterSquadronMatchContender(double startTime, GameEntityGUID matchGUID, SquadronMatchContenderSetup contender)
        : base(startTime, 0)
    {
        this.MatchGUID = matchGUID;
        this.Contender = contender;
    }

    #endregion

    #region Properties

    public GameEntityGUID MatchGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_RegisterSquadronMatchContender.defaultName; } }
    public SquadronMatchContenderSetup Contender { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "RegisterSquadronMatchContender";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.MatchGUID);
        // The contender's layout is defined inside PackContender, so any change there must be
        // matched in UnpackContender or every later read falls out of line.
        SquadronMatchContenderSetup.PackContender(this.Contender, writer);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.MatchGUID = (GameEntityGUID)reader.ReadUInt64();
        this.Contender = SquadronMatchContenderSetup.UnpackContender(reader);
    }
    protected override string DisplayInformation(string offset)
    {
        // Only the contender's GUID is printed, not the rest of its setup.
        return string.Format("{0}: match={1} contender={2}", base.DisplayInformation(offset), this.MatchGUID, this.Contender.ContenderGUID);
    }
}
