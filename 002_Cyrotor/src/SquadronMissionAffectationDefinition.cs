/*
 * Describes one mission a squadron may be assigned, read from XML as a priority plus a named
 * reference to a shared mission definition, which MissionDefinition resolves on first read and
 * caches. Subclasses may override Rank, BuildMission and PostDeserialization; this base reports
 * SideMission.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Unity.Xml;


/// <summary>
/// Base class for mission on side's affectation.
/// </summary>
public class SquadronMissionAffectationDefinition : IComparable<SquadronMissionAffectationDefinition>
{
	public enum MissionRank
	{
		MainMission,
		SideMission
	}


	protected SquadronMissionDefinition missionDefinition;


	// The bigger the more important.
	[XmlAttribute("Priority")]
	public int Priority { get; set; }

	[XmlIgnore]
	public virtual MissionRank Rank
	{
		get
		{
			return MissionRank.SideMission;
		}
	}

	[XmlElement(ElementName = "MissionReference", Type = typeof(XmlNamedReference))]
	public XmlNamedReference MissionReference { get; set; }

	public SquadronMissionDefinition MissionDefinition
	{
		get
		{
			if (this.missionDefinition == null)
			{
				// Resolves into the cached field by reference; if the field stays null, the lookup
				// runs again on the next read.
				XmlNamedReference.GetInstanceFromXmlReference(this.MissionReference, ref this.missionDefinition);
			}
			return this.missionDefinition;
		}
	}


	public virtual SquadronMission BuildMission(BattleSimulation simulation, BattleSimulationModule_Squadron squadron, IBattleSimulationTarget target, int forcedInitialTaskIndex = 0)
	{
		return new SquadronMission(this, squadron, target, simulation, forcedInitialTaskIndex);
	}

	public virtual void PostDeserialization(SquadronMissionAffectationDefinition[] globalSideMissions)
	{ }

	public int CompareTo(SquadronMissionAffectationDefinition other)
	{
		// Orders by ascending Priority, so a sort puts the most important affectation last; a null
		// other throws.
		return this.Priority.CompareTo(other.Priority);
	}

	public virtual void RegisterLinkedEventTypes(ref List<EncounterEventType> eventTypes)
	{
		if (eventTypes == null)
		{
			eventTypes = new List<EncounterEventType>();
		}
		// Requires a resolvable MissionDefinition. Each event type is added only once, and a null
		// list is created for the caller.
		if (this.MissionDefinition.ActivationEventPrerequisite != null && !eventTypes.Contains(this.MissionDefinition.ActivationEventPrerequisite.EventType))
		{
			eventTypes.Add(this.MissionDefinition.ActivationEventPrerequisite.EventType);
		}
	}
}
