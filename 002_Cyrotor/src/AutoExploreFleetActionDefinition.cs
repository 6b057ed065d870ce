/*
 * Builds auto-exploration moves for a fleet. BuildEntityActionContext asks the pathfinding service
 * to explore outward from the fleet's next valid position, keeping only nodes accepted by
 * ValidateContextPredicate, which are unscanned, visible, not ignored and bordering explored
 * space. It then picks the nearest candidate and returns a GalaxyPath context to it, or null.
 * CanFindValidDestination runs the same filter but only asks whether such a node exists. The
 * predicate reads the positioningService and departmentOfTransportation fields, which are set just
 * before each pathfinding call and cleared right after. The fields and the pathFindingNodes buffer
 * are instance state shared by every call on the definition. The definition can't find contexts
 * itself, so callers build them through BuildEntityActionContext.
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

[XmlRoot("AutoExploreFleetAction"), XmlType("AutoExploreFleetAction")]
public class AutoExploreFleetActionDefinition : GoToFleetActionDefinition
{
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
	/// A null context returns null without logging. A wrong context type or a non-Fleet initiator
	/// logs a warning first.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (context == null)
		{
			return null;
		}
		EntityActionContext_GalaxyPath entityActionContext_GalaxyPath = context as EntityActionContext_GalaxyPath;
		if (entityActionContext_GalaxyPath == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GalaxyPath", new object[0]);
			return null;
		}
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
			return null;
		}
		return new AutoExploreFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_GalaxyPath);
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, object[] parameters)
	{
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		int empireIndex = fleet.Empire.Index;
		PathfindingData pathfindingData = fleet.GeneratePathfindingData();
		NodePosition nextValidNodePosition = fleet.Position.NextValidNodePosition;
		// The predicate is wrapped into the request settings, and pathfinding invokes it for each
		// evaluated position.
		PathfindingRequestSettings flags = new PathfindingRequestSettings(fleet.GetPathfindingFlags(), null, new PathfindingAStar.ValidatePredicate(this.ValidateContextPredicate));
		// These fields must be set before Explore, because the predicate dereferences
		// positioningService. They are reset to null afterwards.
		this.positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(this.positioningService);
		this.departmentOfTransportation = fleet.Empire.GetAgency<DepartmentOfTransportation>();
		// Explore appends its accepted nodes to the reused pathFindingNodes buffer.
		pathfindingService.Explore(pathfindingData, nextValidNodePosition, float.MaxValue, 0, this.pathFindingNodes, flags);
		this.positioningService = null;
		this.departmentOfTransportation = null;
		if (this.pathFindingNodes.Count <= 0)
		{
			return null;
		}
		float shortestDistance = float.MaxValue;
		NodePosition targetPosition = NodePosition.Invalid;
		for (int i = 0; i < this.pathFindingNodes.Count; i++)
		{
			PathfindingEvaluatedNode pathfindingEvaluatedNode = this.pathFindingNodes[i];
			// The comparison uses <=, so ties go to the later node. Example: distances 5, 3, 3
			// select the third node.
			if (pathfindingEvaluatedNode.Distance <= shortestDistance)
			{
				shortestDistance = pathfindingEvaluatedNode.Distance;
				targetPosition = pathfindingEvaluatedNode.Position;
			}
		}
		// The shared buffer is emptied so the next call starts clean. When no nodes were found it
		// is already empty.
		this.pathFindingNodes.Clear();
		if (!targetPosition.IsValid)
		{
			return null;
		}
		// The path runs from the fleet's next valid position to the chosen node. A null path
		// yields a null context.
		GalaxyPath galaxyPath = pathfindingService.FindPath(pathfindingData, nextValidNodePosition, targetPosition, flags);
		if (galaxyPath != null)
		{
			return new EntityActionContext_GalaxyPath(galaxyPath, true);
		}
		return null;
	}

	/// <summary>
	/// Uses the same setup and predicate as BuildEntityActionContext. It returns only whether a
	/// matching destination is reachable and builds no path.
	/// </summary>
	public bool CanFindValidDestination(Fleet fleet)
	{
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		PathfindingData pathfindingData = fleet.GeneratePathfindingData();
		NodePosition nextValidNodePosition = fleet.Position.NextValidNodePosition;
		PathfindingRequestSettings flags = new PathfindingRequestSettings(fleet.GetPathfindingFlags(), null, new PathfindingAStar.ValidatePredicate(this.ValidateContextPredicate));
		this.positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(this.positioningService);
		this.departmentOfTransportation = fleet.Empire.GetAgency<DepartmentOfTransportation>();
		bool result = pathfindingService.CanFindValidDestination(pathfindingData, nextValidNodePosition, float.MaxValue, flags);
		this.positioningService = null;
		this.departmentOfTransportation = null;
		return result;
	}

	/// <summary>
	/// Rejects a node whose exploration state for the empire is already Scanned or beyond, that is
	/// invisible to the empire, or that transportation marks as ignored. The node must also pass a
	/// link rule.
	/// </summary>
	private bool ValidateContextPredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
	{
		GameNode gameNode = this.positioningService.GetGameNode(evaluatedPosition);
		Game.AssertNotNull(gameNode);
		if (gameNode.Exploration[pathfindingContext.EmpireIndex] >= EntityExploration.State.Scanned)
		{
			return false;
		}
		if (gameNode.Visibility.IsInvisible(pathfindingContext.EmpireIndex))
		{
			return false;
		}
		if (this.departmentOfTransportation != null && this.departmentOfTransportation.IsNodeIgnoredForAutoExploration(gameNode.NodePosition))
		{
			return false;
		}
		// A node with no links passes unless its state is exactly Surveyed.
		if (gameNode.Links.Count == 0)
		{
			if (gameNode.Exploration[pathfindingContext.EmpireIndex] == EntityExploration.State.Surveyed)
			{
				return false;
			}
		}
		else
		{
			// A linked node passes only if at least one link is at least Explored. Example: with
			// three links that are all below Explored, the node is rejected.
			bool hasExploredLink = false;
			for (int i = 0; i < gameNode.Links.Count; i++)
			{
				if (gameNode.Links[i].Exploration[pathfindingContext.EmpireIndex] >= EntityExploration.State.Explored)
				{
					hasExploredLink = true;
					break;
				}
			}
			if (!hasExploredLink)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Non-null only while a pathfinding call that uses the predicate is running.
	/// </summary>
	private IPositioningService positioningService;

	private DepartmentOfTransportation departmentOfTransportation;

	/// <summary>
	/// Result buffer reused across calls on this instance, and cleared after each exploration.
	/// </summary>
	private List<PathfindingEvaluatedNode> pathFindingNodes = new List<PathfindingEvaluatedNode>();
}
