/*
 * Data-table entry, loaded from XML, for when a node is hidden. It says whether the node starts
 * invisible, whether galaxy discovery ignores it, and which prerequisites apply. Prerequisites
 * from four XML element names are gathered into one array, which Prerequisites exposes.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;

public class NodeVisibilityConditionsDefinition : DatatableElement, IPrerequisiteProvider
{
	/// <summary>
	/// DefaultValue only tells XmlSerializer to omit true on output; the constructor sets true so
	/// that an absent attribute also reads back as true.
	/// </summary>
	[DefaultValue(true)]
	[XmlAttribute]
	public bool StartInvisible { get; set; }

	[XmlAttribute]
	public bool IgnoreForGalaxyDiscovery { get; set; }

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get
		{
			return XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// Each listed element name maps to its prerequisite subtype, and all of them land in this one
	/// array in document order.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	[XmlElement(Type = typeof(SupportPrerequisite), ElementName = "SupportPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }

	public NodeVisibilityConditionsDefinition()
	{
		StartInvisible = true;
	}
}
