/// <summary>
/// Answers route questions on the galaxy graph for one game: it prices a single hop between nodes,
/// checks node passability, replays a stored path, and forwards search requests to an A* instance.
/// GetTransitionCost holds the core rules, combining locks, exploration, visibility, portal access,
/// closed borders and root-lane multipliers into one cost and transport method. Setup runs in two
/// stages. BindServices creates the A* object and registers the service, then OnGalaxyLoaded stores
/// the galaxy and the colonized-system repository, initializes A* with this manager and only then
/// sets the ready flag. Searches and path validation share one lock because the A* object and the
/// validation scratch data are single instances.
/// </summary>
public class PathfindingManager : GameAncillary, IPathfindingService
{
	#region Const

	/// <summary>
	/// Returned for every blocked hop. A cost of positive infinity with no method is how callers
	/// recognize an impossible step.
	/// </summary>
	static readonly PathfindingTransitionCost InfiniteTransitionCost = new PathfindingTransitionCost(float.PositiveInfinity, PathfindingTransitionMethod.None);

	#endregion


	#region Fields

	IPositioningService positioningService;
	Galaxy galaxy;
	bool isReady;
	PathfindingAStar pathfindingAStar;
	float friendlyRootLaneCostMultiplier;
	float hostileRootLaneCostMultiplier;
	/// <summary>
	/// Serializes access to pathfindingAStar and to the validation scratch data.
	/// </summary>
	object padlock = new object();
	IColonizedStarSystemRepositoryService colonizedStarSystemRepository;
	/// <summary>
	/// Reused scratch copy of a path's data, so validation can spend movement points without
	/// changing the path itself.
	/// </summary>
	PathfindingData isGalaxyPathValidPathfindingDataCache = new PathfindingData();

	#endregion

	#region Constructors and Finalizer

	public PathfindingManager()
	{
	}

	#endregion


	#region Methods and Operators


	/// <summary>
	/// Builds fresh data from the provider on each call and prices the hop with the data overload.
	/// </summary>
	public PathfindingTransitionCost GetTransitionCost(IPathfindingDataProvider pathfindingContextProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		return this.GetTransitionCost(pathfindingContextProvider.GeneratePathfindingData(), start, goal, settings);
	}

	/// <summary>
	/// Replays a path step by step with its stored data and settings, spending movement points
	/// along the way. Example: with maximum 4 and current 4, step costs of 3 then 2 leave 1 after
	/// the first step and -1 after the second, which resets to 4 as a new turn. Throws on a null
	/// path or a path with no positions.
	/// </summary>
	public bool IsGalaxyPathValid(GalaxyPath galaxyPath)
	{
		// Validate arguments
		if (galaxyPath == null)
		{
			throw new System.ArgumentNullException("galaxyPath");
		}

		if (galaxyPath.PathPositions == null || galaxyPath.PathPositions.Length == 0)
		{
			throw new Cyrotor.Diagnostics.Exception("Invalid galaxy path.");
		}

		Game.AssertNotNull(this.isGalaxyPathValidPathfindingDataCache);

		// The whole replay stays inside the lock because every call shares the scratch instance.
		lock (this.padlock)
		{
		this.isGalaxyPathValidPathfindingDataCache.Copy(galaxyPath.Data);

		// A one-position path has no hops, so only that node's passability is checked.
		if (galaxyPath.PathPositions.Length == 1)
		{
			return this.IsNodePassable(this.isGalaxyPathValidPathfindingDataCache, galaxyPath.PathPositions[0], galaxyPath.Settings);
		}

		for (int i = 0; i < galaxyPath.PathPositions.Length-1; i++)
		{
			var start = galaxyPath.PathPositions[i];
			var goal = galaxyPath.PathPositions[i + 1];

			// Only the goal of each hop is tested here. The start node is covered by the lock
			// check inside GetTransitionCost.
			if (!this.IsNodePassable(this.isGalaxyPathValidPathfindingDataCache, goal, galaxyPath.Settings))
			{
				return false;
			}

			var transitionCost = this.GetTransitionCost(this.isGalaxyPathValidPathfindingDataCache, start, goal, galaxyPath.Settings);
			var cost = transitionCost.Cost;

			if (float.IsPositiveInfinity(cost))
			{
				return false;
			}

			// Spending matters because portal and wormhole costs read the remaining points on the
			// next hop.
			this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints -= cost;

			// At zero or below, the unit is treated as starting a new turn with full points.
			if(this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints <= 0)
			{
				this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints = this.isGalaxyPathValidPathfindingDataCache.MaximumMovementPoints;
			}
		}

		return true;
		}
	}
	
	/// <summary>
	/// Returns true whatever the arguments, so the combined check below reduces to passability.
	/// </summary>
	public bool IsNodeDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		return true;
	}

	/// <summary>
	/// Generates data from the provider and defers to the data overload. Throws on a null provider.
	/// </summary>
	public bool IsNodeDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		if (pathfindingContextProvider == null)
		{
			throw new System.ArgumentNullException("pathfindingContextProvider");
		}
		return IsNodeDockable(pathfindingContextProvider.GeneratePathfindingData(), nodePosition, settings);
	}

	/// <summary>
	/// A position with no game node counts as passable; only a locked node blocks.
	/// </summary>
	public bool IsNodePassable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		GameNode gameNode = this.galaxy.GetGameNode(nodePosition);
		return gameNode == null || gameNode.IsLocked == false;
	}

	public bool IsNodePassable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		if (pathfindingContextProvider == null)
		{
			throw new System.ArgumentNullException("pathfindingContextProvider");
		}

		return this.IsNodePassable(pathfindingContextProvider.GeneratePathfindingData(), nodePosition, settings);
	}

	public bool IsNodePassableAndDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		return this.IsNodePassable(pathfindingData, nodePosition, settings) && this.IsNodeDockable(pathfindingData, nodePosition, settings);
	}
	
	public bool IsNodePassableAndDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		if (pathfindingContextProvider == null)
		{
			throw new System.ArgumentNullException("pathfindingContextProvider");
		}

		return this.IsNodePassableAndDockable(pathfindingContextProvider.GeneratePathfindingData(), nodePosition, settings);
	}
	
	/// <summary>
	/// Decides how the hop from start to goal can be made and what it costs. Checks run in this
	/// order: node locks, exploration, visibility, available methods (portal, border rules, link
	/// type), then the price of each method. A failed rule returns the infinite cost at once;
	/// otherwise the cheapest usable method wins.
	/// </summary>
	public PathfindingTransitionCost GetTransitionCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.galaxy);
		GameNode startNode = this.galaxy.GetGameNode(start);

		if (startNode.IsLocked)
		{
			return PathfindingManager.InfiniteTransitionCost;
		}

		GameNode goalNode = this.galaxy.GetGameNode(goal);

		if (goalNode.IsLocked)
		{
			return PathfindingManager.InfiniteTransitionCost;
		}

		// The link that joins start to goal, if any. Without one, only free movement or a portal
		// can reach the goal.
		Link galaxyLink = null;
		Game.AssertNotNull(startNode);

		for (int index = 0; index < startNode.Links.Count; index++)
		{
			var nodeLink = startNode.Links[index];
			Game.AssertNotNull(nodeLink);

			// A link may list the goal at either extremity, so both ends are compared.
			if (nodeLink.ExtremityNode1.NodePosition == goal || nodeLink.ExtremityNode2.NodePosition == goal)
			{
				galaxyLink = nodeLink;
				break;
			}
		}

		// Unless vision is ignored, the empire may plan only through what it has explored.
		if ((settings.Flags & PathfindingFlags.IgnoreVision) != PathfindingFlags.IgnoreVision)
		{
			if (pathfindingData.EmpireIndex >= 0 && startNode.Exploration[pathfindingData.EmpireIndex] == EntityExploration.State.Unexplored)
			{
				return PathfindingManager.InfiniteTransitionCost;
			}
			else
			{
				if (galaxyLink != null)
				{
					// A negative empire index sees every link and node as revealed. An unexplored
					// link is dropped rather than refused, which leaves free movement possible.
					var linkState = pathfindingData.EmpireIndex >= 0 ? galaxyLink.Exploration[pathfindingData.EmpireIndex] : EntityExploration.State.Revealed;
					if (linkState == EntityExploration.State.Unexplored)
					{
						galaxyLink = null;
					}
				}
			}

			// Without a usable link, the goal itself must be explored for the hop to count.
			if (galaxyLink == null)
			{
				var goalState = pathfindingData.EmpireIndex >= 0 ? goalNode.Exploration[pathfindingData.EmpireIndex] : EntityExploration.State.Revealed;
				if (goalState == EntityExploration.State.Unexplored)
				{
					return PathfindingManager.InfiniteTransitionCost;
				}
			}
		}

		// Unless invisible nodes are ignored, the hop is blocked when either end is invisible to
		// the empire.
		if ((settings.Flags & PathfindingFlags.IgnoreInvisibleNodes) != PathfindingFlags.IgnoreInvisibleNodes)
		{
			if (startNode.Visibility.IsInvisible(pathfindingData.EmpireIndex))
			{
				return PathfindingManager.InfiniteTransitionCost;
			}
			else
			{
				if (goalNode.Visibility.IsInvisible(pathfindingData.EmpireIndex))
				{
					return PathfindingManager.InfiniteTransitionCost;
				}
			}
		}

		// Free movement is always a candidate; portal, warp and wormhole are added as flags below.
		var transitionMethod = PathfindingTransitionMethod.FreeMovement;
        // Portal and border rules apply only to an index inside the game's empire list. Otherwise
        // only free movement and the link methods remain.
        if (pathfindingData.EmpireIndex >=0 && pathfindingData.EmpireIndex < this.Game.Empires.Length)
        {
		    var pathfindingDataEmpire = Game.Empires[pathfindingData.EmpireIndex];		
		    if (!pathfindingDataEmpire.CannotUsePortals)
		    {
			    if ((settings.Flags & PathfindingFlags.NoPortals) != PathfindingFlags.NoPortals)
			    {
				    if ((settings.Flags & PathfindingFlags.FreeMovementOnly) != PathfindingFlags.FreeMovementOnly)
				    {
					    // A portal needs an empire able to use portals, neither NoPortals nor
					    // FreeMovementOnly set, and the repository's consent for this pair of
					    // positions.
					    if (this.colonizedStarSystemRepository.CanUseSystemPortals(pathfindingDataEmpire, startNode.NodePosition, goalNode.NodePosition))
					    {
						    transitionMethod |= PathfindingTransitionMethod.Portal;
					    }
				    }
			    }
		    }
		    if ((settings.Flags & PathfindingFlags.IgnoreCloseBorder) != PathfindingFlags.IgnoreCloseBorder)
		    {
			    // The hop already under way, from PreviousNode to NextNode, is exempt, so a unit
			    // is not stopped in mid-move.
			    if (start != pathfindingData.PreviousNode || goal != pathfindingData.NextNode)
			    {
				    ColonizedStarSystem goalSystem;
				    int goalSystemEmpireIndex = -1;
				    // Finds the empire that colonized the goal system; the index stays -1 when
				    // there is no such system or it has no empire.
				    if (this.colonizedStarSystemRepository.TryGetValue(pathfindingData.EmpireIndex, goal, out goalSystem))
				    {
					    if (goalSystem.Empire != null)
					    {
						    goalSystemEmpireIndex = goalSystem.Empire.Index;
					    }
				    }

				    // Entering: a goal the empire knows, influenced by another empire's system and
				    // not colonized by this empire, needs OpenBorders from the influencing empire.
				    // Without it a portal becomes the only method, and with no portal the hop is
				    // refused.
				    if (goalNode.Exploration[pathfindingData.EmpireIndex] >= EntityExploration.State.Known)
				    {
					    if (goalNode.SystemWhichInfluences != null)
					    {
						    if (goalNode.SystemWhichInfluences.Empire.Index != pathfindingData.EmpireIndex)
						    {
							    if (goalSystemEmpireIndex != pathfindingData.EmpireIndex)
							    {
								    if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(goalNode.SystemWhichInfluences.Empire, pathfindingDataEmpire, DiplomaticAbilityDefinition.Names.OpenBorders))
								    {
									    if ((transitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
									    {
										    transitionMethod = PathfindingTransitionMethod.Portal;
									    }
									    else
									    {
										    // Your forces can not enter this empire without permission.
										    return PathfindingManager.InfiniteTransitionCost;
									    }
								    }
							    }
						    }
					    }
				    }

				    // Leaving: when the goal is less than surveyed, the empire influencing the
				    // start node must grant OpenBorders, with the same portal-only fallback.
				    if (goalNode.Exploration[pathfindingData.EmpireIndex] < EntityExploration.State.Surveyed)
				    {
					    if (startNode.SystemWhichInfluences != null)
					    {
						    if (startNode.SystemWhichInfluences.Empire.Index != pathfindingData.EmpireIndex)
						    {
							    if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(startNode.SystemWhichInfluences.Empire, pathfindingDataEmpire, DiplomaticAbilityDefinition.Names.OpenBorders))
							    {
									if ((transitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
									{
										transitionMethod = PathfindingTransitionMethod.Portal;
									}
									else
									{
										// Your forces can not leave this empire without permission.
										return PathfindingManager.InfiniteTransitionCost;
									}
							    }
						    }
					    }
				    }
			    }
		    }
        }

		// && binds before ||, so link methods are added when the method is not portal-only and
		// FreeMovementOnly is off, or in any case when free movement speed is at or below
		// float.Epsilon.
		if (transitionMethod != PathfindingTransitionMethod.Portal && (settings.Flags & PathfindingFlags.FreeMovementOnly) != PathfindingFlags.FreeMovementOnly || pathfindingData.FreeMovementSpeed <= float.Epsilon)
		{
			if (galaxyLink is WarpLink)
			{
				transitionMethod |= PathfindingTransitionMethod.Warp;
			}
			else if (galaxyLink is WormholeLink)
			{
				transitionMethod |= PathfindingTransitionMethod.Wormhole;
			}
		}

		// The straight-line distance between the two nodes' galaxy positions drives the free
		// movement and warp costs.
		var segment = new Cyrotor.Unity.Math.Segment(startNode.GalaxyPosition, goalNode.GalaxyPosition);
		var distance = segment.Length;
		var cost = float.PositiveInfinity;
		var method = PathfindingTransitionMethod.None;
		// With IgnoreMovementSpeed the cost is plain distance, and the first usable method in the
		// order portal, wormhole, free movement, warp is taken. A portal is still capped by
		// PortalMaximumCost when that cap is positive.
		if ((settings.Flags & PathfindingFlags.IgnoreMovementSpeed) == PathfindingFlags.IgnoreMovementSpeed)
		{
			if ((transitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
			{
				cost = distance;
				if (pathfindingData.PortalMaximumCost > 0 && pathfindingData.PortalMaximumCost < cost)
				{
					cost = pathfindingData.PortalMaximumCost;
				}
				method = PathfindingTransitionMethod.Portal;
			}
			else if (pathfindingData.WormholeSpeed > float.Epsilon && (transitionMethod & PathfindingTransitionMethod.Wormhole) == PathfindingTransitionMethod.Wormhole)
			{
				cost = distance;
				method = PathfindingTransitionMethod.Wormhole;
			}
			else if (pathfindingData.FreeMovementSpeed > float.Epsilon && (transitionMethod & PathfindingTransitionMethod.FreeMovement) == PathfindingTransitionMethod.FreeMovement)
			{
				cost = distance;
				method = PathfindingTransitionMethod.FreeMovement;
			}
			else if (pathfindingData.WarpSpeed > float.Epsilon && (transitionMethod & PathfindingTransitionMethod.Warp) == PathfindingTransitionMethod.Warp)
			{
				cost = distance;
				method = PathfindingTransitionMethod.Warp;
			}
		}
		else
		{
			// Otherwise every usable method is priced and the cheapest is kept. The cost stays
			// infinite and the method None if no method applies.
			if ((transitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
			{
				// A portal spends all remaining points, capped by PortalMaximumCost when positive.
				// Example: 6 points left with a cap of 4 cost 4.
				var newCost = pathfindingData.CurrentMovementPoints;
				if (pathfindingData.PortalMaximumCost > 0 && pathfindingData.PortalMaximumCost < newCost)
				{
					newCost = pathfindingData.PortalMaximumCost;
				}

				if (newCost < cost)
				{
					cost = newCost;
					method = PathfindingTransitionMethod.Portal;
				}
			}

			if ((transitionMethod & PathfindingTransitionMethod.Wormhole) == PathfindingTransitionMethod.Wormhole && pathfindingData.WormholeSpeed > float.Epsilon)
			{
				// A wormhole hop costs remaining points divided by wormhole speed, whatever the
				// distance: 6 points at speed 3 cost 2.
				var newCost = pathfindingData.CurrentMovementPoints / pathfindingData.WormholeSpeed;
				if (newCost < cost)
				{
					cost = newCost;
					method = PathfindingTransitionMethod.Wormhole;
				}
			}

			if ((transitionMethod & PathfindingTransitionMethod.FreeMovement) == PathfindingTransitionMethod.FreeMovement && pathfindingData.FreeMovementSpeed > float.Epsilon)
			{
				// Example: distance 10 costs 5 at free speed 2 and 2 at warp speed 5, so warp is
				// chosen.
				var newCost = distance / pathfindingData.FreeMovementSpeed;
				if (newCost < cost)
				{
					cost = newCost;
					method = PathfindingTransitionMethod.FreeMovement;
				}
			}

			if ((transitionMethod & PathfindingTransitionMethod.Warp) == PathfindingTransitionMethod.Warp && pathfindingData.WarpSpeed > float.Epsilon)
			{
				var newCost = distance / pathfindingData.WarpSpeed;
				if (newCost < cost)
				{
					cost = newCost;
					method = PathfindingTransitionMethod.Warp;
				}
			}

			// When both nodes are on roots with the same owner, they form a root lane priced by
			// that owner's multipliers.
			if (startNode.Roots.Owner == goalNode.Roots.Owner && startNode.Roots.Owner != null)
			{
				var owner = startNode.Roots.Owner;

				if (pathfindingData.EmpireIndex >= 0 && pathfindingData.EmpireIndex < this.Game.Empires.Length && startNode.Roots.IsRootFriendWith(this.Game.Empires[pathfindingData.EmpireIndex]))
				{
					cost *= owner.GetPropertyValue(SimulationProperties.Empire.FriendlyRootLaneCostMultiplier);
				}
				else
				{
					// A non-friendly empire may not free-move onto such a lane unless a move is in
					// progress (a valid PreviousNode). Other methods pay the hostile multiplier.
					if (method == PathfindingTransitionMethod.FreeMovement && !pathfindingData.PreviousNode.IsValid)
					{
						cost = float.PositiveInfinity;
					}
					else
					{
						cost *= owner.GetPropertyValue(SimulationProperties.Empire.HostileRootLaneCostMultiplier);
					}
				}
			}
		}

		// A goal that refills movement points subtracts the maximum from the cost, with a floor of
		// float.Epsilon so the step is never free. Example: cost 7 with maximum 5 gives 2, and
		// cost 3 gives float.Epsilon.
		if ((!float.IsPositiveInfinity(cost)) && goalNode.RefillMovementPoints)
		{
			cost = UnityEngine.Mathf.Max(float.Epsilon, cost - pathfindingData.MaximumMovementPoints);
		}
		return new PathfindingTransitionCost(cost, method);
	}

	/// <summary>
	/// First setup stage: creates the A* object and registers this manager as the pathfinding
	/// service. Queries stay refused until OnGalaxyLoaded runs.
	/// </summary>
	public override System.Collections.IEnumerator BindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		this.pathfindingAStar = new PathfindingAStar();
		Game.AssertNotNull(serviceContainer);
		serviceContainer.AddService<IPathfindingService>(this);

		yield break;
	}

	/// <summary>
	/// Returns null when the service is not ready, when start is invalid or when maximumDistance is
	/// not positive; it throws only on null data. The search itself runs under the lock.
	/// </summary>
	public PathfindingEvaluatedNode[] Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, PathfindingRequestSettings settings)
	{
		if (pathfindingData == null)
		{
			throw new System.ArgumentNullException("pathfindingData");
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return null;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return null;
		}

		if (maximumDistance <= 0.0f)
		{
			Game.LogError("The maximumDistance {0} is invalid, the pathfinding request is canceled.", maximumDistance);
			return null;
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			return this.pathfindingAStar.Explore(pathfindingData, start, maximumDistance, minimumEvaluationCount, settings);
		}
	}

	/// <summary>
	/// Same checks as the array overload, but it fills the caller's list and simply returns when a
	/// request is refused.
	/// </summary>
	public void Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, System.Collections.Generic.List<PathfindingEvaluatedNode> result, PathfindingRequestSettings settings)
	{
		if (pathfindingData == null)
		{
			throw new System.ArgumentNullException("pathfindingData");
		}

		if (result == null)
		{
			throw new System.ArgumentNullException("result");
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return;
		}

		if (maximumDistance <= 0.0f)
		{
			Game.LogError("The maximumDistance {0} is invalid, the pathfinding request is canceled.", maximumDistance);
			return;
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			this.pathfindingAStar.Explore(pathfindingData, start, maximumDistance, minimumEvaluationCount, result, settings);
		}
	}

	/// <summary>
	/// A refused request answers false rather than throwing, so apart from the log it looks the
	/// same as a genuine no.
	/// </summary>
	public bool CanFindValidDestination(PathfindingData pathfindingData, NodePosition start, float maximumDistance, PathfindingRequestSettings settings)
	{
		if (pathfindingData == null)
		{
			throw new System.ArgumentNullException("pathfindingData");
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return false;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return false;
		}

		if (maximumDistance <= 0.0f)
		{
			Game.LogError("The maximumDistance {0} is invalid, the pathfinding request is canceled.", maximumDistance);
			return false;
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			return this.pathfindingAStar.CanFindValidDestination(pathfindingData, start, maximumDistance, settings);
		}
	}

	/// <summary>
	/// Identical start and goal answer true without a search.
	/// </summary>
	public bool CanFindValidPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return false;
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return false;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return false;
		}

		if (!this.galaxy.IsPositionValid(goal))
		{
			Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", goal);
			return false;
		}

		if (start == goal)
		{
			return true;
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			return this.pathfindingAStar.CanFindValidPath(pathfindingData, start, goal, settings);
		}
	}

	/// <summary>
	/// Data is generated once, before the start-equals-goal shortcut, so the one-position,
	/// zero-cost path carries the same snapshot A* would have used.
	/// </summary>
	public GalaxyPath FindPath(IPathfindingDataProvider pathfindingDataProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		if (pathfindingDataProvider == null)
		{
			throw new System.ArgumentNullException("pathfindingDataProvider");
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return null;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return null;
		}

		if (!this.galaxy.IsPositionValid(goal))
		{
			Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", goal);
			return null;
		}

		var pathfindingData = pathfindingDataProvider.GeneratePathfindingData();

		if (start == goal)
		{
			return new GalaxyPath(new[] { goal }, 0, settings, pathfindingData);
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			return this.pathfindingAStar.FindPath(pathfindingData, start, goal, settings);
		}
	}

	/// <summary>
	/// Uses the given data as is; the same shortcut returns a one-position path of cost zero.
	/// </summary>
	public GalaxyPath FindPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return null;
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return null;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return null;
		}

		if (!this.galaxy.IsPositionValid(goal))
		{
			Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", goal);
			return null;
		}

		if (start == goal)
		{
			return new GalaxyPath(new[] { goal }, 0, settings, pathfindingData);
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			return this.pathfindingAStar.FindPath(pathfindingData, start, goal, settings);
		}
	}

	/// <summary>
	/// A refused request costs positive infinity, the same as an impassable route, and start equal
	/// to goal costs zero.
	/// </summary>
	public float FindPathCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return float.PositiveInfinity;
		}

		if (!this.isReady)
		{
			Game.LogWarning("The pathfinding service is not ready.");
			return float.PositiveInfinity;
		}

		if (!this.galaxy.IsPositionValid(start))
		{
			Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", start);
			return float.PositiveInfinity;
		}

		if (!this.galaxy.IsPositionValid(goal))
		{
			Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", goal);
			return float.PositiveInfinity;
		}

		if (start == goal)
		{
			return 0f;
		}

		lock (this.padlock)
		{
			Game.AssertNotNull(this.pathfindingAStar);
			return pathfindingAStar.FindPathCost(pathfindingData, start, goal, settings);
		}
	}

	/// <summary>
	/// Second setup stage. It needs BindServices to have created the A* object first, then wires
	/// the galaxy and repository and sets isReady, the flag every query checks.
	/// </summary>
	public override System.Collections.IEnumerator OnGalaxyLoaded(Galaxy galaxy)
	{
		if (galaxy == null)
		{
			throw new System.ArgumentNullException("galaxy");
		}

		yield return base.OnGalaxyLoaded(galaxy);

		this.galaxy = galaxy;
		this.colonizedStarSystemRepository = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(this.colonizedStarSystemRepository);
		Game.AssertNotNull(this.pathfindingAStar);
		this.pathfindingAStar.Initialize(this.galaxy, this);

		this.isReady = true;
		Game.Log("The pathfinding service is ready.");

		yield break;
	}

	/// <summary>
	/// Removes the service registration and drops the A* object.
	/// </summary>
	public override void UnbindServices(Cyrotor.Unity.Framework.IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);

		Game.AssertNotNull(serviceContainer);
		serviceContainer.RemoveService<IPathfindingService>();
		this.pathfindingAStar = null;
	}

	#endregion
}
