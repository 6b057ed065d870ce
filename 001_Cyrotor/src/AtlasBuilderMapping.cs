/*
 * Describes one atlas build as a named datatable element read from XML: a source filter, an output
 * name and size, optional layers and elements, a default material, R, G, B and A values and a
 * default element size. The arrays tagged XmlElement come from repeated sibling elements with no
 * wrapping list element.
 */
using Cyrotor;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

public class AtlasBuilderMapping : AtlasBuilderDatatableElement
{
    // Methods
    public AtlasBuilderMapping()
    {
    }

    public override string ToString()
    {
        // Lists only the scalar settings; layers, elements and the R, G, B and A values are left
        // out.
        return string.Format("AtlasBuilderMapping Name = {0}, SourceFilter = {1}, Output = {2}, OutputWidth = {3}, OutputHeight = {4}", this.Name, this.SourceFilter, this.Output, this.OutputWidth, this.OutputHeight);
    }

    // Properties
    [XmlElement("SourceFilter")]
    public string SourceFilter { get; set; }
    [XmlElement("Layers")]
    public AtlasBuilderLayer[] Layers { get; set; }
    [XmlElement("Output")]
    public string Output { get; set; }
    /// <summary>
    /// DefaultValue(false) lets XmlSerializer leave the element out when writing false; a missing
    /// element reads back as false.
    /// </summary>
    [XmlElement("DoNotBuild"), DefaultValue(false)]
    public bool DoNotBuild { get; set; }
    [XmlElement("Tag")]
    public string Tag { get; set; }
    [XmlElement("OutputWidth")]
    public int OutputWidth { get; set; }
    [XmlElement("OutputHeight")]
    public int OutputHeight { get; set; }
    [XmlElement("DefaultMaterialName")]
    public string DefaultMaterialName { get; set; }
    [XmlElement("R")]
    public int R { get; set; }
    [XmlElement("G")]
    public int G { get; set; }
    [XmlElement("B")]
    public int B { get; set; }
    [XmlElement("A")]
    public int A { get; set; }
    [XmlElement("DefaultElementWidth")]
    public int DefaultElementWidth { get; set; }
    [XmlElement("DefaultElementHeight")]
    public int DefaultElementHeight { get; set; }
    [XmlElement("Elements")]
    public AtlasBuilderElement[] Elements { get; set; }
    /// <summary>
    /// The XML element is named DistanceFieldSize, unlike the property; 0 or any negative value
    /// turns the distance field off.
    /// </summary>
    [XmlElement("DistanceFieldSize")]
    public int DistanceFieldSizeInPixel { get; set; }

    /// <summary>
    /// Derived from DistanceFieldSizeInPixel: 8 gives true, while 0 or -1 gives false. Having no
    /// setter, it is skipped by XmlSerializer.
    /// </summary>
    public bool UseDistanceField
    {
        get
        {
            return DistanceFieldSizeInPixel > 0;
        }
    }
}
