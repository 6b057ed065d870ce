using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Generator.Definitions
{
	public class PlanetTierDefinition : IDatatableElement
	{
        /// <summary>
        /// Determine what adaptations you can assign to a planet in function of its description
        /// </summary>

        [XmlAttribute("Model")]
		public string Model { get; set; }

		[XmlAttribute("Rank")]
		public int Rank { get; set; }

		[XmlElement("PlanetType")]
		public List<string> PlanetTypes { get; set; }

		/// <summary>
		/// Same Model+Rank key, e.g. "Base3". It is read-only, so XmlSerializer skips it even
		/// without XmlIgnore.
		/// </summary>
		public StaticString Name { get { return string.Format("{0}{1}", Model, Rank); } }

		public void PostDeserialization()
		{
		}

	}
}
