/*
 * Names a cost reduction by string, read from the Name attribute of an XML element and exposed as
 * a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;

public class CostReductionReference
{
	[XmlIgnore]
	public StaticString CostReductionName { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableCostReductionName
	{
		get
		{
			return this.CostReductionName;
		}
		set
		{
			this.CostReductionName = value;
		}
	}
}
