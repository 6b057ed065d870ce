/*
 * Adds empire ranking properties to the star system scan view, read from Property elements inside
 * an EmpireRankingProperties wrapper. Each property pairs a Name with a PropertyName, both stored
 * as StaticString and set from XML through string wrappers. Their setters are protected, so
 * outside code sets them only through those wrappers.
 */
using Cyrotor;
using System.Xml.Serialization;

public class StarSystemOverviewScanViewGuiElement : ScanViewWindowGuiElement
{
	[XmlArray("EmpireRankingProperties")]
	[XmlArrayItem("Property", typeof(StarSystemOverviewScanViewGuiElement.EmpireRankingProperty))]
	public StarSystemOverviewScanViewGuiElement.EmpireRankingProperty[] EmpireRankingProperties { get; set; }

	public class EmpireRankingProperty
	{
		[XmlIgnore]
		public virtual StaticString Name { get; protected set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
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

		[XmlIgnore]
		public virtual StaticString PropertyName { get; protected set; }

		[XmlAttribute("PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return this.PropertyName;
			}
			set
			{
				this.PropertyName = value;
			}
		}
	}
}
