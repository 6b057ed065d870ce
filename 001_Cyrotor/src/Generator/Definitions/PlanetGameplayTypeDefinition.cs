using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Generator.Definitions
{
	/// <summary>
	/// Row keyed by PlanetType.
	/// </summary>
	public class PlanetGameplayTypeDefinition : IDatatableElement
	{
		/// <summary>
		/// Determine what gameplay types you can assign to a Pop situated on a planet
		/// </summary>

		[XmlAttribute("PlanetType")]
		public string PlanetType { get; set; }

		/// <summary>
		/// Each GameplayType element adds one entry. There is no wrapper element.
		/// </summary>
		[XmlElement("GameplayType")]
		public List<string> GameplayTypes { get; set; }

		[XmlIgnore]
		public StaticString Name { get { return PlanetType; } }

		public void PostDeserialization()
		{
		}
	}
}
