/*
 * XML-serializable record with a name, a list of variable names, a single-value or min/max type,
 * and a hidden flag.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;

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

	/// <summary>
	/// Name is held as a StaticString, and this string-typed mirror lets XmlSerializer read and
	/// write it as the Name attribute.
	/// </summary>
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
		set;
	}

	[XmlAttribute("Type")]
	public PerformanceType Type
	{
		get;
		set;
	}

	[XmlAttribute("Hidden")]
    [DefaultValue(false)]
	public bool Hidden
	{
		get;
		set;
	}
}
