using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// One panel feature of a tooltip description: its prefab, how it behaves in compact mode,
    /// whether it shows its image, and the properties it keeps (none: all).
    /// </summary>
    public class GuiPanelFeatureDescription
    {
        public class PropertyFilter
        {
            [XmlAttribute("PropertyName")]
            public string PropertyName { get; set; }
        }

        [XmlAttribute("Prefab")]
        public string Prefab { get; set; }

        [XmlAttribute("HideInCompactMode")]
        public bool HideInCompactMode { get; set; }

        [XmlAttribute("DoNotHandleCompactMode")]
        public bool DoNotHandleCompactMode { get; set; }

        [XmlAttribute("ShowImage")]
        public bool ShowImage { get; set; } = true;

        [XmlElement("PropertyFilter")]
        public PropertyFilter[] PropertyFilters { get; set; }
    }
}
