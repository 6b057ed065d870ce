/*
 * Returns a GalaxyEntity of the caller-chosen subtype T for a given NodePosition.
 */
using Cyrotor.Unity.Framework;

public interface IGalaxyPositioningService : IService
{
    T GetGalaxyEntity<T>(NodePosition position) where T : GalaxyEntity;
}
