namespace Cyrotor.Unity.AI.Amas
{
    using System.Xml.Serialization;

    using Cyrotor.Path;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Xml;

    [XmlRoot("AgentGroup")]
    [XmlType("AgentGroup")]
    public class AgentGroupDefinition : IDatatableElement // doit avoir un path declaré de la racine sionon pas de possibilité de trouver.
    {
        #region Fields

        private AgentDefinition[] agentDefinitions;

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the serializable agent definitions.
        /// </summary>
        /// <value>The serializable agent definitions.</value>
        [XmlElement("AgentReference", typeof(XmlNamedReference))]
        public XmlNamedReference[] AgentReferences { get; set; }

        /// <summary>
        /// Gets the agent definitions.
        /// </summary>
        /// <value>The agents.</value>
        [XmlIgnore]
        public AgentDefinition[] Agents
        {
            get
            {
                // Resolves the references into definitions and caches them in agentDefinitions;
                // Release clears that cache.
                return XmlNamedReference.GetInstancesFromXmlReferences(this.AgentReferences, ref this.agentDefinitions);
            }
        }

        /// <summary>
        /// Gets the name of the definition.
        /// </summary>
        /// <value>The name.</value>
        [XmlIgnore]
        public StaticString Name { get; protected set; }

        /// <summary>
        /// Gets or sets the serializable name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }

            set
            {
                this.Name = value;
            }
        }

        #endregion

        #region Methods
        
        public virtual void PostDeserialization()
        {
        }

        /// <summary>
        /// Drops only the cached definitions; they are resolved again on the next Agents read.
        /// </summary>
        public void Release()
        {
            this.agentDefinitions = null;
        }

        #endregion // Methods
    }
}
