/*
 * Describes, for a constructible category, which property supplies the reduction for each kind of
 * cost (buyout, production, retrofit). The mapping is read from XML as a list of Reduction
 * elements.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

public class CostReduction : DatatableElement
{
	public enum ReductionType
	{
		Buyout,
		Production,
		Retrofit
	}

	public class ReductionPropertyByReductionType
	{
		[XmlIgnore]
		public StaticString PropertyName { get; set; }

		[XmlAttribute]
		public CostReduction.ReductionType Type { get; set; }

		/// <summary>
		/// An omitted attribute leaves Priority at 0, and a value of 0 is not written out.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(0)]
		public int Priority { get; set; }

		[XmlAttribute("PropertyName")]
		public string XmlSerializablePropertyName
		{
			get
			{
				return (string)this.PropertyName;
			}
			set
			{
				this.PropertyName = (StaticString)value;
			}
		}
	}

	[XmlIgnore]
	public StaticString ConstructibleCategory { get; set; }

	/// <summary>
	/// Each Reduction child element becomes one entry; the category is XmlIgnore'd, so it is not
	/// filled from XML here.
	/// </summary>
	[XmlElement(ElementName = "Reduction", Type = typeof(CostReduction.ReductionPropertyByReductionType))]
	public CostReduction.ReductionPropertyByReductionType[] PropertyByType { get; set; }
}
