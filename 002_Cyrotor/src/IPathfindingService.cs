/*
 * Service that answers graph queries between node positions: exploring nodes within a maximum
 * distance, finding paths and their costs, transition costs, and passable or dockable tests on a
 * node. Each query takes PathfindingRequestSettings. Several queries come in two overloads, one
 * taking a prebuilt PathfindingData and one taking an IPathfindingDataProvider that generates it.
 */
using Cyrotor.Unity.Framework;

public interface IPathfindingService : IService
{
	PathfindingEvaluatedNode[] Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, PathfindingRequestSettings settings);

	/// <summary>
	/// List overload of Explore, which writes into a result list passed in by the caller instead of
	/// returning a new array.
	/// </summary>
	void Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, System.Collections.Generic.List<PathfindingEvaluatedNode> result, PathfindingRequestSettings settings);

	/// <summary>
	/// Returns only a yes or no answer, with no nodes or path handed back.
	/// </summary>
	bool CanFindValidDestination(PathfindingData pathfindingData, NodePosition start, float maximumDistance, PathfindingRequestSettings settings);

	bool CanFindValidPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	GalaxyPath FindPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	/// <summary>
	/// Same search as the overload above, but it takes a provider, so the caller does not have to
	/// build the PathfindingData first.
	/// </summary>
	GalaxyPath FindPath(IPathfindingDataProvider pathfindingDataProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	/// <summary>
	/// Returns a float cost rather than the GalaxyPath that FindPath returns for the same start and
	/// goal.
	/// </summary>
	float FindPathCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	PathfindingTransitionCost GetTransitionCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	PathfindingTransitionCost GetTransitionCost(IPathfindingDataProvider pathfindingContextProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	/// <summary>
	/// The only query here that takes neither data nor settings; it is given just the path.
	/// </summary>
	bool IsGalaxyPathValid(GalaxyPath galaxyPath);

	bool IsNodeDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings);

	bool IsNodeDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings);

	bool IsNodePassable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings);

	bool IsNodePassable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings);

	/// <summary>
	/// Combined passable and dockable test, offered in data and provider overloads like the
	/// separate checks above.
	/// </summary>
	bool IsNodePassableAndDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings);

	bool IsNodePassableAndDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings);
}
