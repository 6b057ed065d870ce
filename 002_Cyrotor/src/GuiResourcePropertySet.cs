/*
 * Data-table entry listing named resource properties, read from Property XML elements, each of
 * which can be flagged Inverted. PostDeserialization only logs an error when Properties is null;
 * the set is still kept.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;

public class GuiResourcePropertySet : DatatableElement
{
	[XmlElement("Property")]
	public GuiResourcePropertySetItem[] Properties { get; set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		if (Properties == null)
		{
			Data.LogError("{0} {1} has invalid Properties", this.GetType(), Name);
		}
	}
}

/// <summary>
/// XmlSerializer uses the parameterless constructor, while code builds items through the name
/// constructor.
/// </summary>
public class GuiResourcePropertySetItem
{
	public GuiResourcePropertySetItem(StaticString name)
	{
		this.Name = name;
	}

	public GuiResourcePropertySetItem()
	{
	}

	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get { return this.Name; }
		set { this.Name = value; }
	}

	[DefaultValue(false)]
	[XmlAttribute("Inverted")]
	public bool Inverted { get; set; }
}
