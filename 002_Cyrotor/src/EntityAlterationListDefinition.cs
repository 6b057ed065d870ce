/*
 * Datatable element holding a list of simulation alterations, read from XML elements named
 * SimulationAlteration.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class EntityAlterationListDefinition : DatatableElement
{
	[XmlElement(Type = typeof(SimulationEntityAlterationDefinition), ElementName = "SimulationAlteration")]
	public SimulationEntityAlterationDefinition[] AlterationDefinitions { get; set; }
}
