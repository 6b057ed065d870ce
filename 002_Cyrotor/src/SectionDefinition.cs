/*
 * Describes one section of a pattern. The XML supplies its name, visual section names, descriptor
 * references and slots. The index, angular range and core flag are not serialized, and the section
 * patterns assign them after loading. PostDeserialization gives each slot its position in the
 * Slots array. IsAngleValid tests a direction in degrees against the AngleMin to AngleMax range,
 * including ranges that wrap across 0.
 */
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor;

public class SectionDefinition : IDescriptorEffectProvider
{
	private static StaticString defaultClass = "ClassSection";

	private SimulationDescriptor[] descriptors;

	public StaticString DefaultClass
	{
		get
		{
			return SectionDefinition.defaultClass;
		}
	}

	[XmlIgnore]
	public int Index { get; set; }

	[XmlIgnore]
	public float AngleMin { get; set; }

	[XmlIgnore]
	public float AngleMax { get; set; }

	[XmlIgnore]
	public bool IsCoreSection { get; set; }

	[XmlIgnore]
	public StaticString Name { get; protected set; }

	// Storing Name as a XML string instead of a int hash.
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
		set
		{
			Name = value;
		}
	}

	[XmlElement("VisualSectionName")]
	public string[] VisualSectionNames { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(SlotDefinition), ElementName = "Slot")]
	[XmlElement(Type = typeof(WeaponSlotDefinition), ElementName = "WeaponSlot")]
	[XmlElement(Type = typeof(LevelRestrictedSlotDefinition), ElementName = "LevelRestrictedSlot")]
	public SlotDefinition[] Slots { get; set; }

	public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Unlike ModuleModifierDefinition, the loop reads the field passed by ref rather than the
		// resolver's return value.
		SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		int index = 0;
		while (index < this.descriptors.Length)
		{
			SimulationDescriptor simulationDescriptor = this.descriptors[index];
			yield return simulationDescriptor;
			index++;
		}
		yield break;
	}

	public void PostDeserialization()
	{
		if (this.Slots == null)
		{
			return;
		}
		for (int i = 0; i < this.Slots.Length; i++)
		{
			// Each slot receives its array position, starting at 0.
			this.Slots[i].PostDeserialization(i);
		}
	}

	public bool IsAngleValid(float angle)
	{
		// A negative angle is shifted once into the positive range, so -30 becomes 330.
		if (angle < 0f)
		{
			angle += 360f;
		}
		float angleMin = this.AngleMin;
		// AngleMin above AngleMax marks a range wrapping through 0. The lower bound is moved below
		// 0, and angles above 180 are moved the same way. Example: range 315..45 becomes -45..45,
		// and angle 330 becomes -30, which passes, while 100 fails against 45.
		if (angleMin > this.AngleMax)
		{
			angleMin -= 360f;
			if (angle > 180f)
			{
				angle -= 360f;
			}
		}
		// Both bounds are inclusive, so an angle on a shared boundary, such as 45 between 315..45
		// and 45..135, matches whichever section is tested first.
		return angleMin <= angle && angle <= this.AngleMax;
	}
}
