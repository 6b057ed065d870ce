/*
 * A battle effect that adds a set of simulation descriptors to the effect's target when applied
 * and removes the same descriptors when unapplied. The descriptors are resolved from XML
 * references on first use and cached. Because HasToBeUnapplied is true, the application context
 * removes them when the effect stops and before each repeated application.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("BattleEffect_ApplyDescriptor")]
[XmlType("BattleEffect_ApplyDescriptor")]
public class BattleEffectDefinition_ApplyDescriptor : BattleEffectDefinition, IDescriptorEffectProvider
{
	public StaticString DefaultClass
	{
		get
		{
			// Every instance returns the same static value.
			return global::BattleEffectDefinition_ApplyDescriptor.defaultClass;
		}
	}

	[XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// The cache field is passed by ref so the resolver can fill descriptors, which are then
		// yielded in order.
		SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		foreach (SimulationDescriptor descriptor in this.descriptors)
		{
			yield return descriptor;
		}
		yield break;
	}

	[XmlIgnore]
	public override bool HasToBeUnapplied
	{
		get
		{
			return true;
		}
	}

	public override void ApplyEffect(BattleEffectApplicationContext applicationContext, IEncounterReportInstructionsContainer instructionsContainer)
	{
		if (applicationContext == null)
		{
			throw new ArgumentNullException("applicationContext");
		}
		// Apply and unapply both throw on a missing target or a target without a simulation object
		// rather than skipping it.
		if (applicationContext.Target == null || applicationContext.Target.SimulationObject == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The given context does not provide a target with a valid simulation object.");
		}
		foreach (SimulationDescriptor value in this.GetDescriptors())
		{
			applicationContext.Target.AddDescriptor(value, instructionsContainer);
		}
	}

	public override void UnapplyEffect(BattleEffectApplicationContext applicationContext, IEncounterReportInstructionsContainer instructionsContainer)
	{
		if (applicationContext == null)
		{
			throw new ArgumentNullException("applicationContext");
		}
		if (applicationContext.Target == null || applicationContext.Target.SimulationObject == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The given context does not provide a target with a valid simulation object.");
		}
		// Removes the same descriptors, in the same order, that ApplyEffect added.
		foreach (SimulationDescriptor value in this.GetDescriptors())
		{
			applicationContext.Target.RemoveDescriptor(value, instructionsContainer);
		}
	}

	private SimulationDescriptor[] descriptors;

	private static StaticString defaultClass = new StaticString("ClassShip");
}
