using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A tooltip class of the GuiTooltipDescription datatable: the window that shows it, the offsets
    /// from the cursor (free tooltips) or from the anchor, whether the window shows its anchor
    /// arrows, and the panel features the window fills, in order.
    /// </summary>
    public class GuiTooltipDescription : Cyrotor.Unity.Framework.IDatatableElement
    {
        public struct Offset
        {
            [XmlAttribute("X")]
            public float X;

            [XmlAttribute("Y")]
            public float Y;
        }

        [XmlIgnore]
        public StaticString Name
        {
            get;
            private set;
        }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlElement("TooltipWindow")]
        public string TooltipWindow { get; set; }

        [XmlElement("FreeOffset")]
        public Offset FreeOffset { get; set; }

        [XmlElement("AnchorOffset")]
        public Offset AnchorOffset { get; set; }

        [XmlElement("ShowAnchors")]
        public bool ShowAnchors { get; set; }

        [XmlElement("PanelFeature")]
        public GuiPanelFeatureDescription[] PanelFeaturesDescriptions { get; set; } = new GuiPanelFeatureDescription[0];

        public void PostDeserialization()
        {
            if (this.PanelFeaturesDescriptions == null)
            {
                this.PanelFeaturesDescriptions = new GuiPanelFeatureDescription[0];
            }
        }
    }
}
