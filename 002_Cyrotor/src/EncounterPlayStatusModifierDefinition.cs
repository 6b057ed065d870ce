/*
 * Defines a modifier tied to a play status and active over a range of phases; it supplies
 * simulation descriptors and battle actions resolved from XML references. The range runs from
 * StartPhaseIndex to EndPhaseIndex, where -1 means no end. EncounterPlayDefinition matches the
 * StatusTags value against a resolved status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

public class EncounterPlayStatusModifierDefinition: IDescriptorEffectProvider, IBattleActionProvider
{
	private SimulationDescriptor[] descriptors;
	private BattleActionDefinition[] battleActions;

	/// <summary>
	/// These mirror the DefaultValue attributes, so an element without those attributes starts at
	/// phase 0, never ends and applies to the same group.
	/// </summary>
	public EncounterPlayStatusModifierDefinition()
	{
		this.StartPhaseIndex = 0;
		this.EndPhaseIndex = -1;
		ScopeTags = ApplicationScopeTags.SameGroup;
	}

	public StaticString DefaultClass
	{
		get
		{
			return null;
		}
	}

	[XmlAttribute("StartPhaseIndex"), DefaultValue(0)]
	public int StartPhaseIndex { get; set; }

	[XmlAttribute("EndPhaseIndex"), DefaultValue(-1)]
	public int EndPhaseIndex { get; set; }

	[XmlAttribute("StatusTags"), DefaultValue(EncounterPlayStatusTags.Undefined)]
	public EncounterPlayStatusTags StatusTags { get; set; }

	[XmlAttribute("ApplicationScopeTags"), DefaultValue(ApplicationScopeTags.SameGroup)]
	public ApplicationScopeTags ScopeTags { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public BattleActionDefinition[] BattleActions
	{
		// Each read reruns the resolution from XmlSerializableBattleActionReferences into the
		// field passed by ref.
		get
		{
			XmlNamedReference.GetInstancesFromXmlReferences(XmlSerializableBattleActionReferences, ref this.battleActions);

			return this.battleActions;
		}
	}

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
	public XmlNamedReference[] XmlSerializableBattleActionReferences { get; set; }

	/// <summary>
	/// The descriptors field is filled from the XML references before iterating, and this happens
	/// only when the enumeration is first advanced.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		for (int i = 0; i < this.descriptors.Length; ++i)
		{
			SimulationDescriptor descriptor = this.descriptors[i];
			yield return descriptor;
		}
	}

	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		int index = 0;
		while (index < this.BattleActions.Length)
		{
			yield return this.BattleActions[index];
			index++;
		}
	}

	/// <summary>
	/// Only the exact start phase matches.
	/// </summary>
	public bool MustBeStartedAtPhase(int phaseIndex)
	{
		return phaseIndex == this.StartPhaseIndex;
	}

	/// <summary>
	/// Example: with EndPhaseIndex 2, phase 1 gives false and phases 2 and 3 give true; the default
	/// of -1 always gives false.
	/// </summary>
	public bool MustBeEndedAfterPhase(int phaseIndex)
	{
		if (this.EndPhaseIndex < 0)
			return false;

		return phaseIndex >= this.EndPhaseIndex;
	}

	/// <summary>
	/// As flags, AllGroups is 3, the union of SameGroup (1) and OtherGroups (2).
	/// </summary>
	[Flags]
	public enum ApplicationScopeTags
	{
		SameGroup = 1,
		OtherGroups = 2,
		AllGroups = 3
	}
}
