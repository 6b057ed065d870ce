/*
 * Population cap group loaded from a PopulationCapacityGroup XML element, identified by Model plus
 * Rank. It pairs planet sizes with planet types.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Generator.Definitions
{
	[XmlType("PopulationCapacityGroup")]
	public class PlanetPopulationCapacityGroupDefinition : IDatatableElement
	{

        /// <summary>
        /// Determine population caps
        /// </summary>
        [XmlAttribute("Model")]
		public string Model { get; set; }


		[XmlAttribute("Rank")]
		public int Rank { get; set; }

		[XmlElement(ElementName = "PlanetSizeType", Type = typeof(PlanetSizeType))]
		public List<PlanetSizeType> PlanetSizeTypeList { get; set; }

		/// <summary>
		/// Model and Rank are joined with no separator, so Model "Std" with Rank 2 gives "Std2".
		/// </summary>
		[XmlIgnore]
		public StaticString Name { get { return string.Format("{0}{1}", Model, Rank); } }

		public void PostDeserialization()
		{
		}

		/// <summary>
		/// Each PlanetSizeType element pairs one Size attribute with one Type attribute.
		/// </summary>
		public class PlanetSizeType
        {
			[XmlAttribute("Size")]
			public string PlanetSize { get; set; }
			[XmlAttribute("Type")]
			public string PlanetType { get; set; }
		}    
	}
}
