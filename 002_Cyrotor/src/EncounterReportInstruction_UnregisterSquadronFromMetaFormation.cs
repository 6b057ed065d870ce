/*
 * Report instruction recording that a squadron entity leaves the meta formation of an owner
 * entity. It is the counterpart of the register instruction, but it carries only the two GUIDs,
 * with no role and no initial flag.
 */
using System;
using System.IO;

public class EncounterReportInstruction_UnregisterSquadronFromMetaFormation : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_UnregisterSquadronFromMetaFormation()
    {
    }
    public EncounterReportInstruction_UnregisterSquadronFromMetaFormation(double startTime, IEncounterEntity entity, IEncounterEntity metaFormationOwner)
        : base(startTime, 0)
    {
        // Only entity is null-checked; a null metaFormationOwner throws a NullReferenceException
        // when its GUID is read.
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }
        this.EntityEncounterGUID = entity.EncounterEntityGUID;
        this.MetaFormationOwnerEncounterGUID = metaFormationOwner.EncounterEntityGUID;
    }

    #endregion

    #region Properties

    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_UnregisterSquadronFromMetaFormation.defaultName; } }
    public GameEntityGUID MetaFormationOwnerEncounterGUID { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "UnregisterSquadronFromMetaFormation";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The entity GUID comes first and the owner GUID second, both as 64-bit unsigned integers,
        // and Unpack reads them in the same order.
        writer.Write((UInt64)this.EntityEncounterGUID);
        writer.Write((UInt64)this.MetaFormationOwnerEncounterGUID);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MetaFormationOwnerEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
    }
    protected override string DisplayInformation(string offset)
    {
        return string.Format("{0}: target={1} metaFormationOwner={2}", base.DisplayInformation(offset), this.EntityEncounterGUID, this.MetaFormationOwnerEncounterGUID);
    }
}
