/// <summary>
/// A palette type that adds no members to its XML color palette base.
/// </summary>
public class Palette : Cyrotor.Unity.Xml.XmlColorPalette
{
}
