namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System.Xml.Serialization;

    // This class wraps informations about an agent of the amas contained into an amas
    [XmlType("SimulationNormalizedComputedAgent"), XmlRoot("SimulationNormalizedComputedAgent")]
    public class SimulationNormalizedComputedAgentDefinition : SimulationNormalizedAgentDefinition
    {
        public SimulationNormalizedComputedAgentDefinition()
        {
            this.AssemblyQualifiedName = typeof(SimulationNormalizedComputedAgent).AssemblyQualifiedName;
        }

        // The result of the interpreter is a value from simulation
        [XmlElement("Value")]
        public SimulationInterpreterValueDefinition Value { get; set; }
    }
}
