/*
 * Declares a graphics service that reports its renderer context index and returns its
 * InstanciedMeshHolders.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

public interface IInstancingRendererService : IGraphicsService, IService
{
    int RendererContextIndex { get; }

    InstanciedMeshHolders GetInstanciedMeshHolders();
}
