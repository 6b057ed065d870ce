/*
 * Presents the faction pact consequences tied to a diplomatic term, with the other empire as the
 * pact target. GetDescriptors and ValueMultiplier both read the faction pact effect definition
 * that the foreign-affairs department returns for OtherEmpire. The descriptors shown are therefore
 * the ones applied on the target, and their values can be scaled up to their maximum.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiDiplomaticConsequences : GuiWrapper, IDescriptorEffectProviderDynamicTitle, IDescriptorEffectMultiplierProvider, IDescriptorEffectProvider
{
    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return "Empire";
        }
    }

    public Empire MyEmpire
    {
        get;
        private set;
    }

    public Empire OtherEmpire
    {
        get;
        private set;
    }

    public string EffectsTitle
    {
        get
        {
            return "%PanelFeatureEffectsMaxEffectsTitle";
        }
    }

    /// <summary>
    /// Scales shown values from base to maximum. Descriptors and their properties are searched in
    /// order, and the first bonus property with a positive base gives MaxValue / BaseValue, e.g.
    /// max 20 over base 5 gives 4. With no such property the multiplier is 1.
    /// </summary>
    public float ValueMultiplier
    {
        get
        {
            DiplomaticFactionPactEffectDefinition diplomaticFactionPactEffectDefinition = DepartmentOfForeignAffairs.GetFactionPactEffectDefinitionFromEmpire(OtherEmpire);
            for (int i = 0; i < diplomaticFactionPactEffectDefinition.DescriptorsOnTarget.Length; i++)
            {
                SimulationDescriptor simulationDescriptor = diplomaticFactionPactEffectDefinition.DescriptorsOnTarget[i];
                for (int j = 0; j < simulationDescriptor.SimulationPropertyDescriptors.Length; j++)
                {
                    SimulationPropertyDescriptor simulationPropertyDescriptor = simulationDescriptor.SimulationPropertyDescriptors[j];
                    if (simulationPropertyDescriptor != null && GuiDiplomaticAbility.FactionPactBonusValuePropertyName.CompareHandleTo(simulationPropertyDescriptor.NameHandle) == 0 && simulationPropertyDescriptor.BaseValue > 0f)
                    {
                        return (float)simulationPropertyDescriptor.MaxValue / simulationPropertyDescriptor.BaseValue;
                    }
                }
            }
            return 1f;
        }
    }

    /// <summary>
    /// The wrapper name is the term definition name; this constructor sets only OtherEmpire.
    /// </summary>
    public GuiDiplomaticConsequences(DiplomaticTerm diplomaticTerm, Empire otherEmpire) : base((string)diplomaticTerm.Definition.Name)
    {
        OtherEmpire = otherEmpire;
    }

    /// <summary>
    /// Returns the definition's descriptor array itself, so every descriptor on the target is
    /// listed, not only the bonus one.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        DiplomaticFactionPactEffectDefinition diplomaticFactionPactEffectDefinition = DepartmentOfForeignAffairs.GetFactionPactEffectDefinitionFromEmpire(OtherEmpire);
        SimulationDescriptor[] descriptorsOnTarget = diplomaticFactionPactEffectDefinition.DescriptorsOnTarget;
        return descriptorsOnTarget;
    }
}
