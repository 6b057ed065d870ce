/*
 * Collects every repeated TexturePath element into an array of path strings.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class LoadingWindowGuiElement : WindowGuiElement
{
    [XmlElement("TexturePath", typeof(string))]
    public string[] TexturePaths { get; set; }
}
