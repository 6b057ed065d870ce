/*
 * Holds one localization pair, which XML serialization maps to a LocalizationPair element with the
 * name in its Name attribute and the value as its text. String properties convert to and from the
 * StaticString properties the rest of the code uses; a null name or value is written as an empty
 * string.
 */
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Localization
{
	[XmlRoot("LocalizationPair")]
	[XmlType("LocalizationPair")]
	public class LocalizationDatatableElement : IDatatableElement
	{
		[XmlIgnore]
		public StaticString Name { get; set; }

		[XmlIgnore]
		public StaticString Value { get; set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return (Name != null) ? Name.ToString() : string.Empty;
			}
			set
			{
				Name = new StaticString(value);
			}
		}

		[XmlText]
		public string XmlSerializableValue
		{
			get
			{
				return (Value != null) ? Value.ToString() : string.Empty;
			}
			set
			{
				Value = new StaticString(value);
			}
		}

		public LocalizationDatatableElement()
		{
		}

		public LocalizationDatatableElement(StaticString name, StaticString value)
		{
			Name = name;
			Value = value;
		}

		public virtual void PostDeserialization()
		{
		}
	}
}
