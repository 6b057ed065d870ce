using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Gui;

/// <summary>
/// How a diplomatic term shows in the negotiation screens: terms sort by Priority, and a term
/// proposing another empire may put that empire's leader name into its title.
/// </summary>
public class DiplomaticTermGuiElement : ExtendedGuiElement
{
    [XmlAttribute("Priority")]
    [DefaultValue(0)]
    public int Priority { get; set; }

    [XmlElement("QuoteFormat")]
    public string QuoteFormat { get; set; }

    [XmlElement("FallbackQuoteFormat")]
    public string FallbackQuoteFormat { get; set; }

    [XmlElement("GenericFormatName")]
    public string GenericFormatName { get; set; }

    [XmlAttribute("ConcatenateEmpire")]
    [DefaultValue(false)]
    public bool ConcatenateEmpire { get; set; }
}
