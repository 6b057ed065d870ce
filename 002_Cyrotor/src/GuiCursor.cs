/*
 * Describes a cursor read from a datatable: an image path and a hotspot whose X and Y attributes
 * convert implicitly to a Vector2.
 */
using System.Xml.Serialization;
using UnityEngine;

public class GuiCursor : DatatableElement
{
    public struct GuiCursorImage
    {
        [XmlAttribute("Path")]
        public string Path;
    }

    public struct GuiCursorHotSpot
    {
        [XmlAttribute("X")]
        public int X;

        [XmlAttribute("Y")]
        public int Y;

        /// <summary>
        /// Lets a hotspot be passed where a Vector2 is expected; (4, 2) becomes Vector2(4f, 2f).
        /// </summary>
        public static implicit operator Vector2(GuiCursorHotSpot hotSpot)
        {
            return new Vector2(hotSpot.X, hotSpot.Y);
        }
    }

    [XmlElement("HotSpot")]
    public GuiCursorHotSpot HotSpot
    {
        get;
        set;
    }

    [XmlElement("Image")]
    public GuiCursorImage Image
    {
        get;
        set;
    }
}
