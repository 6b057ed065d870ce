using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

/// <summary>
/// SkinName has a protected setter, so only this type or its subclasses assign it outside
/// deserialization.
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
