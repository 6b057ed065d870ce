/*
 * Describes a circular obstacle read from XML. Radius is an attribute, and Position is read and
 * written through SerializableVector3 because the serializer ignores the Vector3 property itself.
 */
using System;
using System.Xml.Serialization;

using Cyrotor.Serialization;

public class EncounterObstacleDefinition
{
    [XmlAttribute("Radius")]
    public float Radius { get; set; }

    [XmlIgnore]
    public UnityEngine.Vector3 Position { get; set; }

    [XmlElement(Type = typeof(SerializableVector3), ElementName = "Position")]
    public SerializableVector3 XmlSerializablePosition
    {
        get
        {
            return (SerializableVector3)this.Position; 
        }
        set
        {
            this.Position = (UnityEngine.Vector3)value;    
        }
    }
}
