/*
 * Names the target of a faction trait tooltip override and its kind, constructible or technology.
 * XML reads and writes the name as a string that is assigned to and from the StaticString
 * property.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class FactionTraitTooltipOverride
{
	[XmlIgnore]
	public StaticString OverrideName { get; set; }

	[XmlAttribute]
	public FactionTraitTooltipOverride.OverrideType Type { get; set; }

	[XmlAttribute("OverrideName")]
	public string XmlSerializableOverrideName
	{
		get
		{
			return this.OverrideName;
		}
		set
		{
			this.OverrideName = value;
		}
	}

	public enum OverrideType
	{
		Constructible,
		Technology
	}
}
