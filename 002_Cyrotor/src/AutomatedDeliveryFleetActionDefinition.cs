/*
 * Defines the action that sends an automated fleet to a colonized star system. The caller supplies
 * the ColonizedStarSystem as the first parameter. BuildEntityActionContext pathfinds to it with
 * IgnoreCloseBorder and wraps the path and the system into an
 * EntityActionContext_GalaxyPathAndSystem, or returns null when no path exists. CheckInitiator
 * accepts only automated fleets, and CheckContext refuses a target at the fleet's next valid
 * position. The definition can't discover contexts on its own.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xna.Simulation;

[XmlRoot("AutomatedDeliveryFleetAction"), XmlType("AutomatedDeliveryFleetAction")]
public class AutomatedDeliveryFleetActionDefinition : GoToFleetActionDefinition
{
	/// <summary>
	/// StaticString constants published for other code: the reference name of this definition, and
	/// the tags for automated fleets and ships.
	/// </summary>
	public static readonly StaticString ActionDefinitionReference = "AutomatedDeliveryFleetAction";

	public static readonly StaticString AutomatedFleetTag = "AutomatedFleet";

	public static readonly StaticString AutomatedShipTag = "AutomatedShip";

	public override bool IsContextNeeded
	{
		get
		{
			return true;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Overrides the base flag to true, for this action meant to be run by automated fleets.
	/// </summary>
	protected override bool AllowAutomatedFleets
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// A null context returns null silently. A wrong context type or a non-Fleet initiator logs a
	/// warning and returns null.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (context == null)
		{
			return null;
		}
		EntityActionContext_GalaxyPathAndSystem entityActionContext_GalaxyPathAndSystem = context as EntityActionContext_GalaxyPathAndSystem;
		if (entityActionContext_GalaxyPathAndSystem == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GalaxyPathAndSystem", new object[0]);
			return null;
		}
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
			return null;
		}
		EntityAction entityAction = new AutomatedDeliveryFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_GalaxyPathAndSystem);
		return entityAction;
	}

	/// <summary>
	/// The parameters must hold at least one element, with the first being a ColonizedStarSystem.
	/// The path is searched from the fleet's current node position to the system's position.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, object[] parameters)
	{
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		ColonizedStarSystem colonizedStarSystem = parameters[0] as ColonizedStarSystem;
		Game.AssertNotNull(colonizedStarSystem);
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		Game.AssertNotNull(pathfindingService);
		GalaxyPath galaxyPath = pathfindingService.FindPath(fleet, fleet.NodePosition, colonizedStarSystem.NodePosition, new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder));
		if (galaxyPath != null)
		{
			return new EntityActionContext_GalaxyPathAndSystem(colonizedStarSystem, galaxyPath);
		}
		return null;
	}

	/// <summary>
	/// After the base checks, only fleets with IsAutomated pass. No failure entry is recorded for a
	/// non-automated fleet.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Fleet fleet = (Fleet)initiator;
		return fleet.IsAutomated;
	}

	/// <summary>
	/// A context of the wrong type throws, unlike BuildEntityAction, which only logs.
	/// </summary>
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_GalaxyPathAndSystem entityActionContext_GalaxyPathAndSystem = context as EntityActionContext_GalaxyPathAndSystem;
		if (entityActionContext_GalaxyPathAndSystem == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_GalaxyPathAndSystem (type = {0})", new object[]
			{
				context.GetType()
			});
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		// The target must differ from the fleet's next valid position. Example: a fleet already
		// heading into the target system's node gets false.
		NodePosition nextValidNodePosition = fleet.Position.NextValidNodePosition;
		return nextValidNodePosition != entityActionContext_GalaxyPathAndSystem.ColonizedStarSystem.NodePosition;
	}
}
