/*
 * Extends content GUI data with a Notify attribute that defaults to false.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class DownloadableContentGuiElement : ContentGuiElement
{
    [XmlAttribute("Notify")]
    [DefaultValue(false)]
    public bool Notify { get; set; }
}
