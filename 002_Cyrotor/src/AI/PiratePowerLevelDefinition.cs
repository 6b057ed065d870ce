/*
 * A datatable entry for one pirate power level. It holds a numeric PowerLevel, a Difficulty, a
 * minimum power points stock, simulation descriptors, weighted fleet spawn options, a fleet
 * mission reference and an optional droplist. Referenced definitions are resolved lazily from
 * their XML references and cached in private fields. PostDeserialization replaces a missing
 * FleetSpawns array with an empty one and calls PostDeserialization on each spawn and on the
 * droplist, passing this definition as the parent. The spawns use that parent only to name it in
 * their error messages.
 */
namespace AI
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using Cyrotor;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Xml;

    public class PiratePowerLevelDefinition : DatatableElement, IDescriptorEffectProviderExtended, IDescriptorEffectProvider
    {
        private static readonly string ReadOnlyDefaultClass = "ClassPlanet";

        private static readonly Tags ReadOnlyIgnoreContextTags = new Tags("ClassEmpire");

        private SimulationDescriptor[] descriptors;

        private FleetMissionDefinition fleetMissionDefinition;

        public PiratePowerLevelDefinition()
        {
        }

        [XmlAttribute]
        public int PowerLevel { get; set; }

        /// <summary>
        /// A string attribute for XmlSerializer that is converted to and from the StaticString
        /// Difficulty.
        /// </summary>
        [XmlAttribute("Difficulty")]
        public string XmlSerializableDifficulty
        {
            get
            {
                return this.Difficulty;
            }

            set
            {
                this.Difficulty = value;
            }
        }

        [XmlIgnore]
        public StaticString Difficulty { get; private set; }

        [XmlAttribute]
        public float MinimumPowerPointsStock { get; set; }

        [XmlIgnore]
        public SimulationDescriptor[] Descriptors
        {
            get
            {
                // This getter always calls the helper and passes the cache by ref, whereas
                // GetDescriptors returns the cached array first.
                return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
            }
        }

        [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
        public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

        /// <summary>
        /// IgnoreContextTags always holds ClassEmpire, and DefaultClass always holds ClassPlanet;
        /// both are fixed static values.
        /// </summary>
        [XmlIgnore]
        public Tags IgnoreContextTags
        {
            get { return ReadOnlyIgnoreContextTags; }
        }

        [XmlIgnore]
        public virtual StaticString DefaultClass
        {
            get { return ReadOnlyDefaultClass; }
        }

        [XmlElement("FleetSpawn")]
        public PirateFleetSpawn[] FleetSpawns { get; set; }

        [XmlElement]
        public XmlNamedReference FleetMissionDefinitionReference { get; set; }

        [XmlIgnore]
        public FleetMissionDefinition FleetMissionDefinition
        {
            get
            {
                // The mission definition is resolved once and then read from the cached field.
                return this.fleetMissionDefinition ?? XmlNamedReference.GetInstanceFromXmlReference(this.FleetMissionDefinitionReference, ref this.fleetMissionDefinition);
            }
        }

        /// <summary>
        /// Optional; when the XML has no Droplist element, the property stays null.
        /// </summary>
        [XmlElement("Droplist"), DefaultValue(null)]
        public PirateDroplist Droplist { get; set; }

        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            return this.descriptors ?? this.Descriptors;
        }

        public override void PostDeserialization()
        {
            base.PostDeserialization();

            if (this.FleetSpawns == null)
            {
                this.FleetSpawns = new PirateFleetSpawn[0];
            }
            else
            {
                // Each spawn receives this definition, so its errors name this type and this
                // definition's Name.
                for (int index = 0; index < this.FleetSpawns.Length; index++)
                {
                    this.FleetSpawns[index].PostDeserialization(this);
                }
            }

            // The droplist is checked only when it is present.
            if (this.Droplist != null)
            {
                this.Droplist.PostDeserialization(this);
            }
        }
    }
}
