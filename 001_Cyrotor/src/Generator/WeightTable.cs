using System.Collections.Generic;
using System.Xml.Serialization;

namespace Generator
{
	/// <summary>
	/// A named table of weighted tags, from which the galaxy generator draws (a star type, a
	/// faction...) with a chance in proportion to each weight.
	/// </summary>
	public class WeightTable
	{
		[XmlAttribute("Name")]
		public string TableName { get; set; }

		[XmlElement("Entry")]
		public List<Entry> Entries { get; set; }

		public class Entry
		{
			[XmlAttribute("Tag")]
			public string Tag { get; set; }

			[XmlAttribute("Weight")]
			public float Weight { get; set; }
		}
	}
}
