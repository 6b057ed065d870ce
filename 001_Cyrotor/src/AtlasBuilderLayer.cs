/*
 * Data record for one layer of an atlas mapping, read by XmlSerializer: a Name attribute, an
 * output, a default material name, a source suffix and integer R, G, B and A values.
 */
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

public class AtlasBuilderLayer
{
    // Methods
    public AtlasBuilderLayer()
    {
    }

    // Properties
    [XmlAttribute("Name")]
    public string Name { get; set; }   
    [XmlElement("Output")]
    public string Output { get; set; }
    [XmlElement("DefaultMaterialName")]
    public string DefaultMaterialName { get; set; }
    [XmlElement("SrcSuffix")]
    public string SrcSuffix { get; set; }
    [XmlElement("R")]
    public int R { get; set; }
    [XmlElement("G")]
    public int G { get; set; }
    [XmlElement("B")]
    public int B { get; set; }
    [XmlElement("A")]
    public int A { get; set; }
}
