/*
 * Describes one reinforcement option for a pirate fleet, read from XML. It holds ship design
 * references, simulation descriptor references and a Cost. The referenced definitions are resolved
 * on first access and cached in private arrays. GetDescriptors provides the descriptors through
 * IDescriptorEffectProvider.
 */
namespace AI
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using Cyrotor;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Xml;

    public class PirateFleetReinforcement : IShipDesignInfoListProvider, IDescriptorEffectProvider
    {
        public static readonly Cyrotor.StaticString DescriptorType = (Cyrotor.StaticString)"PirateReinforcement";

        private ShipDesignDefinition[] shipDesignDefinition;
        private SimulationDescriptor[] simulationDescriptors;

        public PirateFleetReinforcement()
        {
        }

        [XmlElement("ShipDesignReference")]
        public XmlNamedReference[] ShipDesignReferences { get; set; }

        [XmlElement("SimulationDescriptorReference")]
        public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

        [XmlIgnore]
        public ShipDesignDefinition[] ShipDesignDefinitions
        {
            get
            {
                // The ?? skips the lookup once the cache is filled; the helper receives the field
                // by ref so that it can store the resolved array there.
                return this.shipDesignDefinition ?? XmlNamedReference.GetInstancesFromXmlReferences(this.ShipDesignReferences, ref this.shipDesignDefinition);
            }
        }

        [XmlIgnore]
        public SimulationDescriptor[] SimulationDescriptors
        {
            get
            {
                return this.simulationDescriptors
                                 ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(
                                        this.SimulationDescriptorReferences,
                                        ref this.simulationDescriptors);
            }
        }

        /// <summary>
        /// Read from an XML attribute of the Reinforcement element.
        /// </summary>
        [XmlAttribute]
        public float Cost { get; set; }

        [XmlIgnore]
        public StaticString DefaultClass
        {
            get
            {
                // The default simulation class is a fixed string.
                return "Fleet";
            }
        }

        /// <summary>
        /// Reading SimulationDescriptors here resolves and caches the descriptors on the first
        /// call.
        /// </summary>
        public IEnumerable<SimulationDescriptor> GetDescriptors()
        {
            return this.SimulationDescriptors;
        }
    }
}
