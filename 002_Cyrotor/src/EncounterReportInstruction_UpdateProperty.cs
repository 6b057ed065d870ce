/*
 * Report instruction recording that a named property of one entity is updated, with its new value
 * and a delta value. The property name is serialized as a string, with null written as empty and
 * read back as null. The two floats follow the name.
 */
using System;
using System.IO;

public class EncounterReportInstruction_UpdateProperty : EncounterReportInstruction
{
    #region Constructors

    public EncounterReportInstruction_UpdateProperty()
    {
    }
    /// <summary>
    /// newValue and valueDelta are stored independently, and nothing here checks that they agree.
    /// </summary>
    public EncounterReportInstruction_UpdateProperty(double startTime, IEncounterEntity entity, Cyrotor.StaticString propertyName, float newValue, float valueDelta)
        : base(startTime, 0)
    {
        if (entity == null)
        {
            throw new ArgumentNullException("entity");
        }
        this.EntityEncounterGUID = entity.EncounterEntityGUID;
        this.PropertyName = propertyName;
        this.NewValue = newValue;
        this.ValueDelta = valueDelta;
    }

    #endregion

    #region Properties

    public GameEntityGUID EntityEncounterGUID { get; private set; }
    public override Cyrotor.StaticString Name { get { return EncounterReportInstruction_UpdateProperty.defaultName; } }
    public Cyrotor.StaticString PropertyName { get; private set; }
    public float NewValue { get; private set; }
    public float ValueDelta { get; private set; }

    #endregion

    // FIELDS
    private static Cyrotor.StaticString defaultName = "UpdateProperty";

    // METHODS
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((UInt64)this.EntityEncounterGUID);
        // A null name becomes an empty string, so the reader always finds a string at this point
        // in the stream.
        if (this.PropertyName != null)
        {
            writer.Write(this.PropertyName.ToString());
        }
        else
        {
            writer.Write(string.Empty);
        }
        writer.Write(this.NewValue);
        writer.Write(this.ValueDelta);
    }
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EntityEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        string propertyName = reader.ReadString();
        // After a round trip an empty name cannot be told apart from null, because both come back
        // as null.
        if (!string.IsNullOrEmpty(propertyName))
        {
            this.PropertyName = propertyName;
        }
        else
        {
            this.PropertyName = null;
        }
        this.NewValue = reader.ReadSingle();
        this.ValueDelta = reader.ReadSingle();
    }
    protected override string DisplayInformation(string offset)
    {
        // The property name is printed right after the base text, before the colon.
        return string.Format("{0} {1}: target={2} newValue={3} valueDelta={4}", new object[] { base.DisplayInformation(offset), this.PropertyName, this.EntityEncounterGUID, this.NewValue, this.ValueDelta });
    }
}
