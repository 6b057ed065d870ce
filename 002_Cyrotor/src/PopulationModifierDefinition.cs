/*
 * Loads a population modifier from XML as a Class plus simulation descriptor references, resolved
 * on demand into a cached array. The resulting descriptors are exposed either for one definition
 * or flattened across an array of definitions. DisplayWhenBoostedOnly is a plain flag read from
 * XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class PopulationModifierDefinition : IDescriptorEffectProvider
{
	[XmlAttribute("Class")]
	public string XmlSerializableDefaultClass
	{
		get
		{
			return (string)this.DefaultClass;
		}
		set
		{
            DefaultClass = (StaticString)value;
		}
	}

	[XmlIgnore]
	public StaticString DefaultClass { get; private set; }

    /// <summary>
    /// With DefaultValue(false), XmlSerializer omits the attribute on write when the flag is false,
    /// and a missing attribute reads as false.
    /// </summary>
    [XmlAttribute]
	[DefaultValue(false)]
	public bool DisplayWhenBoostedOnly { get; set; }
    
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Yields the descriptors of all definitions in array order. A null array, a null entry, or an
    /// entry whose Descriptors is null contributes nothing, so definitions with two and one
    /// descriptors yield three.
    /// </summary>
    public static IEnumerable<SimulationDescriptor> GetDescriptors(PopulationModifierDefinition[] populationModifiersProviders)
    {
        if (populationModifiersProviders != null)
        {
            for (int i = 0; i < populationModifiersProviders.Length; i++)
            {
                if (populationModifiersProviders[i] != null && populationModifiersProviders[i].Descriptors != null)
                {
                    for (int j = 0; j < populationModifiersProviders[i].Descriptors.Length; j++)
                    {
                        SimulationDescriptor descriptor = populationModifiersProviders[i].Descriptors[j];
                        yield return descriptor;
                    }
                }
            }
        }
        yield break;
    }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for(int index = 0; index < this.Descriptors.Length; index++) {
		  yield return this.Descriptors[index];
		}
		yield break;
	}

    private SimulationDescriptor[] descriptors;
}
