using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Generator.Definitions
{
	public class PlanetTemperatureDefinition : IDatatableElement
	{
		/// <summary>
		/// Determine the temperature level for a given type of planet (hot, temperate, cold)
		/// </summary>
		[XmlAttribute("PlanetType")]
		public string PlanetType { get; set; }

		/// <summary>
		/// Temperature is an integer attribute. A non-integer value fails deserialization.
		/// </summary>
		[XmlAttribute("Temperature")]
		public int Temperature { get; set; }

		/// <summary>
		/// Keyed by PlanetType.
		/// </summary>
		[XmlIgnore]
		public StaticString Name { get { return PlanetType; } }

		public void PostDeserialization()
		{
		}

	}
}
