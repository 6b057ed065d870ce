namespace Cyrotor.Unity.AI.Amas
{
    using System.Xml.Serialization;

    /// <summary>
    /// Common XML part of every influence: where the target agent is and which runtime type to
    /// build.
    /// </summary>
    public abstract class InfluenceDefinition
    {
        /// <summary>
        /// Gets / sets a boolean if the path lead to an agent in another agent group
        /// </summary>
        [XmlAttribute]
        public bool DifferentAgentGroup { get; set; }

        /// <summary>
        /// Gets the name of the origin agent reference that must by evaluated to transform the relative path into an absolute path.
        /// </summary>
        [XmlIgnore]
        public StaticString OriginAgentReference { get; private set; }

        /// <summary>
        /// Gets/Sets the path to the influenced agent.
        /// </summary>
        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>
        /// Gets the type that can be deserialized.
        /// </summary>
        [XmlAttribute]
        public string AssemblyQualifiedName { get; set; }

        /// <summary>
        /// Gets or sets the string representing the origin agent reference.
        /// </summary>
        [XmlAttribute("OriginAgentReference")]
        public string SerializableOriginAgentReference
        {
            // Exposes the StaticString reference as a plain string so XmlSerializer can read and
            // write the attribute.
            get { return this.OriginAgentReference; }
            set { this.OriginAgentReference = value; }
        }
    }
}
