/*
 * Holds a set of simulation descriptors loaded from XML and guarded by prerequisites, and applies
 * them to a module's simulation object. The Descriptors property resolves the XML references into
 * descriptors, and both GetDescriptors and ApplyModuleModifier read it. ApplyModuleModifier checks
 * the prerequisites first. Only if they pass does it add every descriptor and then refresh the
 * object once.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using UnityEngine;

public class ModuleModifierDefinition : IDescriptorEffectProvider, IPrerequisiteProvider
{
	private static StaticString defaultClass = "ClassModule";

	/// <summary>
	/// Backing array that Descriptors hands by ref to the reference resolver on every read.
	/// </summary>
	private SimulationDescriptor[] descriptors;

	public StaticString DefaultClass
	{
		get
		{
			return ModuleModifierDefinition.defaultClass;
		}
	}

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		SimulationDescriptor[] descriptors = this.Descriptors;
		int index = 0;
		while (index < descriptors.Length)
		{
			SimulationDescriptor simulationDescriptor = descriptors[index];
			yield return simulationDescriptor;
			index++;
		}
		yield break;
	}

	public void ApplyModuleModifier(PrerequisiteContext prerequisiteContext, SimulationObjectWrapper moduleSimulationObject)
	{
		// When the prerequisites fail, nothing is added and no refresh happens.
		if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, this))
		{
			SimulationDescriptor[] descriptors = this.Descriptors;
			for (int i = 0; i < descriptors.Length; i++)
			{
				SimulationDescriptor descriptor = descriptors[i];
				moduleSimulationObject.AddDescriptor(descriptor, false);
			}
			// Refresh runs once, after all descriptors are added, rather than once per descriptor.
			moduleSimulationObject.Refresh(false);
		}
	}
}
