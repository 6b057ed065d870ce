/// <summary>
/// Bundles pathfinding data with an optional start position and a movement-point value, which is -1
/// when none is given. Copy copies the other's path data into this instance's existing object only
/// when the other's data is non-null, and always takes its start position and movement points.
/// </summary>
public class PathfindingRendererData
{
	public PathfindingRendererData()
	{
		this.PathFindingData = new PathfindingData();
		this.StartPosition = null;
		this.MovementPointAtMoveStart = -1f;
	}

	public PathfindingRendererData(PathfindingData data, GalaxyPosition? startPosition = null, float movementPointAtMoveStart = -1f)
	{
		this.PathFindingData = data;
		this.StartPosition = startPosition;
		this.MovementPointAtMoveStart = movementPointAtMoveStart;
	}

	public PathfindingData PathFindingData;

	public GalaxyPosition? StartPosition;

	public float MovementPointAtMoveStart;

	public void Copy(PathfindingRendererData other)
	{
		if (other.PathFindingData != null)
		{
			this.PathFindingData.Copy(other.PathFindingData);
		}
		this.StartPosition = other.StartPosition;
		this.MovementPointAtMoveStart = other.MovementPointAtMoveStart;
	}
}
