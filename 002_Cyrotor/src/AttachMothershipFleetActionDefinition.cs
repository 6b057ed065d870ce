/*
 * Defines the fleet action that attaches a mothership to the star system node that its fleet
 * orbits. A context is an EntityActionContext_StarSystemNode, built either from a node or from a
 * ulong GUID looked up in the entity repository. GetAvailableContext offers only one candidate,
 * the node the fleet orbits, and returns it only if CheckContext accepts it. The initiator must
 * hold a mothership. The target position must have no colonized system that isn't Lost, foreign
 * affairs must allow settling next to each nearby system held by another empire, and the node must
 * have at least one planet the fleet's empire can colonize. The flags mark the action as needing a
 * context, able to find one itself, running over time and offered to idle fleets.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Xna.Simulation;

/// <summary>
/// The XML root and type name tie the AttachMothershipFleetAction element in definition data to
/// this class.
/// </summary>
[XmlRoot("AttachMothershipFleetAction"), XmlType("AttachMothershipFleetAction")]
public class AttachMothershipFleetActionDefinition : FleetActionDefinition
{
	public AttachMothershipFleetActionDefinition()
	{
	}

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
			return true;
		}
	}

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	public override bool ConsiderForIdleFleets
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The first parameter may be the StarSystemNode itself or its GUID as a ulong. A GUID is
	/// resolved through IGameEntityRepositoryService and the entity found is cast to
	/// StarSystemNode. Empty parameters, other types and unknown GUIDs all log a warning and return
	/// null.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is StarSystemNode)
			{
				return new EntityActionContext_StarSystemNode((StarSystemNode)parameters[0]);
			}
			if (parameters[0] is ulong)
			{
				GameEntityGUID guid = (GameEntityGUID)((ulong)parameters[0]);
				IGameEntity gameEntity;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(guid, out gameEntity))
				{
					return new EntityActionContext_StarSystemNode((StarSystemNode)gameEntity);
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
		return null;
	}

	/// <summary>
	/// Both the context and the initiator are checked by type. A mismatch logs an error and returns
	/// null instead of throwing, so callers must handle a null action.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = context as EntityActionContext_StarSystemNode;
		if (entityActionContext_StarSystemNode == null)
		{
			Game.LogError("The context is not of type EntityActionContext_StarSystemNode.", new object[0]);
			return null;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new AttachMothershipFleetAction(entityActionID, this, fleet, entityActionContext_StarSystemNode);
	}

	/// <summary>
	/// A non-Fleet initiator throws. A fleet whose orbit is missing, or is not a StarSystemNode,
	/// gets FleetNotInOrbit and null.
	/// </summary>
	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
			{
				initiator.GetType()
			});
		}
		StarSystemNode starSystemNode = fleet.Position.GetOrbit() as StarSystemNode;
		if (starSystemNode == null)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return null;
		}
		EntityActionContext entityActionContext = this.BuildEntityActionContext(fleet, new object[]
		{
			starSystemNode
		});
		// CheckContext adds its own failure entries, so none are added here when it refuses.
		if (this.CheckContext(initiator, entityActionContext, failureInfos))
		{
			return entityActionContext;
		}
		return null;
	}

	/// <summary>
	/// Base checks run first. The fleet then passes only if Mothership.GetMothershipInFleet finds a
	/// mothership in it.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		Mothership mothershipInFleet = Mothership.GetMothershipInFleet(fleet);
		return !(mothershipInFleet == null);
	}

	/// <summary>
	/// The checks run in order: base rules, type checks that throw on a wrong context or initiator,
	/// colonization state at the position, neighbour diplomacy, and planet colonizability. The
	/// first refusal returns false.
	/// </summary>
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = context as EntityActionContext_StarSystemNode;
		if (entityActionContext_StarSystemNode == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_StarSystemNode (type = {0})", new object[]
			{
				context.GetType()
			});
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
			{
				initiator.GetType()
			});
		}
		IColonizedStarSystemRepositoryService systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		// The repository can return several colonized systems for one position. Any entry not in
		// the Lost state blocks with SystemAlreadyColonized, so a position whose entries are all
		// Lost still passes.
		IEnumerable<ColonizedStarSystem> values = systemRepositoryService.GetValues(entityActionContext_StarSystemNode.StarSystemNode.NodePosition);
		foreach (ColonizedStarSystem colonizedStarSystem in values)
		{
			if (colonizedStarSystem.State != StarSystemState.Lost)
			{
				FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
				return false;
			}
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		// Nearby systems owned by the fleet's own empire are skipped. Every other owner must pass
		// CanColonizeNeighbours, which records its own failure reasons.
		IEnumerable<ColonizedStarSystem> neighboursAndCloseSystems = colonizedStarSystemRepositoryService.GetNeighboursAndCloseSystems(entityActionContext_StarSystemNode.GameNode);
		foreach (ColonizedStarSystem nearbySystem in neighboursAndCloseSystems)
		{
			if (!(nearbySystem.Empire == fleet.Empire))
			{
				if (!departmentOfForeignAffairs.CanColonizeNeighbours(nearbySystem.Empire, failureInfos))
				{
					return false;
				}
			}
		}
		// One colonizable planet is enough. IsColonizable gets a null list, so per-planet reasons
		// are not recorded, and only PlanetsArentColonizable is added when no planet qualifies.
		for (int i = 0; i < entityActionContext_StarSystemNode.StarSystemNode.Planets.Count; i++)
		{
			Planet planet = entityActionContext_StarSystemNode.StarSystemNode.Planets[i];
			if (planet.IsColonizable(fleet.Empire, null))
			{
				return true;
			}
		}
		FailureInfo.Add(FailureFlags.PlanetsArentColonizable, failureInfos);
		return false;
	}
}
