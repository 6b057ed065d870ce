/*
 * Lists the economy screen's sections from repeated Section elements. Each has a name and a
 * category attribute, which the read-only SectionName and CategoryName properties pass through
 * unchanged.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class EconomyScreenGuiElement : WindowGuiElement
{
    [XmlElement("Section")]
    public Section[] Sections;

    public class Section
    {
        [XmlIgnore]
        public string SectionName { get { return XmlSerializableSectionName; } }

        [XmlIgnore]
        public string CategoryName { get { return XmlSerializableCategoryName; } }
        
        [XmlAttribute("Name")]
        public string XmlSerializableSectionName { get; set; }

        [XmlAttribute("Category")]
        public string XmlSerializableCategoryName { get; set; }
    }
}
