/*
 * Reads a TargetEffect child element and stores it as a StaticString, settable from outside only
 * through the string wrapper.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class ResourceGuiElement : ExtendedGuiElement
{
	[XmlIgnore]
	public StaticString TargetEffect { get; private set; }

	[XmlElement("TargetEffect")]
	public string XmlSerializableTargetEffect
	{
		get
		{
			return this.TargetEffect;
		}
		set
		{
			this.TargetEffect = value;
		}
	}
}
