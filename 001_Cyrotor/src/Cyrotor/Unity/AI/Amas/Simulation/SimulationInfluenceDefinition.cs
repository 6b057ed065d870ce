/*
 * XML definition of a simulation influence. Its constructor names SimulationInfluence as the type,
 * Value gives the link's value, and optional prerequisite sets apply to the origin and destination
 * agents.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System.Xml.Serialization;
    using Cyrotor.Unity.Framework;

    public class SimulationInfluenceDefinition : InfluenceDefinition
    {
        public SimulationInfluenceDefinition()
        {
            this.AssemblyQualifiedName = typeof(SimulationInfluence).FullName;
        }

        [XmlAttribute]
        public float Value { get; set; }

        [XmlElement]
        public PrerequisitesDefinition OriginPrerequisites { get; set; }

        [XmlElement]
        public PrerequisitesDefinition DesitinationPrerequisites { get; set; }
    }
}
