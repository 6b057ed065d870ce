/*
 * Describes a star system node as loaded from XML: the system's simulation descriptors and a list
 * of planet definitions, each with descriptors, anomalies, curiosities and resource deposits. The
 * XML holds only named references. Each [XmlIgnore] property resolves its references through
 * XmlNamedReference when first read and keeps the result in a private cache field. Nothing is
 * looked up before a property is read.
 */
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class StarSystemNodeDefinition : DatatableElement
{
    [XmlIgnore]
    public SimulationDescriptor[] SystemDescriptors
    {
        get
        {
            // The cache is tested for null only, so if resolution leaves it null the lookup
            // repeats on every read.
            if (this.cachedSystemDescriptors == null)
            {
                Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(this.XmlSerializableSystemDescriptors, ref this.cachedSystemDescriptors);
            }
            return this.cachedSystemDescriptors;
        }
    }

    /// <summary>
    /// Uses the same element name, SimulationDescriptorReference, as the planet descriptor list;
    /// the two sit at different nesting levels.
    /// </summary>
    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference))]
    public Cyrotor.Unity.Xml.XmlNamedReference[] XmlSerializableSystemDescriptors { get; set; }

    [XmlElement(ElementName = "PlanetDefinition", Type = typeof(StarSystemNodeDefinition.PlanetDefinition))]
    public StarSystemNodeDefinition.PlanetDefinition[] PlanetDefinitions { get; set; }

    /// <summary>
    /// PlanetDefinition is a struct, so its cache fields live in each copy: reading through
    /// PlanetDefinitions[i] fills the array element's cache in place, while reading through a local
    /// copy fills only that copy.
    /// </summary>
    public struct PlanetDefinition
    {
        private SimulationDescriptor[] cachedPlanetDescriptors;

        private AnomalyDefinition[] cachedAnomalyDefinitions;

        private CuriosityDefinition[] cachedCuriosityDefinitions;

        [XmlIgnore]
        public SimulationDescriptor[] PlanetDescriptors
        {
            get
            {
                // Same lazy, null-tested caching as SystemDescriptors, kept per struct copy.
                if (this.cachedPlanetDescriptors == null)
                {
                    Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences<SimulationDescriptor>(this.XmlSerializablePlanetDescriptors, ref this.cachedPlanetDescriptors);
                }
                return this.cachedPlanetDescriptors;
            }
        }

        [XmlIgnore]
        public AnomalyDefinition[] AnomalyDefinitions
        {
            get
            {
                if (this.cachedAnomalyDefinitions == null)
                {
                    Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences<AnomalyDefinition>(this.XmlSerializableAnomalyReference, ref this.cachedAnomalyDefinitions);
                }
                return this.cachedAnomalyDefinitions;
            }
        }

        [XmlIgnore]
        public CuriosityDefinition[] CuriosityDefinitions
        {
            get
            {
                if (this.cachedCuriosityDefinitions == null)
                {
                    Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences<CuriosityDefinition>(this.XmlSerializableCuriosityReference, ref this.cachedCuriosityDefinitions);
                }
                return this.cachedCuriosityDefinitions;
            }
        }

        [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference))]
        public Cyrotor.Unity.Xml.XmlNamedReference[] XmlSerializablePlanetDescriptors { get; set; }

        [XmlElement(ElementName = "AnomalyReference", Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference))]
        public Cyrotor.Unity.Xml.XmlNamedReference[] XmlSerializableAnomalyReference { get; set; }

        [XmlElement(ElementName = "CuriosityReference", Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference))]
        public Cyrotor.Unity.Xml.XmlNamedReference[] XmlSerializableCuriosityReference { get; set; }

        /// <summary>
        /// Each entry pairs one deposit definition reference with one size descriptor reference.
        /// </summary>
        [XmlElement(ElementName = "ResourceDeposit", Type = typeof(StarSystemNodeDefinition.PlanetDefinition.ResourceDepositDefinitionWithSize))]
        public StarSystemNodeDefinition.PlanetDefinition.ResourceDepositDefinitionWithSize[] ResourceDepositDefinitionsWithSize { get; set; }

        /// <summary>
        /// Also a struct, so the same per-copy caching rule as PlanetDefinition holds for its two
        /// cached references.
        /// </summary>
        public struct ResourceDepositDefinitionWithSize
        {
            private SimulationDescriptor cachedSizeDescriptor;

            private ResourceDepositDefinition cachedResourceDepositDefinition;

            [XmlIgnore]
            public SimulationDescriptor SizeDescriptor
            {
                get
                {
                    if (this.cachedSizeDescriptor == null)
                    {
                        // Uses the single-reference form, since each deposit names one size
                        // descriptor.
                        Cyrotor.Unity.Xml.XmlNamedReference.GetInstanceFromXmlReference<SimulationDescriptor>(this.XmlSerializableSizeDescriptorReference, ref this.cachedSizeDescriptor);
                    }
                    return this.cachedSizeDescriptor;
                }
            }

            [XmlIgnore]
            public ResourceDepositDefinition ResourceDepositionDefinition
            {
                get
                {
                    if (this.cachedResourceDepositDefinition == null)
                    {
                        Cyrotor.Unity.Xml.XmlNamedReference.GetInstanceFromXmlReference<ResourceDepositDefinition>(this.XmlSerializableResourceDepositDefinitionReference, ref this.cachedResourceDepositDefinition);
                    }
                    return this.cachedResourceDepositDefinition;
                }
            }

            [XmlElement(ElementName = "DefinitionReference", Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference))]
            public Cyrotor.Unity.Xml.XmlNamedReference XmlSerializableResourceDepositDefinitionReference { get; set; }

            [XmlElement(ElementName = "SizeDescriptorReference", Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference))]
            public Cyrotor.Unity.Xml.XmlNamedReference XmlSerializableSizeDescriptorReference { get; set; }
        }
    }

    /// <summary>
    /// Backing cache for SystemDescriptors; null means not resolved yet.
    /// </summary>
    private SimulationDescriptor[] cachedSystemDescriptors;
}
