/*
 * Definitions of data-table elements that carry a category string read from XML. The two planet
 * subclasses add no members.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class PropagatedPlanetDescriptorDefinition : PropagatedSimulationElementDefinition
{
	public PropagatedPlanetDescriptorDefinition()
	{
	}
}

public class PropagatedPlanetPropertyDefinition : PropagatedSimulationElementDefinition
{
	public PropagatedPlanetPropertyDefinition()
	{
	}
}

public class PropagatedSimulationElementDefinition : DatatableElement
{
	public PropagatedSimulationElementDefinition()
	{
	}

	/// <summary>
	/// Exposes the XML string as a StaticString through an implicit conversion each time it is
	/// read; the property itself is not serialized.
	/// </summary>
	[XmlIgnore]
	public StaticString Category
	{
		get
		{
			return this.XmlSerializableCategory;
		}
	}
	[XmlAttribute("Category")]
	public string XmlSerializableCategory;
	public static readonly StaticString CategoryPlanet = "Planet";
}
