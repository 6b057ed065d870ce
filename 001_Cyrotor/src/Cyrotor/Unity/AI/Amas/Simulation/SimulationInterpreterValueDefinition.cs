/*
 * Describes how to get a raw number: an interpreter expression, plus an optional simulation path
 * or agent group path. Setting the serialized expression also tokenizes it into reverse Polish
 * notation. Setting the serialized simulation path also builds the SimulationPath. Readers
 * therefore use the parsed forms, while the raw strings are what the XML serializer reads back.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;

    public class SimulationInterpreterValueDefinition
    {
        private string initialSimulationPath;
        private string initialValue = string.Empty;

        public SimulationInterpreterValueDefinition()
        {
        }

        [XmlElement("AmasPath")]
        public AgentGroupPathDefinition AgentGroupPathDefinition { get; set; }

        [XmlIgnore]
        public object[] InterpreterTokensValue { get; private set; }

        [XmlElement("InterpreterValue")]
        public string SerializableInterpreterValue
        {
            get
            {
                return this.initialValue;
            }

            set
            {
                this.initialValue = value;
                // A null or empty expression leaves no tokens, and the normalized agent's
                // ComputeValue then returns 0 for this definition.
                this.InterpreterTokensValue = string.IsNullOrEmpty(value) ? null : Interpreter.TokenizeToReversePolishNotation(value);
            }
        }

        [XmlElement("SimulationPath")]
        public string SerializableSimulationPath
        {
            get { return this.initialSimulationPath; }
            set
            {
                this.initialSimulationPath = value;

                if (string.IsNullOrEmpty(value))
                {
                    this.SimulationPath = null;
                }
                else
                {
                    this.SimulationPath = new SimulationPath(value);
                }
            }
        }

        [XmlIgnore]
        public SimulationPath SimulationPath { get; private set; }
    }
}
