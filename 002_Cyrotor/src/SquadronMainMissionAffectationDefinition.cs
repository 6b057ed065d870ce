/*
 * Defines a squadron main mission, whose rank is always MainMission and which carries its own side
 * missions and cancellation prerequisites read from XML. After deserialization,
 * PostDeserialization merges a shared array of global side missions into the SideMissions list and
 * sorts it. BuildMission then turns the definition into a runtime SquadronMainMission.
 * RegisterLinkedEventTypes collects event types from the definition itself and from every side
 * mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;


public class SquadronMainMissionAffectationDefinition : SquadronMissionAffectationDefinition
{
    //
    // Constructor
    //

	public SquadronMainMissionAffectationDefinition()
	{
	}

    //
    // Properties
    //

    [XmlIgnore]
    public override SquadronMissionAffectationDefinition.MissionRank Rank
    {
        get
        {
            return MissionRank.MainMission;
        }
    }


    /// <summary>
    /// Each prerequisite comes from one of two XML element names, and the element name decides
    /// whether a PathPrerequisite or an InterpreterPrerequisite is created.
    /// </summary>
    [XmlElement(ElementName = "SideMissionCancellationPathPrerequisite", Type = typeof(PathPrerequisite))]
    [XmlElement(ElementName = "SideMissionCancellationInterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
    public virtual Prerequisite[] SideMissionCancellationPrerequisites { get; set; }


    [XmlElement(ElementName = "SideMission", Type = typeof(SquadronMissionAffectationDefinition))]
    public List<SquadronMissionAffectationDefinition> SideMissions { get; set; }

    //
    // Methods
    //

    public override void PostDeserialization(SquadronMissionAffectationDefinition[] globalSideMissions)
    {
        base.PostDeserialization(globalSideMissions);

        if (globalSideMissions != null)
        {
            for (int i = 0; i < globalSideMissions.Length; i++)
            {
                // Null entries are skipped, and entries the list already contains are not added
                // twice. A null SideMissions list is created on the first registration.
                this.RegisterSideMission(globalSideMissions[i]);
            }
        }

        if (SideMissions != null)
        {
            // Sorting runs after the global side missions are merged, so they are ordered together
            // with those read from XML.
            SideMissions.Sort();
        }
    }


    public override SquadronMission BuildMission(BattleSimulation simulation, BattleSimulationModule_Squadron squadron, IBattleSimulationTarget target, int forcedInitialTaskIndex = 0)
    {
        return new SquadronMainMission(this, squadron, target, simulation, forcedInitialTaskIndex);
    }


    public override void RegisterLinkedEventTypes(ref List<EncounterEventType> eventTypes)
    {
        base.RegisterLinkedEventTypes(ref eventTypes);

        if (this.SideMissions != null)
        {
            for (int i = 0; i < this.SideMissions.Count; i++)
            {
                this.SideMissions[i].RegisterLinkedEventTypes(ref eventTypes);
            }
        }
    }


    private void RegisterSideMission(SquadronMissionAffectationDefinition sideMission)
    {
        if (sideMission == null)
        {
            return;
        }

        if (this.SideMissions == null)
        {
            this.SideMissions = new List<SquadronMissionAffectationDefinition>();
        }

        if (!this.SideMissions.Contains(sideMission))
        {
            this.SideMissions.Add(sideMission);
        }
    }
}
