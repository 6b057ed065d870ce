/*
 * Report instruction recording a squadron's motion intention: the motion type, its end time, a
 * target GUID and a destination point. BinaryWriter has no overload for Unity's Vector3, so the
 * destination is written as three floats x, y, z and rebuilt from them on read.
 */
using System;
using System.IO;
using UnityEngine;

public class EncounterReportInstruction_SquadronMotionIntention : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_SquadronMotionIntention()
    {
    }
    public EncounterReportInstruction_SquadronMotionIntention(double startTime, IEncounterEntity entity, SquadronMotionIntention.MotionType motionType, double endTime, GameEntityGUID targetGUID, Vector3 destination)
        : base(startTime, 0)
    {
        if (entity == null)
        {
            throw new System.ArgumentNullException("entity");
        }
        // A target GUID and a destination are stored for every motion type, and this class does
        // not check which of them applies.
        this.EntityEncounterGUID = entity.EncounterEntityGUID;
        this.MotionType = motionType;
        this.EndTime = endTime;
        this.TargetEncounterGUID = targetGUID;
        this.Destination = destination;
    }

    #endregion

    #region Properties

    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_SquadronMotionIntention.defaultName; } }
    public SquadronMotionIntention.MotionType MotionType { get; private set; }
    public double EndTime { get; private set; }
    public GameEntityGUID TargetEncounterGUID { get; private set; }
    public Vector3 Destination { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "SquadronMotionIntention";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.EntityEncounterGUID);
        // The motion type is written as an int, and Unpack casts it back without checking its
        // range.
        writer.Write((int)this.MotionType);
        writer.Write(this.EndTime);
        writer.Write((UInt64)this.TargetEncounterGUID);
        writer.Write(this.Destination.x);
        writer.Write(this.Destination.y);
        writer.Write(this.Destination.z);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MotionType = (SquadronMotionIntention.MotionType)reader.ReadInt32();
        this.EndTime = reader.ReadDouble();
        this.TargetEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        // The components must be read in x, y, z order to match Pack.
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        this.Destination = new Vector3(x, y, z);

    }
    protected override string DisplayInformation(string offset)
    {
        // The output shows the motion type, the entity GUID and the end time; the target GUID and
        // the destination are left out.
        return string.Format("{0}: type={1} target={2} endTime={3}", new object[] { base.DisplayInformation(offset), this.MotionType, this.EntityEncounterGUID, this.EndTime });
    }
}
