namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System.Xml.Serialization;

    // This class wraps informations about an agent of the amas contained into an amas
    [XmlType("SimulationNormalizedAgent"), XmlRoot("SimulationNormalizedAgent")]
    public class SimulationNormalizedAgentDefinition : SimulationAgentDefinition
    {
        public SimulationNormalizedAgentDefinition()
        {
            this.AssemblyQualifiedName = typeof(SimulationNormalizedAgent).AssemblyQualifiedName;
        }

        // The result of the interpreter is raw values

        [XmlElement("MaximumValue")]
        public SimulationInterpreterValueDefinition MaximumValue { get; set; }

        [XmlElement("MinimumValue")]
        public SimulationInterpreterValueDefinition MinimumValue { get; set; }

        [XmlElement("ValueInit")]
        public SimulationInterpreterValueDefinition ValueInit { get; set; }
    }
}
