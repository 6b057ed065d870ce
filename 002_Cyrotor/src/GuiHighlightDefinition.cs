/*
 * Database entry for one highlight type. It holds a tint color, converted to and from the XmlColor
 * "Color" element, and a Persistent flag read from an attribute.
 */
#region

using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

#endregion

public class GuiHighlightDefinition : DatatableElement
{

    #region XmlSerializableProperties

    [XmlIgnore]
    public UnityEngine.Color Color { get; private set; }

    [XmlAttribute("Persistent")]
    public bool Persistent { get; set; }

    [XmlElement("Color")]
    [DefaultValue(null)]
    public XmlColor XmlSerializableColor
    {
        get { return this.Color; }

        set { this.Color = value; }
    }
    #endregion

}
