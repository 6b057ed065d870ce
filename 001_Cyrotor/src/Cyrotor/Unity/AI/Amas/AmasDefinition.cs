/*
 * XML-serializable definition of an Amas that adds an iteration count read from an attribute.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System.Xml.Serialization;

    [XmlType("Amas"), XmlRoot("Amas")]
    public class AmasDefinition : AgentGroupDefinition
    {
        public AmasDefinition()
        {
        }

        [XmlAttribute]
        public int IterationCount { get; set; }
    }
}
