/*
 * Serializable definition of a simulation agent. Its prerequisites can mix path and interpreter
 * prerequisites, told apart by element name. IsSimulationObjectNotRequired lets the agent work
 * without a simulation object in its context.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;

    // This class wraps informations about an agent of the amas contained into an amas
    [XmlType("SimulationAgent"), XmlRoot("SimulationAgent")]
    public class SimulationAgentDefinition : AgentDefinition
    {
        public SimulationAgentDefinition()
        {
        }

        [
           XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite"),
           XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite"),
        ]
        public Prerequisite[] Prerequisites { get; set; }

        [XmlAttribute("IsSimulationObjectNotRequired")]
        public bool IsSimulationObjectNotRequired { get; set; }
    }
}
