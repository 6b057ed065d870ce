/*
 * Report instruction recording a squadron attack: the attacking entity's GUID, the target's GUID
 * and the hit time. Its constructor takes GUIDs directly instead of entity objects, and it passes
 * 0 as the associated action id. Both GUIDs are packed as 64-bit unsigned integers, followed by
 * the hit time.
 */
using System;
using System.IO;

public class EncounterReportInstruction_SquadronAttack : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_SquadronAttack()
    {
    }
    public EncounterReportInstruction_SquadronAttack(double startTime, GameEntityGUID entityEncounterGUID, GameEntityGUID targetEncounterGUID, double hitTime)
        : base(startTime, 0)
    {
        this.EntityEncounterGUID = entityEncounterGUID;
        this.TargetEncounterGUID = targetEncounterGUID;
        // The hit time is stored exactly as given; nothing here checks it against startTime.
        this.HitTime = hitTime;
    }

    #endregion

    #region Properties

    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_SquadronAttack.defaultName; } }
    public GameEntityGUID TargetEncounterGUID { get; private set; }
    public double HitTime { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "SquadronAttack";


    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.EntityEncounterGUID);
        writer.Write((UInt64)this.TargetEncounterGUID);
        // The hit time is written as a double after the two GUIDs, and Unpack reads them back in
        // the same order.
        writer.Write(this.HitTime);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.HitTime = reader.ReadDouble();
    }
    protected override string DisplayInformation(string offset)
    {
        // The hit time uses default number formatting here, not the fixed 000.00 format of the
        // prepare-attack instruction.
        return string.Format("{0}: entity={1} target={2} hitTime={3}", new object[] { base.DisplayInformation(offset), this.EntityEncounterGUID, this.TargetEncounterGUID, this.HitTime });
    }
}
