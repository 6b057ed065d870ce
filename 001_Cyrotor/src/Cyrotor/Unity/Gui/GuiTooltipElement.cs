using System.Xml.Serialization;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// How an element's effects read in a tooltip: left out, shown as a percent, or replaced by
    /// an override text that may name a temporary effect's or a number of turns' duration.
    /// </summary>
    public class GuiTooltipElement
    {
        [XmlAttribute("Ignore")]
        public bool Ignore { get; set; }

        [XmlAttribute("Percent")]
        public bool Percent { get; set; }

        [XmlAttribute("EffectOverride")]
        public string EffectOverride { get; set; }

        [XmlAttribute("TemporaryEffectName")]
        public string TemporaryEffectName { get; set; }

        [XmlAttribute("CustomTurnDuration")]
        public float CustomTurnDuration { get; set; }
    }
}
