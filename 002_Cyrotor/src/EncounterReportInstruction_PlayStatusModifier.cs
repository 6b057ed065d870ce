/*
 * Report instruction recording that a play-status tag is added to or removed from one encounter
 * entity at a given start time. Only the entity's GUID is kept. Pack writes the GUID, the status
 * and the action after the base instruction data, each enum as a 32-bit integer.
 */
using System;
using System.IO;

public class EncounterReportInstruction_PlayStatusModifier : EncounterReportInstruction
{
    #region Constructors

    /// <summary>
    /// Leaves every property at its default value; Unpack then sets them from a stream.
    /// </summary>
    public EncounterReportInstruction_PlayStatusModifier()
    {
    }
    public EncounterReportInstruction_PlayStatusModifier(double startTime, IEncounterEntity entity, EncounterPlayStatusTags modifierStatus, ModifierAction action)
        : base(startTime, 0)
    {
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }
        this.EntityEncounterGUID = entity.EncounterEntityGUID;
        this.ModifierStatus = modifierStatus;
        this.Action = action;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Add is 0 and Remove is 1, and these integers are what goes into the stream, so reordering
    /// the enum changes how stored data is read.
    /// </summary>
    public enum ModifierAction { Add = 0, Remove }
    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_PlayStatusModifier.defaultName; } }
    public EncounterPlayStatusTags ModifierStatus { get; private set; }
    public ModifierAction Action { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "PlayStatusModifier";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.EntityEncounterGUID);
        // Unpack casts the integer it reads straight back to the enum, so any value found in the
        // stream becomes an enum value.
        writer.Write((int)this.ModifierStatus);
        writer.Write((int)this.Action);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ModifierStatus = (EncounterPlayStatusTags)reader.ReadInt32();
        this.Action = (ModifierAction)reader.ReadInt32();
    }
    protected override string DisplayInformation(string offset)
    {
        return string.Format("{0}: target={1} action={2} status={3}", new object[] { base.DisplayInformation(offset), this.EntityEncounterGUID, this.Action, this.ModifierStatus });
    }
}
