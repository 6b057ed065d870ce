/*
 * XML-loaded definition of one class gauge: its name, the resource that holds its points, the
 * class it unlocks, the events that fill it with their point formulas, and references to
 * simulation descriptors. HeroUnlockClassGauge copies the three strings when it is built.
 * ApplyDescriptors adds the referenced descriptors to a simulation object that does not already
 * carry them as tags. Each formula string is tokenized into reverse Polish notation on first use
 * and then cached.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class HeroUnlockClassGaugeDefinition
{
    [XmlAttribute("Name")]
    public string Name;

    [XmlAttribute("ResourceName")]
    public string HeroUnlockPointsResourceName;

    [XmlAttribute("UnlockedClass")]
    public string UnlockedClass;

    [XmlElement("FillingEvent")]
    public HeroUnlockClassGaugeFillingEventDefinition[] FillingEvents;

    private SimulationDescriptor[] descriptors;

    public HeroUnlockClassGaugeDefinition()
    {
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // The references are resolved by a helper that is handed the descriptors field by ref
            // to cache its result.
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    [XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    [XmlIgnore]
    public Cyrotor.StaticString GaugeClassPointsBaseStockPropertyName
    {
        get
        {
            // Uses the same naming rule as HeroUnlockClassGauge's property, so both refer to one
            // simulation property.
            return (Cyrotor.StaticString)string.Format("{0}BaseStock", this.HeroUnlockPointsResourceName);
        }
    }

    public void ApplyDescriptors(SimulationObject target)
    {
        // Descriptor i is paired with reference i, so both arrays must share length and order. A
        // descriptor is skipped when its reference, converted to StaticString, is already a tag on
        // the target, which keeps repeated calls from adding it twice.
        for (int i = 0; i < this.Descriptors.Length; i++)
        {
            if (!target.Tags.Contains((Cyrotor.StaticString)this.XmlSerializableSimulationDescriptorReferences[i]))
            {
                target.AddDescriptor(this.Descriptors[i]);
            }
        }
    }

    public class HeroUnlockClassGaugeFillingEventDefinition
    {
        [XmlAttribute("EventType")]
        public string EventType;

        [XmlAttribute("PointsFormula")]
        public string PointsFormula;

        [XmlIgnore]
        private object[] tokens;

        public HeroUnlockClassGaugeFillingEventDefinition()
        {
        }

        [XmlIgnore]
        public object[] FormulaTokens
        {
            get
            {
                // Tokenizes once on first access. If tokenizing throws, the exception propagates
                // and tokens stays null, so the next access tries again.
                if (this.tokens == null)
                {
                    try
                    {
                        this.tokens = Interpreter.TokenizeToReversePolishNotation(this.PointsFormula);
                    }
                    catch (System.Exception)
                    {
                        throw;
                    }
                }

                return this.tokens;
            }
        }
    }
}
