/*
 * Named, XML-serializable reference to a color that converts to a Unity Color by delegating to its
 * XmlColor element.
 */
namespace Cyrotor.Unity.Xml
{
    using System;
    using System.Xml.Serialization;
    using UnityEngine;

    public class XmlColorReference : XmlNamedReference
    {
        [XmlElement(ElementName = "Color", Type = typeof(XmlColor))]
        public XmlColor Color
        {
            get;
            set;
        }

        [XmlElement]
        public Tags Tags
        {
            get;
            set;
        }

        /// <summary>
        /// Converting a null reference, or one whose Color element is null, throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator Color(XmlColorReference color)
        {
            return color.ToColor();
        }

        public Color ToColor()
        {
            return this.Color.ToColor();
        }
    }
}
