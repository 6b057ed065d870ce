/*
 * Law effect that attaches the simulation descriptors listed in its XML references to the active
 * law and refreshes the senate; cancelling removes them by type.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Serialization;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation;

using Cyrotor.Unity.Framework;
using System.Collections.Generic;


using Diagnostics = Cyrotor.Diagnostics;

public class LawEffectSimulation : LawEffect, IDescriptorEffectProvider
{
    private static readonly StaticString ReadOnlyDefaultClass = new StaticString("LawEffect");

    private SimulationDescriptor[] descriptors;

	public LawEffectSimulation()
	{
	}

    [XmlIgnore]
    public StaticString DefaultClass
    {
        get { return LawEffectSimulation.ReadOnlyDefaultClass; }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
        }
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }

    /// <summary>
    /// Descriptors go onto the active law, not onto the senate, and the senate is refreshed once
    /// after all of them are added.
    /// </summary>
    protected override void OnApply(Senate senate, ActiveLaw activeLaw)
    {
        for (int i = 0; i < this.Descriptors.Length; i++)
        {
            activeLaw.AddDescriptor(this.Descriptors[i], false);
        }

        senate.Refresh(false);
    }

    protected override void OnCancel(Senate senate, ActiveLaw activeLaw)
    {
        // Removal goes by the descriptor type named by DefaultClass, so every "LawEffect"
        // descriptor on the law goes, not only those in this effect's list.
        activeLaw.RemoveDescriptorByType(this.DefaultClass);
        senate.Refresh(false);
    }
}
