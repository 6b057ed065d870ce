/*
 * Runs cost-ordered graph searches over every galaxy node, for movement that spends and refills
 * movement points, and answers several kinds of query: a full path, a path cost, whether a goal or
 * a valid destination can be reached, and which nodes are reachable within a distance. Initialize
 * must run first; it builds one reusable Node record per galaxy node and stores the service that
 * supplies leg costs, transition methods and whether a node is dockable. Each search loads the
 * caller's data into a shared context and takes a new request id, so that stale node records are
 * reset lazily. It then seeds the open heap with the start node and pops, closes and expands
 * nodes, treating every other node as a candidate neighbour and dropping legs whose cost is
 * positive infinity. The node array, heap, context and path list are instance fields, so searches
 * on one instance must not overlap.
 */
using System;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using Cyrotor.Unity.Serialization;

/// <summary>
/// Owns one Node per galaxy node in astar and reuses those records, the heap and the context across
/// searches. The six public search methods repeat the same expansion steps, so a change to the
/// movement rules has to be made in each of them.
/// </summary>
public class PathfindingAStar
{
	/// <summary>
	/// Called on each node as it is closed; returning true ends the search at that node. FindPath,
	/// CanFindValidPath and FindPathCost pass the caller's goal, while CanFindValidDestination and
	/// both Explore overloads pass NodePosition.Invalid.
	/// </summary>
	public delegate bool StopPredicate(NodePosition start, NodePosition goal, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags);
	/// <summary>
	/// Consulted only by CanFindValidDestination and the two Explore overloads, on closed nodes
	/// that pass their distance test, to decide whether the node counts as a result.
	/// </summary>
	public delegate bool ValidatePredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags);

	/// <summary>
	/// Per-node search record. It stays in astar for the life of the instance and is reinitialised
	/// lazily when a new search first touches it, based on PathfindingRequestId. Ordering compares
	/// Score only.
	/// </summary>
	public class Node : IComparable<Node>
	{
		public enum NodeEvaluationState : byte
		{
			None = 0,
			Open,
			Close
		}

		/// <summary>
		/// Movement points left when the node is reached on its current best route. They are copied
		/// into the context before the node is expanded, so the service sees them.
		/// </summary>
		public float CurrentMovementPoints;

		/// <summary>
		/// Accumulated route cost from the start, including any waiting penalty added by the refill
		/// rule; positive infinity means the node was not reached.
		/// </summary>
		public float Dist;

		public NodePosition Position;

		/// <summary>
		/// Back link along the current best route; BuildWorldPath follows it from the goal back to
		/// the start.
		/// </summary>
		public Node Previous;

		/// <summary>
		/// Transition method of the leg into this node; BuildWorldPath flags the path when any leg
		/// used Portal.
		/// </summary>
		public PathfindingTransitionMethod Method;

		/// <summary>
		/// Heap key. Every search sets it equal to Dist with no estimate added, so nodes are
		/// ordered by route cost alone.
		/// </summary>
		public float Score;

		/// <summary>
		/// Id of the search that last wrote this record. Ids run from 0 to 254; 255 marks a record
		/// not written since creation or since the last id wrap.
		/// </summary>
		public byte PathfindingRequestId;

		/// <summary>
		/// Open means queued in the heap and Close means popped and finished; the value only
		/// applies to the running search when PathfindingRequestId matches its id.
		/// </summary>
		public Node.NodeEvaluationState State;

		/// <summary>
		/// Starts in the unreached state (infinite Dist and Score, no link, id 255, State None), so
		/// the first search treats the node as unseen.
		/// </summary>
		public Node(NodePosition position)
		{
			this.CurrentMovementPoints = 0f;
			this.Dist = float.PositiveInfinity;
			this.Score = float.PositiveInfinity;
			this.Previous = null;
			this.Method = PathfindingTransitionMethod.None;
			this.PathfindingRequestId = byte.MaxValue;
			this.Position = position;
			this.State = Node.NodeEvaluationState.None;
		}

		/// <summary>
		/// Restores every search field to the constructor values and keeps Position.
		/// </summary>
		public void ResetAStarCache()
		{
			this.CurrentMovementPoints = 0f;
			this.Dist = float.PositiveInfinity;
			this.Score = float.PositiveInfinity;
			this.Previous = null;
			this.Method = PathfindingTransitionMethod.None;
			this.PathfindingRequestId = byte.MaxValue;
			this.State = Node.NodeEvaluationState.None;
		}

		/// <summary>
		/// Compares Score only, so two nodes with equal Score compare as equal whatever their
		/// Position.
		/// </summary>
		public int CompareTo(PathfindingAStar.Node other)
		{
			return this.Score.CompareTo(other.Score);
		}
	}

	/// <summary>
	/// Record i is built for NodePosition(i), and searches look records up as
	/// astar[start.NodeIndex]. Null until Initialize runs.
	/// </summary>
	private PathfindingAStar.Node[] astar;

	private bool initialized;

	/// <summary>
	/// Supplies leg costs with their transition method, and whether a node is dockable, for a given
	/// context and settings.
	/// </summary>
	private IPathfindingService pathfindingService;

	/// <summary>
	/// Scratch context shared by all searches. It is filled from the caller's data at the start of
	/// each search, then its CurrentMovementPoints is overwritten with each expanded node's points.
	/// The predicates receive this object, not the caller's.
	/// </summary>
	private readonly PathfindingData pathfindingContext = new PathfindingData();

	/// <summary>
	/// Reused by BuildWorldPath to assemble positions in start-to-goal order; it is cleared at each
	/// use.
	/// </summary>
	private readonly List<NodePosition> pathBuildingCache = new List<NodePosition>();

	/// <summary>
	/// Frontier of open nodes, ordered through Node.CompareTo; cleared at the start of every
	/// search.
	/// </summary>
	private BinaryHeap<PathfindingAStar.Node> openSet = new BinaryHeap<PathfindingAStar.Node>();

	/// <summary>
	/// Starts at 255, so the first search takes the wrap branch, gets id 0 and wipes every record.
	/// </summary>
	private byte pathfindingRequestId = byte.MaxValue;

	/// <summary>
	/// Leaves astar and the service unset; Initialize must be called before any search.
	/// </summary>
	public PathfindingAStar()
	{
		this.initialized = false;
	}

	/// <summary>
	/// Returns true as soon as a closed node within maximumDistance passes the validate predicate.
	/// Returns false if the heap empties or the stop predicate fires first. The distance limit only
	/// filters results; nodes beyond it are still expanded. With the default validate predicate and
	/// a maximumDistance of zero or more, the start node itself passes because its Dist is 0,
	/// unless the stop predicate fires on it first.
	/// </summary>
	public bool CanFindValidDestination(PathfindingData pathfindingData, NodePosition start, float maximumDistance, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.initialized);
		Game.AssertNotNull(this.astar);
		if (pathfindingData == null)
			throw new ArgumentNullException("pathfindingData");

		Game.AssertNotNull(this.pathfindingContext);
		this.pathfindingContext.Copy(pathfindingData);
		// A predicate in settings replaces the default. The default stop predicate compares
		// against the goal, which this method passes as NodePosition.Invalid.
		PathfindingAStar.StopPredicate isGoalTarget = this.DefaultStopPredicate;

		if (settings.StopPredicate != null)
		{
			isGoalTarget = settings.StopPredicate;
		}
		PathfindingAStar.ValidatePredicate validPredicate = this.DefaultValidatePredicate;

		if (settings.ValidatePredicate != null)
		{
			validPredicate = settings.ValidatePredicate;
		}
		// Request id step. Ids go 0, 1, ... 254. From 254 the sum 255 fails the test, so the id
		// wraps to 0 and every record is wiped. Example: id 253 becomes 254, and id 254 becomes 0
		// with a full wipe.
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			// Clears distances, links and ids on every record so that the reused id 0 cannot match
			// data left by older searches. State and CurrentMovementPoints are not touched here.
			for (short i = 0; i < (short)this.astar.Length; i += 1)
			{
				PathfindingAStar.Node node = this.astar[i];
				node.Dist = float.PositiveInfinity;
				node.Score = float.PositiveInfinity;
				node.Previous = null;
				node.Method = PathfindingTransitionMethod.None;
				node.PathfindingRequestId = byte.MaxValue;
			}
		}
		Game.AssertNotNull(this.openSet);
		// Drops entries left by an earlier search, which may have ended early with nodes still
		// queued.
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[start.NodeIndex];
		Game.AssertNotNull(startNode);
		// A context with no current points starts the search on a full load. Example: current 0
		// and maximum 6 give the start 6 points; current 2.5 gives 2.5.
		startNode.CurrentMovementPoints = ((this.pathfindingContext.CurrentMovementPoints > 0f) ? this.pathfindingContext.CurrentMovementPoints : this.pathfindingContext.MaximumMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.Method = PathfindingTransitionMethod.None;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			// Entries whose node is already closed in this search are skipped, so each node is
			// handled at most once per search.
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				// The stop test runs before the result test, so a node that satisfies both ends
				// the search with false.
				if (isGoalTarget(start, NodePosition.Invalid, this.pathfindingContext, currentNode.Position, settings))
				{
					break;
				}
				// Distance is checked before the predicate, so the predicate is never called on
				// nodes beyond maximumDistance.
				if (!float.IsPositiveInfinity(currentNode.Dist) && currentNode.Dist <= maximumDistance)
				{
					if (validPredicate(start, this.pathfindingContext, currentNode.Position, settings))
					{
						return true;
					}
				}
				// Legs out of this node are priced with the points held here; the dockable test
				// and the backtrack below read the same value.
				this.pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool isDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, currentNode.Position, settings);
				float undockedDistance = 0f;
				// Sums the leg costs walking back along Previous from this node until a dockable
				// node or the start is reached. This is the movement spent since the ship could
				// last dock. Example: with legs of 1.5 and 2 since the last dock, undockedDistance is 3.5.
				if (!isDockable && currentNode.Previous != null)
				{
					PathfindingAStar.Node backtrackNode = currentNode;
					PathfindingAStar.Node previous = currentNode.Previous;
					do
					{
						// Each leg is priced again, with the context holding the current node's
						// points rather than the points held when that leg was taken.
						PathfindingTransitionCost transitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, previous.Position, backtrackNode.Position, settings);
						undockedDistance += transitionCost.Cost;
						backtrackNode = previous;
						previous = backtrackNode.Previous;
					}
					while (backtrackNode != null && previous != null && !this.pathfindingService.IsNodeDockable(this.pathfindingContext, backtrackNode.Position, settings));
				}
				// Every record is a candidate neighbour. A pair whose cost is positive infinity is
				// dropped, so one expansion makes a cost call for each other node not yet closed
				// in this search.
				for (int j = 0; j < this.astar.Length; j++)
				{
					PathfindingAStar.Node neighbourNode = this.astar[j];
					if (neighbourNode.Position != currentNode.Position)
					{
						// Skips only nodes closed in this search. A Close state left by an earlier
						// search does not block, because its id differs.
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							PathfindingTransitionCost neighbourTransitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, currentNode.Position, neighbourNode.Position, settings);
							float cost = neighbourTransitionCost.Cost;
							if (!float.IsPositiveInfinity(cost))
							{
								float legCost = cost;
								bool isNeighbourDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, neighbourNode.Position, settings);
								float currentMovementPoints = currentNode.CurrentMovementPoints;
								// Entering a non-dockable node with no more points than the leg
								// costs adds the remaining points as a waiting penalty, and travel
								// continues on a full refill. Example: 2 points left, leg cost 3,
								// maximum 6: legCost becomes 5 and the neighbour arrives with 6 - 3 =
								// 3 points.
								if (!isNeighbourDockable && this.pathfindingContext.CurrentMovementPoints <= legCost)
								{
									legCost += this.pathfindingContext.CurrentMovementPoints;
									currentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
								}
								// From a dockable node every neighbour may be tried. From any
								// other node, neighbours are tried only while the undocked stretch
								// so far stays under MaximumMovementPoints. Example: with a
								// maximum of 4, undockedDistance 3.5 still expands; one more leg of 1 gives undockedDistance
								// 4.5, and that node then opens nothing.
								if (isDockable || this.pathfindingContext.MaximumMovementPoints > undockedDistance)
								{
									// A record last written by an older search is reset to the
									// unseen state before distances are compared. Example: a
									// record written in search 3 and touched in search 5 loses its
									// old Dist and Close state. Records with id 255 are above any
									// running id and skip this reset.
									if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
									{
										neighbourNode.Previous = null;
										neighbourNode.Method = PathfindingTransitionMethod.None;
										neighbourNode.Dist = float.PositiveInfinity;
										neighbourNode.Score = float.PositiveInfinity;
										neighbourNode.PathfindingRequestId = byte.MaxValue;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
									}
									// Relaxes when the neighbour is not open or the new route is
									// cheaper; a node in State None takes any finite
									// tentativeDist.
									float tentativeDist = currentNode.Dist + legCost;
									if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || tentativeDist < neighbourNode.Dist)
									{
										bool wasOpen = neighbourNode.State == PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.Previous = currentNode;
										neighbourNode.Method = neighbourTransitionCost.Method;
										neighbourNode.Dist = tentativeDist;
										// Arrival points subtract the raw leg cost, while Dist
										// above includes any waiting penalty.
										neighbourNode.CurrentMovementPoints = currentMovementPoints - cost;
										// Arriving at a dockable node with nothing left refills to
										// the maximum. Example: 1 point left, cost 1.5, maximum 6:
										// points go to -0.5, then to 6.
										if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable)
										{
											neighbourNode.CurrentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
										}
										neighbourNode.Score = neighbourNode.Dist;
										neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
										// A node that was already open goes through AddOnce; a
										// node opened for the first time goes through Add.
										if (wasOpen)
										{
											this.openSet.AddOnce(neighbourNode);
										}
										else
										{
											this.openSet.Add(neighbourNode);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// The heap emptied, or the stop predicate fired, before any node was accepted.
		return false;
	}
	/// <summary>
	/// Collects closed nodes with their Dist, in the order the heap yields them, and stops at the
	/// first node that fails the result test instead of skipping it. minimumEvaluationCount lets
	/// results run past maximumDistance until the list holds that many entries. If the validate
	/// predicate rejects the start node, the array is empty.
	/// </summary>
	public PathfindingEvaluatedNode[] Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.initialized);
		Game.AssertNotNull(this.astar);

		if (pathfindingData == null)
			throw new ArgumentNullException("pathfindingData");

		Game.AssertNotNull(this.pathfindingContext);
		this.pathfindingContext.Copy(pathfindingData);
		PathfindingAStar.StopPredicate isGoalTarget = this.DefaultStopPredicate;

		if (settings.StopPredicate != null)
		{
			isGoalTarget = settings.StopPredicate;
		}
		PathfindingAStar.ValidatePredicate validPredicate = this.DefaultValidatePredicate;

		if (settings.ValidatePredicate != null)
		{
			validPredicate = settings.ValidatePredicate;
		}
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.Length; i += 1)
			{
				PathfindingAStar.Node node = this.astar[i];
				node.Dist = float.PositiveInfinity;
				node.Score = float.PositiveInfinity;
				node.Previous = null;
				node.Method = PathfindingTransitionMethod.None;
				node.PathfindingRequestId = byte.MaxValue;
			}
		}
		Game.AssertNotNull(this.openSet);
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[start.NodeIndex];
		Game.AssertNotNull(startNode);
		// Same start rule as the other searches: no current points means a full load.
		startNode.CurrentMovementPoints = ((this.pathfindingContext.CurrentMovementPoints > 0f) ? this.pathfindingContext.CurrentMovementPoints : this.pathfindingContext.MaximumMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.Method = PathfindingTransitionMethod.None;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		List<PathfindingEvaluatedNode> list = new List<PathfindingEvaluatedNode>();
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				if (isGoalTarget(start, NodePosition.Invalid, this.pathfindingContext, currentNode.Position, settings))
				{
					break;
				}
				// Worked case: maximumDistance 5, minimumEvaluationCount 3, and the heap yields
				// distances 0, 4, 7 and 9, all passing the predicate. 0 and 4 are in range; 7 is
				// taken because the list holds 2; 9 ends the search because the list holds 3.
				if (!float.IsPositiveInfinity(currentNode.Dist) && (currentNode.Dist <= maximumDistance || list.Count < minimumEvaluationCount) && validPredicate(start, this.pathfindingContext, currentNode.Position, settings))
				{
					list.Add(new PathfindingEvaluatedNode
					{
						Position = currentNode.Position,
						Distance = currentNode.Dist
					});
				}
				else
				{
					// Any rejection, by distance or by the predicate, ends the whole exploration,
					// so nodes that lie beyond a rejected node are never reported.
					break;
				}
				// From here the expansion follows the same movement and docking rules as in
				// CanFindValidDestination.
				this.pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool isDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, currentNode.Position, settings);
				float undockedDistance = 0f;
				if (!isDockable && currentNode.Previous != null)
				{
					PathfindingAStar.Node backtrackNode = currentNode;
					PathfindingAStar.Node previous = currentNode.Previous;
					do
					{
						PathfindingTransitionCost transitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, previous.Position, backtrackNode.Position, settings);
						undockedDistance += transitionCost.Cost;
						backtrackNode = previous;
						previous = backtrackNode.Previous;
					}
					while (backtrackNode != null && previous != null && !this.pathfindingService.IsNodeDockable(this.pathfindingContext, backtrackNode.Position, settings));
				}
				for (int j = 0; j < this.astar.Length; j++)
				{
					PathfindingAStar.Node neighbourNode = this.astar[j];
					if (neighbourNode.Position != currentNode.Position)
					{
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							PathfindingTransitionCost neighbourTransitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, currentNode.Position, neighbourNode.Position, settings);
							float cost = neighbourTransitionCost.Cost;
							if (!float.IsPositiveInfinity(cost))
							{
								float legCost = cost;
								bool isNeighbourDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, neighbourNode.Position, settings);
								float currentMovementPoints = currentNode.CurrentMovementPoints;
								if (!isNeighbourDockable && this.pathfindingContext.CurrentMovementPoints <= legCost)
								{
									legCost += this.pathfindingContext.CurrentMovementPoints;
									currentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
								}
								if (isDockable || this.pathfindingContext.MaximumMovementPoints > undockedDistance)
								{
									// Lazy reset of records written by an older search, as in the
									// other searches.
									if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
									{
										neighbourNode.Previous = null;
										neighbourNode.Method = PathfindingTransitionMethod.None;
										neighbourNode.Dist = float.PositiveInfinity;
										neighbourNode.Score = float.PositiveInfinity;
										neighbourNode.PathfindingRequestId = byte.MaxValue;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
									}
									float tentativeDist = currentNode.Dist + legCost;
									if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || tentativeDist < neighbourNode.Dist)
									{
										bool wasOpen = neighbourNode.State == PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.Previous = currentNode;
										neighbourNode.Method = neighbourTransitionCost.Method;
										neighbourNode.Dist = tentativeDist;
										neighbourNode.CurrentMovementPoints = currentMovementPoints - cost;
										if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable)
										{
											neighbourNode.CurrentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
										}
										neighbourNode.Score = neighbourNode.Dist;
										neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
										if (wasOpen)
										{
											this.openSet.AddOnce(neighbourNode);
										}
										else
										{
											this.openSet.Add(neighbourNode);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return list.ToArray();
	}
	/// <summary>
	/// Variant that appends to the caller's list and does not stop at a rejected node. Rejected
	/// nodes are still expanded, and the search runs until the heap empties or the stop predicate
	/// fires. The list is not cleared, so entries already in it count toward
	/// minimumEvaluationCount.
	/// </summary>
	public void Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, List<PathfindingEvaluatedNode> result, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.initialized);
		Game.AssertNotNull(this.astar);

		if (pathfindingData == null)
			throw new ArgumentNullException("pathfindingData");
		// Checked after pathfindingData, so with both null the exception names pathfindingData.
		if (result == null)
			throw new ArgumentNullException("result");

		Game.AssertNotNull(this.pathfindingContext);
		this.pathfindingContext.Copy(pathfindingData);
		PathfindingAStar.StopPredicate isGoalTarget = this.DefaultStopPredicate;

		if (settings.StopPredicate != null)
		{
			isGoalTarget = settings.StopPredicate;
		}
		PathfindingAStar.ValidatePredicate validPredicate = this.DefaultValidatePredicate;

		if (settings.ValidatePredicate != null)
		{
			validPredicate = settings.ValidatePredicate;
		}
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.Length; i += 1)
			{
				PathfindingAStar.Node node = this.astar[i];
				node.Dist = float.PositiveInfinity;
				node.Score = float.PositiveInfinity;
				node.Previous = null;
				node.Method = PathfindingTransitionMethod.None;
				node.PathfindingRequestId = byte.MaxValue;
			}
		}
		Game.AssertNotNull(this.openSet);
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[start.NodeIndex];
		Game.AssertNotNull(startNode);
		startNode.CurrentMovementPoints = ((this.pathfindingContext.CurrentMovementPoints > 0f) ? this.pathfindingContext.CurrentMovementPoints : this.pathfindingContext.MaximumMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.Method = PathfindingTransitionMethod.None;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				if (isGoalTarget(start, NodePosition.Invalid, this.pathfindingContext, currentNode.Position, settings))
				{
					break;
				}
				// With no else branch, a failing node is left out but its neighbours are still
				// opened. Example: if a node at distance 3 fails the predicate, a node at 4
				// reached through it can still be added.
				if (!float.IsPositiveInfinity(currentNode.Dist) && (currentNode.Dist <= maximumDistance || result.Count < minimumEvaluationCount) && validPredicate(start, this.pathfindingContext, currentNode.Position, settings))
				{
					result.Add(new PathfindingEvaluatedNode
					{
						Position = currentNode.Position,
						Distance = currentNode.Dist
					});
				}
				// Expansion follows the same movement and docking rules as in
				// CanFindValidDestination.
				this.pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool isDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, currentNode.Position, settings);
				float undockedDistance = 0f;
				if (!isDockable && currentNode.Previous != null)
				{
					PathfindingAStar.Node backtrackNode = currentNode;
					PathfindingAStar.Node previous = currentNode.Previous;
					do
					{
						PathfindingTransitionCost transitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, previous.Position, backtrackNode.Position, settings);
						undockedDistance += transitionCost.Cost;
						backtrackNode = previous;
						previous = backtrackNode.Previous;
					}
					while (backtrackNode != null && previous != null && !this.pathfindingService.IsNodeDockable(this.pathfindingContext, backtrackNode.Position, settings));
				}
				for (int j = 0; j < this.astar.Length; j++)
				{
					PathfindingAStar.Node neighbourNode = this.astar[j];
					if (neighbourNode.Position != currentNode.Position)
					{
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							PathfindingTransitionCost neighbourTransitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, currentNode.Position, neighbourNode.Position, settings);
							float cost = neighbourTransitionCost.Cost;
							if (!float.IsPositiveInfinity(cost))
							{
								float legCost = cost;
								bool isNeighbourDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, neighbourNode.Position, settings);
								float currentMovementPoints = currentNode.CurrentMovementPoints;
								if (!isNeighbourDockable && this.pathfindingContext.CurrentMovementPoints <= legCost)
								{
									legCost += this.pathfindingContext.CurrentMovementPoints;
									currentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
								}
								if (isDockable || this.pathfindingContext.MaximumMovementPoints > undockedDistance)
								{
									if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
									{
										neighbourNode.Previous = null;
										neighbourNode.Method = PathfindingTransitionMethod.None;
										neighbourNode.Dist = float.PositiveInfinity;
										neighbourNode.Score = float.PositiveInfinity;
										neighbourNode.PathfindingRequestId = byte.MaxValue;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
									}
									float tentativeDist = currentNode.Dist + legCost;
									if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || tentativeDist < neighbourNode.Dist)
									{
										bool wasOpen = neighbourNode.State == PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.Previous = currentNode;
										neighbourNode.Method = neighbourTransitionCost.Method;
										neighbourNode.Dist = tentativeDist;
										neighbourNode.CurrentMovementPoints = currentMovementPoints - cost;
										if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable)
										{
											neighbourNode.CurrentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
										}
										neighbourNode.Score = neighbourNode.Dist;
										neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
										if (wasOpen)
										{
											this.openSet.AddOnce(neighbourNode);
										}
										else
										{
											this.openSet.Add(neighbourNode);
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Searches from start until the stop predicate fires, and returns the route to that node built
	/// by BuildWorldPath, or null if the heap empties first. The validate predicate in settings is
	/// not consulted.
	/// </summary>
	public GalaxyPath FindPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.initialized);
		Game.AssertNotNull(this.astar);
		if (pathfindingData == null)
			throw new ArgumentNullException("pathfindingData");

		Game.AssertNotNull(this.pathfindingContext);
		// Loads nine fields of the caller's data into the shared context one by one.
		this.pathfindingContext.CurrentMovementPoints = pathfindingData.CurrentMovementPoints;
		this.pathfindingContext.FreeMovementSpeed = pathfindingData.FreeMovementSpeed;
		this.pathfindingContext.MaximumMovementPoints = pathfindingData.MaximumMovementPoints;
		this.pathfindingContext.WarpSpeed = pathfindingData.WarpSpeed;
		this.pathfindingContext.WormholeSpeed = pathfindingData.WormholeSpeed;
		this.pathfindingContext.PortalMaximumCost = pathfindingData.PortalMaximumCost;
		this.pathfindingContext.EmpireIndex = pathfindingData.EmpireIndex;
		this.pathfindingContext.PreviousNode = pathfindingData.PreviousNode;
		this.pathfindingContext.NextNode = pathfindingData.NextNode;
		PathfindingAStar.StopPredicate isGoalTarget = this.DefaultStopPredicate;

		if (settings.StopPredicate != null)
		{
			isGoalTarget = settings.StopPredicate;
		}
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.Length; i += 1)
			{
				PathfindingAStar.Node node = this.astar[i];
				node.Dist = float.PositiveInfinity;
				node.Score = float.PositiveInfinity;
				node.Previous = null;
				node.Method = PathfindingTransitionMethod.None;
				node.PathfindingRequestId = byte.MaxValue;
			}
		}
		Game.AssertNotNull(this.openSet);
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[start.NodeIndex];
		Game.AssertNotNull(startNode);
		startNode.CurrentMovementPoints = ((this.pathfindingContext.CurrentMovementPoints > 0f) ? this.pathfindingContext.CurrentMovementPoints : this.pathfindingContext.MaximumMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.Method = PathfindingTransitionMethod.None;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		GalaxyPath result = null;
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				// The caller's goal is passed here, so the default predicate stops on the node
				// whose NodeIndex equals goal.NodeIndex.
				if (isGoalTarget(start, goal, this.pathfindingContext, currentNode.Position, settings))
				{
					// BuildWorldPath gets the caller's pathfindingData. The shared context no
					// longer holds the starting points, because expansion has overwritten them.
					result = this.BuildWorldPath(startNode, currentNode, settings, pathfindingData);
					break;
				}
				// Same expansion rules as in CanFindValidDestination: the context takes this
				// node's points before the dockable test and the leg costs.
				this.pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool isDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, currentNode.Position, settings);
				float undockedDistance = 0f;
				if (!isDockable && currentNode.Previous != null)
				{
					PathfindingAStar.Node backtrackNode = currentNode;
					PathfindingAStar.Node previous = currentNode.Previous;
					do
					{
						PathfindingTransitionCost transitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, previous.Position, backtrackNode.Position, settings);
						undockedDistance += transitionCost.Cost;
						backtrackNode = previous;
						previous = backtrackNode.Previous;
					}
					while (backtrackNode != null && previous != null && !this.pathfindingService.IsNodeDockable(this.pathfindingContext, backtrackNode.Position, settings));
				}
				for (int j = 0; j < this.astar.Length; j++)
				{
					PathfindingAStar.Node neighbourNode = this.astar[j];
					if (neighbourNode.Position != currentNode.Position)
					{
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							PathfindingTransitionCost neighbourTransitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, currentNode.Position, neighbourNode.Position, settings);
							float cost = neighbourTransitionCost.Cost;
							if (!float.IsPositiveInfinity(cost))
							{
								float legCost = cost;
								bool isNeighbourDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, neighbourNode.Position, settings);
								float currentMovementPoints = currentNode.CurrentMovementPoints;
								if (!isNeighbourDockable && this.pathfindingContext.CurrentMovementPoints <= legCost)
								{
									legCost += this.pathfindingContext.CurrentMovementPoints;
									currentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
								}
								if (isDockable || this.pathfindingContext.MaximumMovementPoints > undockedDistance)
								{
									if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
									{
										neighbourNode.Previous = null;
										neighbourNode.Method = PathfindingTransitionMethod.None;
										neighbourNode.Dist = float.PositiveInfinity;
										neighbourNode.Score = float.PositiveInfinity;
										neighbourNode.PathfindingRequestId = byte.MaxValue;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
									}
									float tentativeDist = currentNode.Dist + legCost;
									if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || tentativeDist < neighbourNode.Dist)
									{
										bool wasOpen = neighbourNode.State == PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.Previous = currentNode;
										neighbourNode.Method = neighbourTransitionCost.Method;
										neighbourNode.Dist = tentativeDist;
										neighbourNode.CurrentMovementPoints = currentMovementPoints - cost;
										if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable)
										{
											neighbourNode.CurrentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
										}
										neighbourNode.Score = neighbourNode.Dist;
										neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
										if (wasOpen)
										{
											this.openSet.AddOnce(neighbourNode);
										}
										else
										{
											this.openSet.Add(neighbourNode);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// Null when no node satisfied the stop predicate, or when BuildWorldPath returned null for
		// the route.
		return result;
	}
	/// <summary>
	/// Reachability test: returns true once the stop predicate fires on a closed node and false
	/// when the heap empties. A node already open in this search is never relaxed again, so Dist,
	/// Previous and points here come from the first route that opened each node, not the cheapest
	/// one.
	/// </summary>
	public bool CanFindValidPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.initialized);
		Game.AssertNotNull(this.astar);

		if (pathfindingData == null)
			throw new ArgumentNullException("pathfindingData");

		Game.AssertNotNull(this.pathfindingContext);
		this.pathfindingContext.Copy(pathfindingData);
		PathfindingAStar.StopPredicate isGoalTarget = this.DefaultStopPredicate;

		if (settings.StopPredicate != null)
		{
			isGoalTarget = settings.StopPredicate;
		}
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.Length; i += 1)
			{
				PathfindingAStar.Node node = this.astar[i];
				node.Dist = float.PositiveInfinity;
				node.Score = float.PositiveInfinity;
				node.Previous = null;
				node.Method = PathfindingTransitionMethod.None;
				node.PathfindingRequestId = byte.MaxValue;
			}
		}
		Game.AssertNotNull(this.openSet);
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[start.NodeIndex];
		Game.AssertNotNull(startNode);
		startNode.CurrentMovementPoints = ((this.pathfindingContext.CurrentMovementPoints > 0f) ? this.pathfindingContext.CurrentMovementPoints : this.pathfindingContext.MaximumMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.Method = PathfindingTransitionMethod.None;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				// Returns straight from the loop; no path is built.
				if (isGoalTarget(start, goal, this.pathfindingContext, currentNode.Position, settings))
				{
					return true;
				}
				this.pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool isDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, currentNode.Position, settings);
				float undockedDistance = 0f;
				if (!isDockable && currentNode.Previous != null)
				{
					PathfindingAStar.Node backtrackNode = currentNode;
					PathfindingAStar.Node previous = currentNode.Previous;
					do
					{
						PathfindingTransitionCost transitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, previous.Position, backtrackNode.Position, settings);
						undockedDistance += transitionCost.Cost;
						backtrackNode = previous;
						previous = backtrackNode.Previous;
					}
					while (backtrackNode != null && previous != null && !this.pathfindingService.IsNodeDockable(this.pathfindingContext, backtrackNode.Position, settings));
				}
				for (int j = 0; j < this.astar.Length; j++)
				{
					PathfindingAStar.Node neighbourNode = this.astar[j];
					if (neighbourNode.Position != currentNode.Position)
					{
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							// Filter used only in this method: nodes open in this search are
							// skipped, so the first node that opens a neighbour fixes that
							// neighbour's route.
							if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open)
							{
								PathfindingTransitionCost neighbourTransitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, currentNode.Position, neighbourNode.Position, settings);
								float cost = neighbourTransitionCost.Cost;
								if (!float.IsPositiveInfinity(cost))
								{
									float legCost = cost;
									bool isNeighbourDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, neighbourNode.Position, settings);
									float currentMovementPoints = currentNode.CurrentMovementPoints;
									if (!isNeighbourDockable && this.pathfindingContext.CurrentMovementPoints <= legCost)
									{
										legCost += this.pathfindingContext.CurrentMovementPoints;
										currentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
									}
									if (isDockable || this.pathfindingContext.MaximumMovementPoints > undockedDistance)
									{
										if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
										{
											neighbourNode.Previous = null;
											neighbourNode.Method = PathfindingTransitionMethod.None;
											neighbourNode.Dist = float.PositiveInfinity;
											neighbourNode.Score = float.PositiveInfinity;
											neighbourNode.PathfindingRequestId = byte.MaxValue;
											neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
										}
										float tentativeDist = currentNode.Dist + legCost;
										if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || tentativeDist < neighbourNode.Dist)
										{
											bool wasOpen = neighbourNode.State == PathfindingAStar.Node.NodeEvaluationState.Open;
											neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
											neighbourNode.Previous = currentNode;
											neighbourNode.Method = neighbourTransitionCost.Method;
											neighbourNode.Dist = tentativeDist;
											neighbourNode.CurrentMovementPoints = currentMovementPoints - cost;
											if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable)
											{
												neighbourNode.CurrentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
											}
											neighbourNode.Score = neighbourNode.Dist;
											neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
											if (wasOpen)
											{
												this.openSet.AddOnce(neighbourNode);
											}
											else
											{
												this.openSet.Add(neighbourNode);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Walks Previous links from goalNode back to startNode, inserting each position at the front
	/// so the list ends up ordered start to goal, and passes goalNode.Dist as the path cost.
	/// Returns null when the chain ends before startNode or when the route has fewer than two
	/// positions. Example: if the start satisfies the stop predicate, the list holds one position
	/// and null is returned.
	/// </summary>
	private GalaxyPath BuildWorldPath(PathfindingAStar.Node startNode, PathfindingAStar.Node goalNode, PathfindingRequestSettings settings, PathfindingData data)
	{
		Game.AssertNotNull(this.pathBuildingCache);
		this.pathBuildingCache.Clear();
		this.pathBuildingCache.Insert(0, goalNode.Position);
		bool passByWormhole = false;
		PathfindingAStar.Node node = goalNode;
		// Ends by reference equality with startNode, the record FindPath seeded for this search.
		while (node != startNode)
		{
			// Checks the leg into each node except the start; one Portal leg anywhere marks the
			// whole path.
			if (node.Method == PathfindingTransitionMethod.Portal)
			{
				passByWormhole = true;
			}
			if (node.Previous != null)
			{
				node = node.Previous;
				this.pathBuildingCache.Insert(0, node.Position);
			}
			else
			{
				// The chain ended before startNode, so no route is returned.
				return null;
			}
		}
		if (this.pathBuildingCache.Count >= 2)
		{
			return new GalaxyPath(this.pathBuildingCache.ToArray(), goalNode.Dist, settings, data, passByWormhole);
		}
		return null;
	}

	/// <summary>
	/// Runs the same search as FindPath but returns the Dist of the first node that satisfies the
	/// stop predicate, or positive infinity if none does. No path is built, and the validate
	/// predicate is not consulted. Example: on a route where every node is dockable, legs of 2 and
	/// 3 give a result of 5.
	/// </summary>
	public float FindPathCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(this.initialized);
		Game.AssertNotNull(this.astar);

		if (pathfindingData == null)
			throw new ArgumentNullException("pathfindingData");

		Game.AssertNotNull(this.pathfindingContext);
		this.pathfindingContext.Copy(pathfindingData);
		PathfindingAStar.StopPredicate isGoalTarget = this.DefaultStopPredicate;

		if (settings.StopPredicate != null)
		{
			isGoalTarget = settings.StopPredicate;
		}
		if (this.pathfindingRequestId + 1 < 255)
		{
			this.pathfindingRequestId += 1;
		}
		else
		{
			this.pathfindingRequestId = 0;
			for (short i = 0; i < (short)this.astar.Length; i += 1)
			{
				PathfindingAStar.Node node = this.astar[i];
				node.Dist = float.PositiveInfinity;
				node.Score = float.PositiveInfinity;
				node.Previous = null;
				node.Method = PathfindingTransitionMethod.None;
				node.PathfindingRequestId = byte.MaxValue;
			}
		}
		Game.AssertNotNull(this.openSet);
		this.openSet.Clear();
		PathfindingAStar.Node startNode = this.astar[start.NodeIndex];
		Game.AssertNotNull(startNode);
		startNode.CurrentMovementPoints = ((this.pathfindingContext.CurrentMovementPoints > 0f) ? this.pathfindingContext.CurrentMovementPoints : this.pathfindingContext.MaximumMovementPoints);
		startNode.Dist = 0f;
		startNode.Previous = null;
		startNode.Method = PathfindingTransitionMethod.None;
		startNode.PathfindingRequestId = this.pathfindingRequestId;
		startNode.Score = startNode.Dist;
		startNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
		this.openSet.Add(startNode);
		float result = float.PositiveInfinity;
		while (this.openSet.Count > 0)
		{
			PathfindingAStar.Node currentNode = this.openSet.Remove();
			if (currentNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
			{
				currentNode.State = PathfindingAStar.Node.NodeEvaluationState.Close;
				// The goal is passed through, as in FindPath.
				if (isGoalTarget(start, goal, this.pathfindingContext, currentNode.Position, settings))
				{
					// Dist includes any waiting penalties added by the refill rule, so it can
					// exceed the sum of raw leg costs.
					result = currentNode.Dist;
					break;
				}
				this.pathfindingContext.CurrentMovementPoints = currentNode.CurrentMovementPoints;
				bool isDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, currentNode.Position, settings);
				float undockedDistance = 0f;
				if (!isDockable && currentNode.Previous != null)
				{
					PathfindingAStar.Node backtrackNode = currentNode;
					PathfindingAStar.Node previous = currentNode.Previous;
					do
					{
						PathfindingTransitionCost transitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, previous.Position, backtrackNode.Position, settings);
						undockedDistance += transitionCost.Cost;
						backtrackNode = previous;
						previous = backtrackNode.Previous;
					}
					while (backtrackNode != null && previous != null && !this.pathfindingService.IsNodeDockable(this.pathfindingContext, backtrackNode.Position, settings));
				}
				for (int j = 0; j < this.astar.Length; j++)
				{
					PathfindingAStar.Node neighbourNode = this.astar[j];
					if (neighbourNode.Position != currentNode.Position)
					{
						if (neighbourNode.PathfindingRequestId != this.pathfindingRequestId || neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Close)
						{
							PathfindingTransitionCost neighbourTransitionCost = this.pathfindingService.GetTransitionCost(this.pathfindingContext, currentNode.Position, neighbourNode.Position, settings);
							float cost = neighbourTransitionCost.Cost;
							if (!float.IsPositiveInfinity(cost))
							{
								float legCost = cost;
								bool isNeighbourDockable = this.pathfindingService.IsNodeDockable(this.pathfindingContext, neighbourNode.Position, settings);
								float currentMovementPoints = currentNode.CurrentMovementPoints;
								if (!isNeighbourDockable && this.pathfindingContext.CurrentMovementPoints <= legCost)
								{
									legCost += this.pathfindingContext.CurrentMovementPoints;
									currentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
								}
								if (isDockable || this.pathfindingContext.MaximumMovementPoints > undockedDistance)
								{
									if (neighbourNode.PathfindingRequestId < this.pathfindingRequestId)
									{
										neighbourNode.Previous = null;
										neighbourNode.Method = PathfindingTransitionMethod.None;
										neighbourNode.Dist = float.PositiveInfinity;
										neighbourNode.Score = float.PositiveInfinity;
										neighbourNode.PathfindingRequestId = byte.MaxValue;
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.None;
									}
									float tentativeDist = currentNode.Dist + legCost;
									if (neighbourNode.State != PathfindingAStar.Node.NodeEvaluationState.Open || tentativeDist < neighbourNode.Dist)
									{
										neighbourNode.State = PathfindingAStar.Node.NodeEvaluationState.Open;
										neighbourNode.Previous = currentNode;
										neighbourNode.Method = neighbourTransitionCost.Method;
										neighbourNode.Dist = tentativeDist;
										neighbourNode.CurrentMovementPoints = currentMovementPoints - cost;
										if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable)
										{
											neighbourNode.CurrentMovementPoints = this.pathfindingContext.MaximumMovementPoints;
										}
										neighbourNode.Score = neighbourNode.Dist;
										neighbourNode.PathfindingRequestId = this.pathfindingRequestId;
										// Always uses Add, even when the node is already queued,
										// so the heap can hold it more than once; the Close check
										// after removal skips the copies popped later.
										this.openSet.Add(neighbourNode);
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Matches on NodeIndex only; start, context and settings are ignored.
	/// </summary>
	public bool DefaultStopPredicate(NodePosition start, NodePosition goal, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
	{
		return evaluatedPosition.NodeIndex == goal.NodeIndex;
	}
	/// <summary>
	/// Accepts every node, so with this default the range searches report each node that passes
	/// their distance test.
	/// </summary>
	public bool DefaultValidatePredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
	{
		return true;
	}

	/// <summary>
	/// Must run before any search. Stores the service and rebuilds every record from the galaxy's
	/// node count, so records from earlier searches are replaced.
	/// </summary>
	public void Initialize(Galaxy galaxy, IPathfindingService pathfindingService)
	{
		this.pathfindingService = pathfindingService;
		this.astar = new Node[galaxy.GameNodes.Length];
		for (short i = 0; i < (short)this.astar.Length; i += 1)
		{
			// Record i is created with NodePosition(i), which is why searches can look a record up
			// by NodeIndex.
			this.astar[i] = new Node(new NodePosition(i));
		}
		this.initialized = true;
	}
}
