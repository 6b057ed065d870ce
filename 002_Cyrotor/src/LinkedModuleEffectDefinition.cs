using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// What a module gets from the modules it is linked to: where the prerequisites hold in the context
/// of every linked module, the first module of the group (the one the link was reached from) takes
/// the effect's descriptors.
/// </summary>
public class LinkedModuleEffectDefinition : IPrerequisiteProvider
{
	private SimulationDescriptor[] descriptors;

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get { return this.XmlSerializablePrerequisites; }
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

	/// <summary>
	/// False, and nothing changes, when the group holds no linked module or one of them fails the
	/// prerequisites.
	/// </summary>
	public bool ApplyLinkEffect(List<Module> modules)
	{
		if (modules == null || modules.Count < 2)
		{
			return false;
		}
		for (int i = 1; i < modules.Count; i++)
		{
			if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(modules[i].PrerequisiteContext, this))
			{
				return false;
			}
		}
		Module module = modules[0];
		SimulationDescriptor[] effectDescriptors = this.Descriptors;
		if (effectDescriptors != null)
		{
			for (int i = 0; i < effectDescriptors.Length; i++)
			{
				module.AddDescriptor(effectDescriptors[i], true);
			}
		}
		module.Refresh(false);
		return true;
	}
}
