/*
 * Holds a named weight with optional tags, serialized both through XmlSerializer attributes and
 * through the game's ISerializable attribute and element calls. Weight starts at 1, and Tags is
 * created on first read.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class SupervisorGain : ISerializable
{
    public SupervisorGain()
    {
        this.Weight = 1f;
    }

    public SupervisorGain(StaticString name, float weight)
    {
        this.Name = name;
        this.Weight = weight;
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// String form of Name for XML; the StaticString conversion happens on each get and set.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    /// <summary>
    /// The default of 1 matches the one set in the parameterless constructor, so XmlSerializer
    /// leaves out a weight of 1.
    /// </summary>
    [DefaultValue(1f)]
    [XmlAttribute]
    public float Weight { get; set; }

    [DefaultValue(null)]
    [XmlElement]
    public Tags Tags
    {
        // Never returns null: assigning null only makes the next read create a new empty Tags.
        get
        {
            if (this.tags == null)
            {
                this.tags = new Tags();
            }
            return this.tags;
        }
        set
        {
            this.tags = value;
        }
    }

    void ISerializable.SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Goes through XmlSerializableName so the string and StaticString forms stay in step when
        // reading or writing.
        this.XmlSerializableName = serializer.SerializeAttribute<string>("Name", this.XmlSerializableName);
        this.Weight = serializer.SerializeAttribute<float>("Weight", this.Weight);
    }

    void ISerializable.SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.Tags = serializer.SerializeElement<Tags>("Tags", this.Tags);
    }

    private Tags tags;
}
