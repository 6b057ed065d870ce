/*
 * Report instruction recording that a squadron entity joins a meta formation owned by another
 * entity. It holds the squadron's role in that formation and a flag telling whether this is the
 * squadron's initial meta formation. Both entities are reduced to GUIDs, the role is written as an
 * int and the flag as a boolean.
 */
using System;
using System.IO;

public class EncounterReportInstruction_RegisterSquadronInMetaFormation : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_RegisterSquadronInMetaFormation()
    {
    }
    public EncounterReportInstruction_RegisterSquadronInMetaFormation(double startTime, IEncounterEntity entity, IEncounterEntity metaFormationOwner, SquadronMetaFormationRole roleInMetaFormation, bool initialMetaFormationForSquadron)
        : base(startTime, 0)
    {
        // Only entity is checked here; metaFormationOwner is dereferenced directly, so a null
        // owner throws a NullReferenceException a few lines below.
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }
        this.EntityEncounterGUID = entity.EncounterEntityGUID;
        this.MetaFormationOwnerEncounterGUID = metaFormationOwner.EncounterEntityGUID;
        this.RoleInMetaFormation = roleInMetaFormation;
        this.InitialMetaFormationForSquadron = initialMetaFormationForSquadron;
    }

    #endregion

    #region Properties

    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_RegisterSquadronInMetaFormation.defaultName; } }
    public GameEntityGUID MetaFormationOwnerEncounterGUID { get; private set; }
    public SquadronMetaFormationRole RoleInMetaFormation { get; private set; }
    public bool InitialMetaFormationForSquadron { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "RegisterSquadronInMetaFormation";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.EntityEncounterGUID);
        writer.Write((UInt64)this.MetaFormationOwnerEncounterGUID);
        // The field order must match Unpack: entity GUID, owner GUID, role, then the initial flag.
        writer.Write((int)this.RoleInMetaFormation);
        writer.Write(this.InitialMetaFormationForSquadron);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MetaFormationOwnerEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.RoleInMetaFormation = (SquadronMetaFormationRole)reader.ReadInt32();
        this.InitialMetaFormationForSquadron = reader.ReadBoolean();
    }
    protected override string DisplayInformation(string offset)
    {
        // The role is printed by its name through ToString, and the initial flag is left out.
        return string.Format("{0}: target={1} metaFormationOwner={2} role={3}", new object[] { base.DisplayInformation(offset), this.EntityEncounterGUID, this.MetaFormationOwnerEncounterGUID, this.RoleInMetaFormation.ToString() });
    }
}
