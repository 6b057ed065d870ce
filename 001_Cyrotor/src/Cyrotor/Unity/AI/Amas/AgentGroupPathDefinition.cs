/*
 * Holds an agent name and an agent-group path read from XML, and builds the path object whenever
 * the path text is set.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System.Xml.Serialization;

    public class AgentGroupPathDefinition
    {
        #region Fields

        private string initialPath;

        #endregion

        #region Properties

        [XmlIgnore]
        public StaticString AgentReference { get; private set; }

        [XmlIgnore]
        public AgentGroupPath Path { get; private set; }

        [XmlAttribute("AgentReference")]
        public string SerializableAgentReference
        {
            get
            {
                return this.AgentReference;
            }

            set
            {
                this.AgentReference = value;
            }
        }

        [XmlText]
        public string SerializablePath
        {
            get
            {
                return this.initialPath;
            }

            set
            {
                // The raw text is kept so it is written back unchanged, while null or empty text
                // still gets a path built from an empty string, so Path is never null once this
                // setter has run.
                this.initialPath = value;
                if (string.IsNullOrEmpty(value))
                {
                    this.Path = new AgentGroupPath(string.Empty);
                }
                else
                {
                    this.Path = new AgentGroupPath(value);
                }
            }
        }

        #endregion
    }
}
