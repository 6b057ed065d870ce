/*
 * Colour with byte channels that serializes as four XML attributes. It converts to a Unity Color
 * by dividing each channel by 255, and back by multiplying by 255.
 */
namespace Cyrotor.Unity.Xml
{
    using System.Xml.Serialization;
    using UnityEngine;

    public struct XmlColor
    {
        /// <summary>
        /// Opaque white: every channel at 255.
        /// </summary>
        public static readonly XmlColor White = new XmlColor { Red = 255, Green = 255, Blue = 255, Alpha = 255 };
        [XmlAttribute(AttributeName="Alpha")]
        public byte Alpha { get; set; }
        [XmlAttribute(AttributeName="Blue")]
        public byte Blue { get; set; }
        [XmlAttribute(AttributeName="Green")]
        public byte Green { get; set; }
        [XmlAttribute(AttributeName="Red")]
        public byte Red { get; set; }
        public static implicit operator Color(XmlColor color)
        {
            return new Color(color.Red / 255f, color.Green / 255f, color.Blue / 255f, color.Alpha / 255f);
        }

        public static implicit operator XmlColor(Color color)
        {
            // The byte cast truncates rather than rounds, so 0.5 becomes 127.5 and then 127.
            return new XmlColor { Red = (byte) (color.r * 255f), Green = (byte) (color.g * 255f), Blue = (byte) (color.b * 255f), Alpha = (byte) (color.a * 255f) };
        }

        public Color ToColor()
        {
            return new Color(this.Red / 255f, this.Green / 255f, this.Blue / 255f, this.Alpha / 255f);
        }
    }
}
