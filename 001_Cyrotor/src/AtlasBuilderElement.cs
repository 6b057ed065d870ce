/*
 * Plain data record for one atlas entry, filled by XmlSerializer: a Name attribute plus child
 * elements for a tag, an id, grid coordinates, a rectangle given by Left, Top, Width and Height, a
 * source and a material name; integers absent from the XML stay 0.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Runtime;

public class AtlasBuilderElement
{
    // Methods
    public AtlasBuilderElement()
    {
    }

    // Properties
    [XmlAttribute("Name")]
    public string Name { get; set; }
    [XmlElement("Tag")]
    public string Tag { get; set; }
    [XmlElement("Id")]
    public int Id { get; set; }
    [XmlElement("GridX")]
    public int GridX { get; set; }
    [XmlElement("GridY")]
    public int GridY { get; set; }
    [XmlElement("Left")]
    public int Left { get; set; }
    [XmlElement("Top")]
    public int Top { get; set; }
    [XmlElement("Width")]
    public int Width { get; set; }
    [XmlElement("Height")]
    public int Height { get; set; }
    [XmlElement("Source")]
    public string Source { get; set; }
    [XmlElement("MaterialName")]
    public string MaterialName { get; set; }
}
