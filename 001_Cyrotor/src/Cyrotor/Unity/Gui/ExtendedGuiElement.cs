using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Gui
{
    /// <summary>
    /// A GUI element with the rest of what the interface shows of a game object: its colour, the
    /// symbol drawn for it in texts, an alternative title, its movies and sounds and how its
    /// effects read in tooltips.
    /// </summary>
    public class ExtendedGuiElement : GuiElement
    {
        /// <summary>
        /// A colour as written in the datatables, each channel from 0 to 255.
        /// </summary>
        public struct ColorDefinition
        {
            [XmlAttribute("R")]
            public byte R;

            [XmlAttribute("G")]
            public byte G;

            [XmlAttribute("B")]
            public byte B;

            [XmlAttribute("A")]
            public byte A;
        }

        [XmlIgnore]
        public Color Color { get; set; } = Color.white;

        [XmlElement("Color")]
        public ColorDefinition XmlSerializableColor
        {
            get
            {
                Color32 color = this.Color;
                return new ColorDefinition { R = color.r, G = color.g, B = color.b, A = color.a };
            }
            set
            {
                this.Color = new Color32(value.R, value.G, value.B, value.A);
            }
        }

        [XmlElement("SymbolString")]
        public string SymbolString { get; set; }

        [XmlElement("AltTitle")]
        public string AltTitle { get; set; }

        [XmlElement("Movies")]
        public GuiElementMovieCollection Movies { get; set; }

        [XmlElement("Sounds")]
        public GuiElementSoundCollection Sounds { get; set; }

        [XmlElement("TooltipElement")]
        public GuiTooltipElement TooltipElement { get; set; }
    }
}
