/*
 * Describes one weighted fleet composition within a power level, read from XML. It lists ship
 * designs and reinforcement options. PostDeserialization replaces missing arrays with empty ones
 * and logs content that is invalid.
 */
namespace AI
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Cyrotor.Unity.Xml;

    public class PirateFleetSpawn
    {
        private ShipDesignDefinition[] shipDesignDefinitions;

        public PirateFleetSpawn()
        {
            // XmlSerializer does not apply DefaultValue, so this constructor assignment is what
            // makes an omitted Weight come out as 1.
            this.Weight = 1;
        }

        [XmlElement("ShipDesignReference")]
        public XmlNamedReference[] ShipDesignReferences { get; set; }

        [XmlIgnore]
        public ShipDesignDefinition[] ShipDesignDefinitions
        {
            get
            {
                return this.shipDesignDefinitions ?? XmlNamedReference.GetInstancesFromXmlReferences(this.ShipDesignReferences, ref this.shipDesignDefinitions);
            }
        }

        [XmlAttribute, DefaultValue(1)]
        public int Weight { get; set; }

        [XmlElement("Reinforcement")]
        public PirateFleetReinforcement[] Reinforcements { get; set; }

        public void PostDeserialization(PiratePowerLevelDefinition parent)
        {
            if (this.ShipDesignReferences == null)
            {
                this.ShipDesignReferences = new XmlNamedReference[0];
            }

            // A weight of zero or less is only logged and is left unchanged.
            if (this.Weight <= 0)
            {
                Data.LogError("{0} {1} has a FleetSpawn with an invalid weight", new object[] { parent.GetType(), parent.Name });
            }

            if (this.Reinforcements == null)
            {
                this.Reinforcements = new PirateFleetReinforcement[0];
            }

            // Both arrays are non-null by this point, so the sum is safe. For example, 0 designs
            // plus 0 reinforcements gives an error.
            if (this.ShipDesignReferences.Length + this.Reinforcements.Length == 0)
            {
                Data.LogError("{0} {1} has a FleetSpawn with no content", new object[] { parent.GetType(), parent.Name });
            }
        }
    }
}
