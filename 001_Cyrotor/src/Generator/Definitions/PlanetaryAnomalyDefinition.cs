/*
 * Planetary anomaly loaded from an AnomalyDefinition XML element, keyed by its Name attribute. Its
 * generator info holds planet filters (must, any, not) and tag replacements that decide which
 * planets may receive the anomaly, plus a flag that excludes it from random placement.
 */
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using System.Collections.Generic;
using Cyrotor;


namespace Generator.Definitions
{
	/// <summary>
	/// Planetary Anomaly definition.
	/// </summary>
	[XmlRoot("AnomalyDefinition")]
	[XmlType("AnomalyDefinition")]
    public class PlanetaryAnomalyDefinition : IDatatableElement
    {
        /// <summary>
        /// Gets the name of the planetary anomaly.
        /// </summary>
        [XmlIgnore]
        public StaticString Name { get { return xmlName; } }

		/// <summary>
		/// Holds the raw Name attribute, which the Name property above exposes as the datatable
		/// key.
		/// </summary>
		[XmlAttribute("Name")]
		public string xmlName { get; set; }

        [XmlAttribute("Quality")]
        public string Quality { get; set; }

		/// <summary>
		/// Marked XmlIgnore, so loading never sets it; it stays false unless code assigns it.
		/// </summary>
		[XmlIgnore]
		public bool ExcludeFromGeneration { get; set; }
		[XmlElement("GeneratorInfo")]
		public GeneratorInfo Info { get; set; }

		public void PostDeserialization()
		{
		}

		public class GeneratorInfo
        {
			
			/// <summary>
			/// The three filter lists start empty, so an absent element leaves an empty list;
			/// PlanetTagsReplace gets no such default.
			/// </summary>
			public GeneratorInfo()
			{
				PlanetFilterAny = new List<string>();
				PlanetFilterMust = new List<string>();
				PlanetFilterNot = new List<string>();
			}
			[XmlAttribute("ExcludeFromRandomPlacement")]
			public bool ExcludeFromRandomPlacement { get; set; }
			[XmlElement("PlanetFilterMust")]
			public List<string> PlanetFilterMust { get; set; }
			[XmlElement("PlanetFilterAny")]
			public List<string> PlanetFilterAny { get; set; }
			[XmlElement("PlanetFilterNot")]
			public List<string> PlanetFilterNot { get; set; }
			[XmlElement("PlanetTagsReplace")]
			public List<string> PlanetTagsReplace { get; set; }
		}
    }
}
