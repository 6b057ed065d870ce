/*
 * Data entry for a time bubble type, read from XML: a base duration in turns, which TimeBubble
 * scales by the empire's speed multiplier, plus simulation descriptor references. It is also the
 * factory that builds the bubble, with create and destroy hooks that subclasses can override.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class TimeBubbleDefinition : DatatableElement
{
    public TimeBubbleDefinition() : base()
    {
    }

    [XmlAttribute("Duration")]
    public int Duration { get; set; }

    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // After the first read, the cached array is returned; before that, the XML references
            // are resolved, with the field passed by ref so the helper can fill the cache.
            return descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors);
        }
    }

    /// <summary>
    /// Subclasses override this to build their own bubble type, as the fast-forward definition
    /// does.
    /// </summary>
    public virtual TimeBubble CreateTimeBubble(GameEntityGUID guid, Empire empire, GameNode node)
    {
        return new TimeBubble(guid, this, empire, node);
    }

    public virtual void OnBubbleCreated(TimeBubble timeBubble)
    {
    }

    public virtual void OnBubbleDestroyed(TimeBubble timeBubble)
    {
    }

    private SimulationDescriptor[] descriptors;
}
