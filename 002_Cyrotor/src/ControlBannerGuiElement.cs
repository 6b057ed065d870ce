/*
 * Lists the control banner entries read from XML. Each entry names a window and carries a type
 * string, for which the two constants give the Button and Separator values.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class ControlBannerGuiElement : GuiElement
{
    public const string ControlBannerElementTypeButton = "Button";

    public const string ControlBannerElementTypeSeparator = "Separator";

    [XmlElement(Type = typeof(ControlBannerElement), ElementName = "ControlBannerElement")]
    public ControlBannerElement[] ControlBannerElements { get; set; }

    public class ControlBannerElement
    {
        /// <summary>
        /// Exposes WindowName as a plain string attribute so XmlSerializer can fill the
        /// StaticString, whose own setter is private.
        /// </summary>
        [XmlAttribute("WindowName")]
        public string XmlSerializableWindowName
        { 
            get { return WindowName; }
            set { WindowName = value; }
        }

        [XmlIgnore]
        public StaticString WindowName { get; private set; }

        [XmlAttribute]
        public string Type { get; set; }
    }
}
