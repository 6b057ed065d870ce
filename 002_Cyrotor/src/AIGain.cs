/*
 * XML-serializable selector naming a resource by attribute, with an optional inverted flag and any
 * number of Tag elements.
 */
using System.Xml.Serialization;

public class AIGain
{
    #region Selectors

    [XmlAttribute("RessourceName")]
    public string RessourceName { get; set; }

    [XmlAttribute("Inverted"), System.ComponentModel.DefaultValue(false)]
    public bool Inverted { get; set; }

    [XmlElement(typeof(string), ElementName = "Tag")]
    public string[] Tags { get; set; }

    #endregion
}
