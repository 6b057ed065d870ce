/*
 * Service contract that holds IGalaxyEntityWithCulling entities through register and unregister
 * calls and raises a culling update event. It returns visible entities either by a type filter or
 * by a predicate.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGalaxyEntityCullingService : IService
{
    event EventHandler<GalaxyEntityCullingUpdateEventArgs> GalaxyEntityCullingUpdate;

    void Register(IGalaxyEntityWithCulling galaxyEntity);

    void Unregister(IGalaxyEntityWithCulling galaxyEntity);

    /// <summary>
    /// T only constrains the call, because the out list is typed as IGalaxyEntityWithCulling, so
    /// callers must cast items to T themselves.
    /// </summary>
    bool TryGetVisibleEntities<T>(out List<IGalaxyEntityWithCulling> collection) where T : IGalaxyEntityWithCulling;

    IEnumerable<IGalaxyEntityWithCulling> EnumerateVisibleEntitiesNotOptimized(Predicate<IGalaxyEntityWithCulling> predicate);
}
