/*
 * Abstract XML-loaded definition of a diplomatic pressure effect. It has two arrays of simulation
 * descriptor references, one for the initiator side and one for the target side, and a factory
 * method that subclasses implement to create the matching DiplomaticPressureEffect. The descriptor
 * arrays are resolved from the XML references on first access. GetPressureEffectTypes and
 * GetPressureEffect classify each side as Positive, Negative or None from the first descriptor
 * whose ContextualDiplomacyPressureBonus modifiers decide it.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public abstract class DiplomaticPressureEffectDefinition : DatatableElement
{
    public enum EffectType
    {
        Positive,
        Negative,
        None
    }

    /// <summary>
    /// Backing field for DescriptorsOnInitiator, filled through the ref parameter of the resolving
    /// helper.
    /// </summary>
    private SimulationDescriptor[] initiatorOnInitiator;

    /// <summary>
    /// Backing field for DescriptorsOnTarget, filled in the same way.
    /// </summary>
    private SimulationDescriptor[] initiatorOnTarget;

    /// <summary>
    /// args is untyped: each subclass decides what it expects, and callers must pass matching
    /// values.
    /// </summary>
    public abstract DiplomaticPressureEffect CreateDiplomaticPressureEffect(params object[] args);

    protected DiplomaticPressureEffectDefinition()
    {
    }

    [XmlIgnore]
    public SimulationDescriptor[] DescriptorsOnInitiator
    {
        // Once the field is non-null, the ?? check returns it and the helper is not called again.
        // While the field is null, the helper runs on each access.
        get { return this.initiatorOnInitiator ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferencesOnInitiator, ref this.initiatorOnInitiator); }
    }

    [XmlIgnore]
    public SimulationDescriptor[] DescriptorsOnTarget
    {
        get { return this.initiatorOnTarget ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferencesOnTarget, ref this.initiatorOnTarget); }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReferenceOnInitiator")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferencesOnInitiator { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReferenceOnTarget")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferencesOnTarget { get; set; }

    /// <summary>
    /// Fills both sides in one call. A side is None unless some descriptor on it classifies as
    /// Positive or Negative, and the first such descriptor in array order decides. Example: for
    /// descriptors [x, y, z] where x is None and y is Negative, the result is Negative whatever z
    /// is.
    /// </summary>
    public void GetPressureEffectTypes(out EffectType effectOnInitiator, out EffectType effectOnTarget)
    {
        effectOnInitiator = EffectType.None;
        effectOnTarget = EffectType.None;

        // Initiator
        if (this.DescriptorsOnInitiator != null)
        {
            for (int i = 0; i < this.DescriptorsOnInitiator.Length; i++)
            {
                EffectType type = this.GetPressureEffectType(this.DescriptorsOnInitiator[i]);
                if (type != EffectType.None)
                {
                    effectOnInitiator = type;
                    break;
                }
            }
        }

        // Target
        if (this.DescriptorsOnTarget != null)
        {
            for (int i = 0; i < this.DescriptorsOnTarget.Length; i++)
            {
                EffectType type = this.GetPressureEffectType(this.DescriptorsOnTarget[i]);
                if (type != EffectType.None)
                {
                    effectOnTarget = type;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies the same rule as GetPressureEffectTypes to one side: true reads the initiator list,
    /// false reads the target list. A null list gives None.
    /// </summary>
    public EffectType GetPressureEffect(bool onInitiator)
    {
        SimulationDescriptor[] descriptors = onInitiator ? DescriptorsOnInitiator : DescriptorsOnTarget;

        if (descriptors != null)
        {
            for (int i = 0; i < descriptors.Length; i++)
            {
                EffectType result = this.GetPressureEffectType(descriptors[i]);
                if (result != EffectType.None)
                {
                    return result;
                }
            }
        }

        return EffectType.None;
    }

    /// <summary>
    /// Only a SingleSimulationModifierDescriptor with a nonzero value on
    /// ContextualDiplomacyPressureBonus counts, and the first such modifier decides. An addition of
    /// -2 gives Negative and +2 gives Positive; a multiplication by a factor below 1, for example
    /// x0.5, gives Negative and by a factor above 1, for example x1.5, gives Positive.
    /// </summary>
    private EffectType GetPressureEffectType(SimulationDescriptor descriptor)
    {
        // A descriptor without modifiers has no effect on the result, so the calling loop moves on
        // to the next descriptor.
        if (descriptor.SimulationModifierDescriptors == null)
        {
            return EffectType.None;
        }

        for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
        {
            SimulationModifierDescriptor simulationModifierDescriptor = descriptor.SimulationModifierDescriptors[i];
            if (simulationModifierDescriptor.TargetPropertyName != SimulationProperties.Diplomacy.ContextualDiplomacyPressureBonus)
            {
                continue;
            }

            // Only single-value modifiers are read; other modifier kinds on the same property are
            // skipped.
            var singleSimulationModifierDescriptor = simulationModifierDescriptor as SingleSimulationModifierDescriptor;
            if (singleSimulationModifierDescriptor == null)
            {
                continue;
            }

            // A zero value is skipped instead of returning None, so a later modifier in the same
            // descriptor can still decide.
            if (singleSimulationModifierDescriptor.ValueAsFloat == 0f)
            {
                continue;
            }

            // This is checked before the Positive branch, so a multiplier between 0 and 1 returns
            // Negative here even though it is greater than zero.
            if (singleSimulationModifierDescriptor.ValueAsFloat < 0 || (singleSimulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Multiplication && singleSimulationModifierDescriptor.ValueAsFloat < 1))
            {
                return EffectType.Negative;
            }

            // Reached only with a value above zero that, for multiplication, is at least 1.
            if (singleSimulationModifierDescriptor.ValueAsFloat > 0 || (singleSimulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Multiplication && singleSimulationModifierDescriptor.ValueAsFloat < 0))
            {
                return EffectType.Positive;
            }
        }

        // No modifier decided, so this descriptor is neutral and the caller keeps looking.
        return EffectType.None;
    }
}
