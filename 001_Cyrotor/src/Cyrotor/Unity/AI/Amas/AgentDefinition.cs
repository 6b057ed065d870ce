namespace Cyrotor.Unity.AI.Amas
{
    using System.Globalization;
    using System.Xml.Serialization;

    using Cyrotor.Unity.AI.Amas.Simulation;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Xml;

    [XmlRoot("Agent")]
    [XmlType("Agent")]
    public class AgentDefinition : IDatatableElement
    {
        #region Properties
        [XmlElement("CurveReference")]
        public XmlNamedReference AnimationCurveReference { get; set; }

        /// <summary>
        /// Gets the assembly qualified name of the type of the agent that'll be build with this definition. 
        /// </summary>
        /// <value>The name of the type.</value>
        [XmlAttribute]
        public string AssemblyQualifiedName { get; set; }

        /// <summary>
        /// When true, no tracker is created and the agent's value is never adjusted by criticity.
        /// </summary>
        [XmlAttribute("DisableAdjustValueTracker")]
        public bool DisableAdjustValueTracker { get; set; }

        /// <summary>
        /// Represent all influences receive by this agent.
        /// </summary>
        [XmlElement("InfluencesReceived")]
        public InfluencesReceivedDefinition InfluencesReceived { get; set; }

        /// <summary>
        /// Gets the name of the definition.
        /// </summary>
        /// <value>The name.</value>
        [XmlIgnore]
        public virtual StaticString Name { get; protected set; }

        /// <summary>
        /// Each parameter's value is typed from its text in XmlSerializableValue.
        /// </summary>
        [XmlElement(ElementName = "Parameter", Type = typeof(Parameter))]
        public Parameter[] Parameters { get; set; }

        /// <summary>
        /// Gets or sets the value max that this agent'll be able to achieve.
        /// </summary>
        /// <value>The value max.</value>
        [XmlElement("ValueMax")]
        public float ValueMax { get; set; }

        /// <summary>
        /// Gets or sets the value min that this agent'll be able to achieve.   
        /// </summary>
        /// <value>The value min.</value>
        [XmlElement("ValueMin")]
        public float ValueMin { get; set; }

        /// <summary>
        /// Gets or sets the serializable name (it's can never be <c>null</c>).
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
        #endregion

        /// <summary>
        /// Influence kinds are told apart by element name; each maps to its own definition type.
        /// </summary>
        public struct InfluencesReceivedDefinition
        {
            [XmlElement("ConstantInfluence", typeof(ConstantInfluenceDefinition))]
            [XmlElement("FunctionInfluence", typeof(FunctionInfluenceDefinition))]
            [XmlElement("SimulationInfluence", typeof(SimulationInfluenceDefinition))]
            public InfluenceDefinition[] InfluenceDefinitions { get; set; }
        }

        public struct Parameter
        {
            #region Properties

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>The name.</value>
            [XmlIgnore]
            public StaticString Name { get; private set; }

            /// <summary>
            /// Gets the value.
            /// </summary>
            /// <value>The value.</value>
            [XmlIgnore]
            public object Value { get; private set; }

            /// <summary>
            /// Gets or sets the name of the xml serializable.
            /// </summary>
            /// <value>The name of the xml serializable.</value>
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

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            [XmlText]
            public string XmlSerializableValue
            {
                get
                {
                    return this.Value != null ? System.Convert.ToString(this.Value, CultureInfo.InvariantCulture) : string.Empty;
                }

                set
                {
                    float @float;
                    // A number is tried first, so "1" is stored as a float and never as a bool;
                    // parsing follows the invariant culture that the data files are written in.
                    if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out @float))
                    {
                        this.Value = @float;
                    }
                    else
                    {
                        bool @bool;
                        if (bool.TryParse(value, out @bool))
                        {
                            // Only "true"/"false" text reaches here; anything else stays a string.
                            this.Value = @bool;
                        }
                        else
                        {
                            this.Value = value;
                        }
                    }
                }
            }

            #endregion
        }
    }
}
