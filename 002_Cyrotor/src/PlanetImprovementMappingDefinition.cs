/*
 * Datatable entry naming a planet improvement, read from the ImprovementName XML attribute.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class PlanetImprovementMappingDefinition : DatatableElement
{
    public PlanetImprovementMappingDefinition()
    {
    }

    [XmlAttribute(AttributeName = "ImprovementName")]
    public string ImprovementName { get; set; }
}
