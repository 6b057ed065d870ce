/*
 * Lists named threshold ranges read from a FidsThresholds array; each element gives a name, a
 * caption, and float minimum and maximum attributes.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class FidsiParametersGuiElement : WindowGuiElement
{
    [XmlArray("FidsThresholds")]
    [XmlArrayItem(ElementName = "FidsThreshold", Type = typeof(FidsThreshold))]
    public FidsThreshold[] FidsThresholds { get; set; }

    public class FidsThreshold
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Caption { get; set; }

        [XmlAttribute]
        public float MinValue { get; set; }

        [XmlAttribute]
        public float MaxValue { get; set; }
    }
}
