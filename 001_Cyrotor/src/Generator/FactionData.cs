/*
 * XML-serializable faction record, with Name and AffinityMapping as attributes and each Trait as a
 * repeated Trait element that has no wrapping element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;


using UnityEngine;

namespace Generator
{
    [XmlType("Faction")]
    public class FactionData
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("AffinityMapping")]
        public string AffinityMapping { get; set; }

        [XmlElement("Trait")]
        public List<string> Traits { get; set; }

        public FactionData()
        {
            // Starts Traits empty instead of null.
            Traits = new List<string>();
        }
    }
}
