/*
 * Holds one mission's XML-loaded rules: when it may start, when it stays valid, how it picks a
 * target and which task definitions it runs. CanBeActivatedByEvent first matches an incoming event
 * against ActivationEventPrerequisite, then defers to CanBeActivated for the phase flag and the
 * activation prerequisites. IsStillValid applies the same phase rule to the ending prerequisites.
 * Target selection goes to the first deserialized selection method, which is cached lazily and
 * prepared in PostDeserialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

using UnityEngine;


/// <summary>
/// A SquadronMissionDefinition selects targets, runs task definitions and ends when requested.
/// </summary>
public class SquadronMissionDefinition : DatatableElement
{
	[XmlAttribute("AvailableDuringNonBattlePhase")]
	[DefaultValue(false)]
	public bool AvailableDuringNonBattlePhase { get; set; }

	[XmlAttribute("AssociatedMatchType")]
	[DefaultValue(SquadronMatch.MatchType.Undefined)]
	public SquadronMatch.MatchType AssociatedMatchType { get; set; }

	[XmlAttribute("ForbidInterruption")]
	[DefaultValue(false)]
	public bool ForbidInterruption { get; set; }

	[XmlAttribute("IncludeSquadronInTargetMetaFormation")]
	[DefaultValue(false)]
	public bool IncludeSquadronInTargetMetaFormation { get; set; }

	[XmlAttribute("RoleInTargetMetaFormation")]
	[DefaultValue(SquadronMetaFormationRole.Undefined)]
	public SquadronMetaFormationRole RoleInTargetMetaFormation { get; set; }

	[XmlIgnore]
	public bool TargetIsRequested
	{
		get
		{
			// Reading TargetSelectionMethod here also fills its cache; the result is false when no
			// selection method was deserialized.
			return (this.TargetSelectionMethod != null);
		}
	}

	[XmlElement(ElementName="ActivationEventPrerequisite", Type=typeof(EncounterEventPrerequisiteDefinition))]
	[DefaultValue(null)]
	public EncounterEventPrerequisiteDefinition ActivationEventPrerequisite { get; set; }

	[XmlElement(ElementName="ActivationPathPrerequisite", Type=typeof(PathPrerequisite))]
	[XmlElement(ElementName="ActivationInterpreterPrerequisite", Type=typeof(InterpreterPrerequisite))]
	public virtual Prerequisite[] ActivationPrerequisites { get; set; }

	[XmlElement(ElementName="EndingPathPrerequisite", Type=typeof(PathPrerequisite))]
	[XmlElement(ElementName="EndingInterpreterPrerequisite", Type=typeof(InterpreterPrerequisite))]
	public virtual Prerequisite[] EndingPrerequisites { get; set; }

	[XmlIgnore]
	public SquadronMissionTargetSelectionMethodDefinition TargetSelectionMethod
	{
		get
		{
			// Only the first array entry is used, and any further TargetSelectionMethod_* elements
			// are ignored. While the array is null or empty, this check runs again on each read.
			if (this.targetSelectionMethod == null && XmlSerializableTargetSelectionMethod != null && XmlSerializableTargetSelectionMethod.Length > 0)
			{
				this.targetSelectionMethod = XmlSerializableTargetSelectionMethod[0];
			}
			return this.targetSelectionMethod;
		}
	}

	[XmlElement(ElementName = "TargetSelectionMethod_Scan", Type = typeof(SquadronMissionTargetSelectionMethodDefinition_Scan))]
	[XmlElement(ElementName = "TargetSelectionMethod_EventContext", Type = typeof(SquadronMissionTargetSelectionMethodDefinition_EventContext))]
	public SquadronMissionTargetSelectionMethodDefinition[] XmlSerializableTargetSelectionMethod { get; set; }

	[XmlElement(ElementName="Task_ReachTarget", Type=typeof(SquadronTaskDefinition_ReachTarget))]
	[XmlElement(ElementName="Task_EscortTarget", Type=typeof(SquadronTaskDefinition_EscortTarget))]
	[XmlElement(ElementName="Task_ReachMatch", Type=typeof(SquadronTaskDefinition_ReachMatch))]
	[XmlElement(ElementName="Task_TakePartInMatch", Type=typeof(SquadronTaskDefinition_TakePartInMatch))]
	[XmlElement(ElementName="Task_Roaming", Type=typeof(SquadronTaskDefinition_Roaming))]
	public SquadronTaskDefinition[] Tasks { get; set; }


	/// <summary>
	/// DefaultValue attributes only let the serializer omit default values and do not initialize
	/// properties, so these defaults are set here to match them.
	/// </summary>
	public SquadronMissionDefinition()
	{
		this.ForbidInterruption = false;
		this.AvailableDuringNonBattlePhase = false;
		this.AssociatedMatchType = SquadronMatch.MatchType.Undefined;
	}


	public bool CanBeActivatedByEvent(BattleSimulationEvent battleSimulationEvent, IBattleSimulationEntity missionHolder, PrerequisiteContext missionHolderPrerequisiteContext, bool isInBattlePhase)
	{
		// Check the event.
		if (this.ActivationEventPrerequisite != null)
		{
			// An event without an initiator or a target is still checked, using Undefined, no tags
			// and a null context for the missing side.
			EncounterEntityType initiatorType = EncounterEntityType.Undefined;
			EncounterEntityTags initiatorTags = EncounterEntityTags.None;
			PrerequisiteContext initiatorContext = null;
			if (battleSimulationEvent.Initiator != null)
			{
				initiatorType = battleSimulationEvent.Initiator.Type;
				// Tags are computed relative to the mission holder, so the same event may match
				// for one holder and not for another.
				initiatorTags = EncounterEntity.GetEntityTags(battleSimulationEvent.Initiator, missionHolder);
				initiatorContext = battleSimulationEvent.Initiator.PrerequisiteContext;
			}

			EncounterEntityType targetType = EncounterEntityType.Undefined;
			EncounterEntityTags targetTags = EncounterEntityTags.None;
			PrerequisiteContext targetContext = null;
			if (battleSimulationEvent.Target != null)
			{
				targetType = battleSimulationEvent.Target.Type;
				targetTags = EncounterEntity.GetEntityTags(battleSimulationEvent.Target, missionHolder);
				targetContext = battleSimulationEvent.Target.PrerequisiteContext;
			}

			if (this.ActivationEventPrerequisite.CheckPrerequisites(battleSimulationEvent.Type, initiatorType, initiatorTags, targetType, targetTags, initiatorContext, targetContext))
			{
				return this.CanBeActivated(missionHolderPrerequisiteContext, isInBattlePhase);
			}
		}
		// Reached when no event prerequisite is defined or when it rejects the event, so such a
		// mission is never activated by an event.
		return false;
	}

	public bool CanBeActivated(PrerequisiteContext prerequisiteContext, bool isInBattlePhase)
	{
		// This flag bypasses both the phase check and every activation prerequisite.
		if (this.AvailableDuringNonBattlePhase)
		{
			return true;
		}
		if (!isInBattlePhase)
		{
			return false;
		}
		// Null means there are no activation prerequisites, and an empty array also passes because
		// the loop does nothing. Otherwise each prerequisite must pass, and the check stops at the
		// first failure.
		if (this.ActivationPrerequisites == null)
		{
			return true;
		}
		for (int i = 0; i < this.ActivationPrerequisites.Length; i++)
		{
			if (!this.ActivationPrerequisites[i].Check(prerequisiteContext))
			{
				return false;
			}
		}
		return true;
	}

	public bool IsStillValid(PrerequisiteContext prerequisiteContext, bool isInBattlePhase)
	{
		// Uses the same rules as CanBeActivated, applied to EndingPrerequisites. The mission stays
		// valid only while all of them pass, and a mission available outside battle phases is
		// always valid.
		if (this.AvailableDuringNonBattlePhase)
		{
			return true;
		}
		if (!isInBattlePhase)
		{
			return false;
		}
		if (this.EndingPrerequisites == null)
		{
			return true;
		}
		for (int i = 0; i < this.EndingPrerequisites.Length; i++)
		{
			if (!this.EndingPrerequisites[i].Check(prerequisiteContext))
			{
				return false;
			}
		}
		return true;
	}

	public IBattleSimulationTarget GetBestTarget(IBattleSimulationEntity squadron, ref List<SquadronMissionTargetSelectionMethodDefinition.TargetData> validTargetsBuffer, params object[] parameters)
	{
		if (this.TargetSelectionMethod != null)
		{
			// The parameters are passed on unchanged, and their expected content depends on the
			// method type: a target collection for Scan, an event for EventContext.
			return this.TargetSelectionMethod.GetBestTarget(squadron, ref validTargetsBuffer, parameters);
		}
		return null;
	}


	public override void PostDeserialization()
	{
		// Base post-processing runs first. The selection method, resolved here through the lazy
		// getter, then runs its own.
		base.PostDeserialization();

		if (this.TargetSelectionMethod != null)
		{
			this.TargetSelectionMethod.PostDeserialization();
		}
	}

	private SquadronMissionTargetSelectionMethodDefinition targetSelectionMethod;
}
