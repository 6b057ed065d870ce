/*
 * XML definition that pairs a named reference to a play with the camera shots used for it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class EncounterPlayConfigurationDefinition
{
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "PlayReference")]
    public XmlNamedReference PlayReference { get; set; }

    /// <summary>
    /// Both element names fill the same list: Shot_EncounterEvent elements are read as
    /// CameraShotDefinition_EncounterEvent and plain Shot elements as CameraShotDefinition.
    /// </summary>
    [XmlElement(Type = typeof(CameraShotDefinition), ElementName = "Shot")]
    [XmlElement(Type = typeof(CameraShotDefinition_EncounterEvent), ElementName = "Shot_EncounterEvent")]
    public List<CameraShotDefinition> Shots { get; set; }

    public EncounterPlayDefinition GetPlayDefinition()
    {
        if (this.PlayReference == null)
            throw new Cyrotor.Diagnostics.Exception("The play configuration does not reference any play.");

        // Starts as null and is filled by resolving PlayReference; whatever the resolver leaves
        // here is returned.
        EncounterPlayDefinition playDefinition = null;
        XmlNamedReference.GetInstanceFromXmlReference(this.PlayReference, ref playDefinition);

        return playDefinition;
    }
}
