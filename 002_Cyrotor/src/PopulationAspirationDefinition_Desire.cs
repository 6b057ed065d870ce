/*
 * Describes a desire aspiration, adding a politics reference element. Its type and simulation
 * class are fixed by the constructor and excluded from XML.
 */
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;

public class PopulationAspirationDefinition_Desire : PopulationAspirationDefinition
{
	[XmlElement("PoliticsReference")]
	public XmlNamedReference PoliticsReference { get; set; }

	[XmlIgnore]
	public override AspirationType Type { get; set; }

	[XmlIgnore]
	public override string XmlSerializableSimulationClass
	{
		get
		{
			return SimulationClass;
		}
		set
		{
			SimulationClass = value;
		}
	}

	public PopulationAspirationDefinition_Desire()
	{
		Type = AspirationType.Desire;
		SimulationClass = "ClassPopulationEmpire";
	}
}
