/*
 * XML definition of a linked normalized agent. Its constructor names
 * SimulationNormalizedLinkedAgent as the type. Each LinkedAgentReference element names an agent
 * looked up in the same parent group. LinkedAgentValueSum is the expression for the total the
 * linked agents share.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System.Xml.Serialization;
    using Cyrotor.Unity.Xml;

    // This class wraps informations about an agent of the amas contained into an amas
    [XmlType("SimulationNormalizedLinkedAgent"), XmlRoot("SimulationNormalizedLinkedAgent")]
    public class SimulationNormalizedLinkedAgentDefinition : SimulationNormalizedAgentDefinition
    {
        public SimulationNormalizedLinkedAgentDefinition()
        {
            this.AssemblyQualifiedName = typeof(SimulationNormalizedLinkedAgent).AssemblyQualifiedName;
        }

        [XmlElement("LinkedAgentReference")]
        public XmlNamedReference[] LinkedAgentReferences { get; set; }

        [XmlElement("LinkedAgentValueSum")]
        public SimulationInterpreterValueDefinition LinkedAgentValueSum { get; set; }
    }
}
