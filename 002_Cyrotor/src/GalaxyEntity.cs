/*
 * Base view bound to one game entity. Ignite records the entity and marks the view initialized,
 * and Release clears both. When the object is destroyed while still bound, OnDestroy runs Release
 * with OnComponentDestroyed, so subclass cleanup happens even without an explicit release.
 * GetGalaxyEntity finds the view object for an entity by its GUID through the factory service.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public class GalaxyEntity : Cyrotor.Unity.Framework.Behaviour
{
    private bool isInitialized;

    public IGameEntity GameEntity
    {
        get; private set;
    }

    /// <summary>
    /// Returns null when the factory holds no object for the entity's GUID. It also returns null
    /// when the object found carries no GalaxyEntity component.
    /// </summary>
    public static GalaxyEntity GetGalaxyEntity(IGameEntity entity)
    {
        GameObject gameObject;
        IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        if (!galaxyEntityFactoryService.TryGetValue(entity.GUID, out gameObject))
        {
            return null;
        }
        return gameObject.GetComponent<GalaxyEntity>();
    }

    public virtual IEnumerator Ignite(IGameEntity gameEntity)
    {
        this.GameEntity = gameEntity;
        this.isInitialized = true;

        yield break;
    }

    public virtual void Release(GalaxyEntity.UnbindType unbindType)
    {
        this.GameEntity = null;
        this.isInitialized = false;
    }

    protected override void OnDestroy()
    {
        // Prevents a second Release on an object that has already been released.
        if (this.isInitialized)
        {
            this.Release(GalaxyEntity.UnbindType.OnComponentDestroyed);
        }
    }

    protected virtual void OnDrawGizmosSelected()
    {
        // Draws the selection sphere only for the camera with this name.
        if (Camera.current.name == "Default Camera")
        {
            Gizmos.DrawWireSphere(base.transform.position, 0.7f);
        }
    }

    public enum UnbindType
    {
        OnEntityEnd,
        OnComponentDestroyed,
        OnGameQuit
    }
}
