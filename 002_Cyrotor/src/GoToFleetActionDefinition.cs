/*
 * Moves a fleet along a galaxy path. A context comes either from a ready GalaxyPath or from the
 * GUID of an entity with a node position; in the second case a path is computed from the fleet's
 * next valid node position to that entity. GetAvailableContext targets the node at the fleet's own
 * next valid position. CheckInitiator adds movement-point and encounter checks for fleets in
 * orbit. CheckContext requires a valid path that starts exactly at the fleet's next valid node
 * position, so a context built earlier no longer passes once the fleet has moved on.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[XmlRoot("GoToFleetAction")]
[XmlType("GoToFleetAction")]
public class GoToFleetActionDefinition : FleetActionDefinition
{
	public static readonly StaticString ActionDefinitionReference = "GoToFleetAction";

	public static readonly StaticString RetreatActionDefinitionReference = "RetreatFleetAction";

	[DefaultValue(false)]
	[XmlAttribute]
	public bool ClearInterceptionStatus { get; set; }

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

	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		// An initiator that is not a fleet throws, and the node at its next valid position is
		// asserted to exist.
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
			{
				initiator.GetType()
			});
		}
		IPositioningService positioningService =  Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);
		// Target and start are the same node here: the fleet's own next valid position.
		GameNode node = positioningService.GetGameNode(fleet.Position.NextValidNodePosition);
		Game.AssertNotNull(node);
		return this.BuildEntityActionContext(fleet, new object[]
		{
			node.GUID
		});
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// Returns null with a warning instead of throwing, unlike CheckContext.
		EntityActionContext_GalaxyPath galaxyPathContext = context as EntityActionContext_GalaxyPath;
		if (galaxyPathContext == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GalaxyPath");
			return null;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
			return null;
		}
		GoToFleetAction goToFleetAction = new GoToFleetAction(entityActionID, this, fleet, galaxyPathContext);
		return goToFleetAction;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is GalaxyPath)
			{
				return new EntityActionContext_GalaxyPath(parameters[0] as GalaxyPath, true);
			}
			if (parameters[0] is ulong || parameters[0] is GameEntityGUID)
			{
				// Accepts both a boxed GameEntityGUID and a raw ulong.
				GameEntityGUID value = (parameters[0] is GameEntityGUID) ? (GameEntityGUID)parameters[0] : (GameEntityGUID)(ulong)parameters[0];
				IGameEntity gameEntity;
				IGameEntityRepositoryService gameEntityRepositoryService =  Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(value, out gameEntity))
				{
					// An entity that is not an INodePositionProvider gets no path and falls
					// through to the warning.
					INodePositionProvider nodePositionProvider = gameEntity as INodePositionProvider;
					Fleet fleet = initiator as Fleet;
					NodePosition start = fleet.Position.NextValidNodePosition;
					// Fallback for a fleet with no valid next position: it takes the previous node
					// position of the first ship, in order, that has a valid one. The loop
					// condition ends the search as soon as start becomes valid.
					for (int i = 0; !start.IsValid && i < fleet.ShipsCount; i++)
					{
						NodePosition previousNodePosition = fleet.Ships[i].PreviousNodePosition;
						if (previousNodePosition.IsValid)
						{
							start = previousNodePosition;
						}
					}
					IPathfindingService pathfindingService =  Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
					// The initiator must also provide pathfinding data; otherwise no path is
					// requested.
					IPathfindingDataProvider pathfindingDataProvider = initiator as IPathfindingDataProvider;
					if (pathfindingDataProvider != null && nodePositionProvider != null)
					{
						GalaxyPath path = pathfindingService.FindPath(pathfindingDataProvider, start, nodePositionProvider.NodePosition, default(PathfindingRequestSettings));
						if (path != null)
						{
							return new EntityActionContext_GalaxyPath(path, true);
						}
					}
				}
			}
		}
		Game.LogWarning("The given parameters did not allow the function to build the requested context.");
		return null;
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		// This cast cannot fail, because the base CheckInitiator already returned false for
		// anything that is not a fleet.
		Fleet fleet = (Fleet)initiator;
		// These checks apply only in orbit; a fleet between nodes passes them.
		if (fleet.Position.IsInOrbit)
		{
			// Comparing with Epsilon instead of zero makes a near-zero float maximum count as no
			// movement.
			if (fleet.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement) <= Mathf.Epsilon)
			{
				FailureInfo.Add(FailureFlags.NoMovementPoints, failureInfos);
				return false;
			}
			GameNode gameNode = fleet.GetGameNode();
			// An index of -1 passes; any other value means an encounter is being planned at the
			// node.
			if (gameNode != null && gameNode.EmpirePlanningEncounterIndex != -1)
			{
				FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
				return false;
			}
		}
		return true;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		EntityActionContext_GalaxyPath entityActionContext_GalaxyPath = context as EntityActionContext_GalaxyPath;
		if (entityActionContext_GalaxyPath == null)
		{
			// A context of the wrong type throws instead of recording a failure.
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_GalaxyPath (type = {0})", new object[]
			{
				context.GetType()
			});
		}
		IPathfindingService pathfindingService =  Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
		Game.AssertNotNull(pathfindingService);
		if (!pathfindingService.IsGalaxyPathValid(entityActionContext_GalaxyPath.Path))
		{
			FailureInfo.Add(FailureFlags.CannotFollowPath, failureInfos);
			return false;
		}
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		NodePosition nextValidPosition = fleet.Position.NextValidNodePosition;
		// A path that does not start at the fleet's next valid position logs a warning and fails
		// without adding failure info.
		if (nextValidPosition != entityActionContext_GalaxyPath.Path.Start)
		{
			Game.LogWarning("[EntityActions] Invalid GoTo path, as it does not start with the fleet's NextValidPosition");
			return false;
		}
		return true;
	}
}
