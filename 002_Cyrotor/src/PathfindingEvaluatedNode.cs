/// <summary>
/// Pairs a node position with a float distance for a pathfinding evaluation.
/// </summary>
public struct PathfindingEvaluatedNode
{
	public NodePosition Position;
	public float Distance;
}
