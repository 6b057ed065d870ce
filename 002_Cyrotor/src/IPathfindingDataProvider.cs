/// <summary>
/// Builds a PathfindingData, as taken by the provider overloads of IPathfindingService.
/// </summary>
public interface IPathfindingDataProvider
{
	PathfindingData GeneratePathfindingData();
}
