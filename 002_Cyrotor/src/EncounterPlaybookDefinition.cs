/*
 * XML definition of a playbook: its play configurations come from repeated Play elements, plus a
 * GroupIndex attribute.
 */
using System;
using System.Xml.Serialization;

public class EncounterPlaybookDefinition
{
    [XmlElement(Type = typeof(EncounterPlayConfigurationDefinition), ElementName = "Play")]
    public EncounterPlayConfigurationDefinition[] Plays { get; set; }

    [XmlAttribute("GroupIndex")]
    public int GroupIndex { get; set; }
}
