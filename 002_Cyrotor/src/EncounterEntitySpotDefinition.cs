using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Xml;
using UnityEngine;

/// <summary>
/// Placement spot for an entity in an arena. Position, radius and type filters decide what may be
/// placed on it.
/// </summary>
public class EncounterEntitySpotDefinition
{
    private EncounterEntityDefinition defaultEntity;

    public EncounterEntitySpotDefinition()
    {
        // Set here to match the DefaultValue attributes, so omitted attributes read back as these
        // values.
        this.IsStatic = false;
        this.Priority = 0;
    }

    /// <summary>
    /// Gets or sets the radius of this entity spot.
    /// </summary>
    [XmlAttribute("Radius")]
    public float Radius { get; set; }

    [XmlAttribute("Priority"), DefaultValue(0)]
    public int Priority { get; set; }

    [XmlAttribute("IsStatic"), DefaultValue(false)]
    public bool IsStatic { get; set; }

    /// <summary>
    /// Gets or sets the spot position.
    /// </summary>
    [XmlIgnore]
    public Vector3 Position { get; set; }

    /// <summary>
    /// Position is converted to and from SerializableVector3 on every access. Only this property is
    /// written to XML.
    /// </summary>
    [XmlElement(Type = typeof(SerializableVector3), ElementName = "Position")]
    public SerializableVector3 XmlSerializablePosition
    {
        get
        {
            return this.Position;
        }

        set
        {
            this.Position = value;
        }
    }

    /// <summary>
    /// Get the list of types allowed to instantiate this spot. The default value is null - any values are allowed.
    /// </summary>
    [XmlElement(Type = typeof(EncounterEntityType), ElementName = "AllowedType")]
    public EncounterEntityType[] AllowedTypes { get; set; }

    /// <summary>
    /// Get the list of types not allowed to instantiate this spot. The default value is null - any values are allowed.
    /// </summary>
    [XmlElement(Type = typeof(EncounterEntityType), ElementName = "ForbiddenType")]
    public EncounterEntityType[] ForbiddenTypes { get; set; }

    /// <summary>
    /// Get the default entity of this spot.
    /// </summary>
    [XmlIgnore]
    public EncounterEntityDefinition DefaultEntity
    {
        get
        {
            // Loaded lazily from DefaultEntityReference into the defaultEntity field on access.
            XmlNamedReference.GetInstanceFromXmlReference(this.XmlSerializableDefaultEntityReference, ref this.defaultEntity);
            return this.defaultEntity;
        }
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "DefaultEntityReference")]
    public XmlNamedReference XmlSerializableDefaultEntityReference { get; set; }

    /// <summary>
    /// Gets a value indicating whether the specified entity type can instantiate this spot.
    /// </summary>
    public bool IsEntityTypeValid(EncounterEntityType entityType)
    {
        bool valid = true;

        if (this.AllowedTypes != null)
        {
            valid = false;
            for (int i = 0; i < this.AllowedTypes.Length; i++)
            {
                if (this.AllowedTypes[i] == entityType)
                {
                    valid = true;
                    break;
                }
            }
        }

        if (valid && this.ForbiddenTypes != null)
        {
            for (int i = 0; i < this.ForbiddenTypes.Length; i++)
            {
                if (this.ForbiddenTypes[i] == entityType)
                {
                    valid = false;
                    break;
                }
            }
        }

        return valid;
    }
}
