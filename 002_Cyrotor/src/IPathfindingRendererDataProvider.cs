/// <summary>
/// Generates the PathfindingRendererData that IPathRendererService accepts as an optional override.
/// </summary>
public interface IPathfindingRendererDataProvider
{
	PathfindingRendererData GeneratePathfindingRendererData();
}
