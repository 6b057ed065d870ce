using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

/// <summary>
/// A GUI element with a skin, named by the SkinName attribute.
/// </summary>
public class SkinnedGuiElement : ExtendedGuiElement
{
	[XmlAttribute("SkinName")]
	public virtual string SkinName { get; set; }

	/// <summary>
	/// Static and not readonly, so assigning it changes the value for every reader.
	/// </summary>
	public static string MothershipSkinName = "Mothership";
}
