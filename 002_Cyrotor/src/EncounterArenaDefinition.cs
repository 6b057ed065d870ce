/*
 * Describes an encounter arena read from XML: how many groups it supports, its prerequisites, one
 * playbook per group index, obstacles, extra entity spots and camera shots. After deserialization
 * the extra spots are reordered once. Non-static spots come first, then lower priority, then spots
 * without a default entity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System.Xml.Serialization;

public class EncounterArenaDefinition : DatatableElement, IPrerequisiteProvider
{
    public EncounterArenaDefinition()
        : base()
    {
        // Matches DefaultValue(2), so a missing GroupsCount attribute leaves 2, and a value of 2
        // is not written back out.
        this.GroupsCount = 2;
    }

    [XmlAttribute("GroupsCount"), DefaultValue(2)]
    public int GroupsCount { get; set; }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement(Type = typeof(EncounterPlaybookDefinition), ElementName = "GroupPlaybook")]
    public EncounterPlaybookDefinition[] GroupPlaybooks { get; set; }

    [XmlElement(Type = typeof(EncounterObstacleDefinition), ElementName = "Obstacle")]
    public List<EncounterObstacleDefinition> Obstacles { get; set; }

    [XmlElement(Type = typeof(EncounterEntitySpotDefinition), ElementName = "AdditionalEntitySpot")]
    public List<EncounterEntitySpotDefinition> AdditionalEntitySpots { get; set; }

    /// <summary>
    /// Shots is wrapped in a Shots element, and each Shot or Shot_EncounterEvent child becomes its
    /// matching type in the same list.
    /// </summary>
    [XmlArray("Shots"), XmlArrayItem(Type = typeof(CameraShotDefinition), ElementName = "Shot"), XmlArrayItem(Type = typeof(CameraShotDefinition_EncounterEvent), ElementName = "Shot_EncounterEvent")]
    public List<CameraShotDefinition> Shots { get; set; }

    /// <summary>
    /// Indicates the number of groups that are supported by this configuration.
    /// </summary>
    public int GetGroupsCount()
    {
        return this.GroupsCount;
    }

    /// <summary>
    /// Returns the playbook associated to the specified group index.
    /// </summary>
    /// <param name="groupIndex">Indicates the index of the wanted group playbook.</param>
    public EncounterPlaybookDefinition GetPlaybookByGroupIndex(int groupIndex)
    {
        if (this.GroupPlaybooks == null)
        {
            return null;
        }

        // A linear scan returns the first playbook with that GroupIndex. Later duplicates are
        // never returned, and an unmatched index gives null.
        for (int i = 0; i < this.GroupPlaybooks.Length; i++)
        {
            if (this.GroupPlaybooks[i].GroupIndex == groupIndex)
            {
                return this.GroupPlaybooks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Post deserialization is responsible for pre-processing of post processing data after deserialization
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.AdditionalEntitySpots != null)
        {
            // Bool CompareTo ranks false before true. For example, (static, priority 0),
            // (non-static, 5), (non-static, 1) sort to (non-static, 1), (non-static, 5), (static,
            // 0). Reading DefaultEntity resolves each spot's reference during the sort. List.Sort
            // is not stable, so fully tied spots may swap places.
            this.AdditionalEntitySpots.Sort((left, right) =>
            {
                int value = left.IsStatic.CompareTo(right.IsStatic);
                if (value == 0)
                {
                    value = left.Priority.CompareTo(right.Priority);
                    if (value == 0)
                    {
                        value = (left.DefaultEntity != null).CompareTo(right.DefaultEntity != null);
                    }
                }

                return value;
            });
        }
    }
}
