using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor.Unity.Framework;


/// <summary>
/// A target selection method able to configure the target as an event's data (such as the event initiator or target).
/// </summary>
public class SquadronMissionTargetSelectionMethodDefinition_EventContext : SquadronMissionTargetSelectionMethodDefinition
{
	public enum TargetRoleInEvent
	{
		EventInitiator,
		EventTarget
	}


	[XmlIgnore]
	public override SelectionMethodType Type
	{
		get
		{
			return SelectionMethodType.EventContext;
		}
	}

	[XmlAttribute("TargetRole")]
	public TargetRoleInEvent TargetRole { get; set; }


	public SquadronMissionTargetSelectionMethodDefinition_EventContext()
	{ }

	public override IBattleSimulationTarget GetBestTarget(IBattleSimulationEntity squadron, ref List<TargetData> validTargetsBuffer, params object[] parameters)
	{
		// The event is required.
		BattleSimulationEvent eventContext = null;
		// parameters[0] must be the BattleSimulationEvent; anything else, or no parameters, yields
		// null. The buffer is not used.
		if (parameters != null && parameters.Length >= 1)
		{
			eventContext = parameters[0] as BattleSimulationEvent;
		}
		if (eventContext == null)
		{
			return null;
		}

		// The chosen entity is returned only if it is an IBattleSimulationTarget, otherwise null.
		if (this.TargetRole == TargetRoleInEvent.EventInitiator)
		{
			return eventContext.Initiator as IBattleSimulationTarget;
		}
		else if (this.TargetRole == TargetRoleInEvent.EventTarget)
		{
			return eventContext.Target as IBattleSimulationTarget;
		}

		return null;
	}
}
