using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;

/// <summary>
/// An XML-defined empire statistic. Name is a StaticString loaded through the string property
/// below.
/// </summary>
public class EmpirePerformanceTracker
{
	public enum PerformanceType
	{
		SingleValue,
		MinMax
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializablePropertyName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlElement("Variable")]
	public string[] Variables
	{
		get;
		private set;
	}

	[XmlAttribute("Type")]
	public PerformanceType Type
	{
		get;
		private set;
	}

	[XmlAttribute("Hidden")]
    [DefaultValue(false)]
	public bool Hidden
	{
		get;
		private set;
	}
}
