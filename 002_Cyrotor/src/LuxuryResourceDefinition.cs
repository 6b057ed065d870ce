/*
 * Extends a resource definition with an XML Level attribute, which is 1 when the attribute is
 * absent.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class LuxuryResourceDefinition : ResourceDefinition
{
    public LuxuryResourceDefinition()
    {
        Level = 1;
    }

    [XmlAttribute("Level")]
    public int Level { get; set; }
}
