/*
 * Service that renders a movement's galaxy path, optionally with override renderer data. It can
 * clear path data on its own or just before rendering.
 */
using Cyrotor.Unity.Framework;

public interface IPathRendererService : IService
{
	void RenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData = null);

	void ClearPathDataAndRenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData = null);

	void ClearPathData();
}
