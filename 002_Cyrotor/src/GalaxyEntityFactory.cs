/*
 * Creates, tracks and destroys one GameObject per game entity held by the entity repository.
 * BindServices waits for the repository, mapping and culling services before registering this
 * object as IGalaxyEntityFactoryService. Load instantiates every existing entity, then subscribes
 * to repository changes, so later Add and Remove events start or end instances. Each instance is
 * built by the mapping service, ignited, parented under this object, stored by GUID and registered
 * for culling.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalaxyEntityFactory : GalaxyViewTechniqueAncillary, IGalaxyEntityFactoryService, IService
{
	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;
	private Cyrotor.WeakReference<IGalaxyEntityMappingService> galaxyEntityMapping;
	private Cyrotor.WeakReference<IGalaxyEntityCullingService> galaxyEntityCulling;
	/// <summary>
	/// Instances keyed by entity GUID; entries come from finished instantiations or from Register.
	/// </summary>
	private Dictionary<ulong, GameObject> galaxyEntities = new Dictionary<ulong, GameObject>();
	/// <summary>
	/// GUIDs whose Ignite is under way; a Remove event erases the GUID here to cancel that
	/// instance.
	/// </summary>
	private HashSet<ulong> ignitingEntities = new HashSet<ulong>();

	public int Count
	{
		get;
		private set;
	}

    /// <summary>
    /// Uses the dictionary indexer, so an unknown GUID throws KeyNotFoundException.
    /// </summary>
    public GameObject this[ulong guid]
	{
		get
		{
			return this.galaxyEntities[guid];
		}
	}

	/// <summary>
	/// The three dependencies are bound one after another, and the factory registers itself only
	/// after all three yields.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		base.SetLastError(0, "Waiting for dependencies.");

		yield return base.BindService<IGameEntityRepositoryService>(delegate(Cyrotor.WeakReference<IGameEntityRepositoryService> service)
		{
			this.gameEntityRepository = service;
		});

		yield return base.BindService<IGalaxyEntityMappingService>(delegate(Cyrotor.WeakReference<IGalaxyEntityMappingService> service)
		{
			this.galaxyEntityMapping = service;
		});

		yield return base.BindService<IGalaxyEntityCullingService>(delegate(Cyrotor.WeakReference<IGalaxyEntityCullingService> service)
		{
			this.galaxyEntityCulling = service;
		});

		serviceContainer.AddService(typeof(IGalaxyEntityFactoryService), this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);

		if (base.ServiceContainer != null)
		{
			base.ServiceContainer.RemoveService<IGalaxyEntityFactoryService>();
		}
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		
		// Existing entities are instantiated one at a time before the change event is subscribed.
		if (this.gameEntityRepository.Target.Count > 0)
		{
			foreach (KeyValuePair<ulong, IGameEntity> kvp in (IEnumerable<KeyValuePair<ulong, IGameEntity>>)this.gameEntityRepository.Target)
			{
                yield return InstanciateWorldEntity(kvp.Value);
			}
		}

		this.gameEntityRepository.Target.GameEntityRepositoryChange += this.GameEntityRepository_GameEntityRepositoryChange;
	}

	/// <summary>
	/// Releases every instance that has a GalaxyEntity component with OnGameQuit before destroying
	/// any. An exception while destroying one is logged and the loop goes on to the rest.
	/// </summary>
	public override void Unload()
	{
		if (this.gameEntityRepository != null && this.gameEntityRepository.IsAlive)
		{
			this.gameEntityRepository.Target.GameEntityRepositoryChange -= this.GameEntityRepository_GameEntityRepositoryChange;
			this.gameEntityRepository = null;
		}

		foreach (KeyValuePair<ulong, GameObject> kvp in this.galaxyEntities)
		{
			GameObject gameObject = this.galaxyEntities[kvp.Key];
			GalaxyEntity galaxyEntity = gameObject.GetComponent<GalaxyEntity>();
			if (galaxyEntity != null)
			{
				galaxyEntity.Release(GalaxyEntity.UnbindType.OnGameQuit);
			}
		}
		foreach (KeyValuePair<ulong, GameObject> kvp in this.galaxyEntities)
		{
			try
			{
				UnityEngine.Object.Destroy(this.galaxyEntities[kvp.Key]);
			}
			catch (System.Exception ex)
			{
				Diagnostics.LogError("Exception while destroying gameEntity. E = {0}", new object[]
				{
					ex.ToString()
				});
			}
		}
		this.galaxyEntities.Clear();
		this.gameEntityRepository = null;
		this.galaxyEntityMapping = null;
		this.galaxyEntityCulling = null;
	}

	public bool Contains(ulong guid)
	{
		return this.galaxyEntities.ContainsKey(guid);
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.galaxyEntities.ContainsKey((ulong)guid);
	}

	public bool TryGetValue(GameEntityGUID guid, out GameObject gameObject)
	{
		return this.galaxyEntities.TryGetValue((ulong)guid, out gameObject);
	}

	public IEnumerable<GameObject> Enumerate()
	{
		foreach (KeyValuePair<ulong, GameObject> kvp in this.galaxyEntities)
		{
			yield return kvp.Value;
		}
	}

	/// <summary>
	/// Dictionary.Add throws ArgumentException if the GUID is already stored, including by a
	/// finished instantiation.
	/// </summary>
	public void Register(GameEntityGUID guid, GameObject gameObject)
    {
        galaxyEntities.Add((ulong)guid, gameObject);
    }

    /// <summary>
    /// Looks the entity up in the repository and logs a warning instead of instantiating when the
    /// lookup gives null.
    /// </summary>
    private IEnumerator InstanciateWorldEntity(ulong gameEntityGuid)
    {
        IGameEntity gameEntity = this.gameEntityRepository.Target[(GameEntityGUID)gameEntityGuid];
        if (gameEntity != null)
        {
            yield return InstanciateWorldEntity(gameEntity);
        }
        else
        {
            Diagnostics.LogWarning("Cannot generate a world entity from a empty game entity.");
        }
    }

    /// <summary>
    /// Adds the GUID to ignitingEntities before Ignite and checks for it afterwards. If Remove
    /// finds nothing there, the entity left the repository during Ignite, so the new object is
    /// released and destroyed instead of stored.
    /// </summary>
    private IEnumerator InstanciateWorldEntity(IGameEntity gameEntity)
    {
        if (gameEntity == null)
        {
            Diagnostics.LogWarning("Cannot generate a world entity from a empty game entity.");
            yield break;
        }

        // A null result from the mapping service means nothing is created or recorded.
        GameObject galaxyEntityGameObject = this.galaxyEntityMapping.Target.Instantiate(gameEntity, null, null);
        if (galaxyEntityGameObject == null)
        {
            yield break;
        }

        galaxyEntityGameObject.transform.position = Vector3.zero;

        GalaxyEntity galaxyEntity = galaxyEntityGameObject.GetComponent<GalaxyEntity>();
        ulong guid = (ulong)gameEntity.GUID;
        this.ignitingEntities.Add(guid);
        if (galaxyEntity != null)
        {
            yield return galaxyEntity.Ignite(gameEntity);
        }

        if (!this.ignitingEntities.Remove(guid))
        {
            if (galaxyEntity != null)
            {
                galaxyEntity.Release(GalaxyEntity.UnbindType.OnEntityEnd);
            }
            UnityEngine.Object.DestroyImmediate(galaxyEntityGameObject);
            yield break;
        }

        // Only unparented objects are moved under the factory; passing true keeps their world
        // position.
        if (galaxyEntityGameObject.transform.parent == null)
        {
            galaxyEntityGameObject.transform.SetParent(base.transform, true);
        }

        galaxyEntities.Add((ulong)gameEntity.GUID, galaxyEntityGameObject);

		// Culling registration is skipped when the culling service is gone or the component does
		// not implement IGalaxyEntityWithCulling.
		if (this.galaxyEntityCulling.IsAlive)
		{
			IGalaxyEntityWithCulling entityWithCulling = galaxyEntity as IGalaxyEntityWithCulling;
			if (entityWithCulling != null)
			{
				this.galaxyEntityCulling.Target.Register(entityWithCulling);
			}
		}
    }

    /// <summary>
    /// Releases with OnEntityEnd and unregisters from culling before removing the entry and
    /// destroying the object immediately; unknown GUIDs are ignored.
    /// </summary>
    private void DestroyGalaxyEntity(ulong gameEntityGuid)
    {
        if (this.galaxyEntities.ContainsKey(gameEntityGuid))
        {
            GameObject gameObject = this.galaxyEntities[gameEntityGuid];
            GalaxyEntity galaxyEntity = gameObject.GetComponent<GalaxyEntity>();
            if (galaxyEntity != null)
            {
                galaxyEntity.Release(GalaxyEntity.UnbindType.OnEntityEnd);

				if (this.galaxyEntityCulling.IsAlive && galaxyEntity is IGalaxyEntityWithCulling)
				{
					IGalaxyEntityWithCulling entityWithCulling = galaxyEntity as IGalaxyEntityWithCulling;
					this.galaxyEntityCulling.Target.Unregister(entityWithCulling);
				}
			}
            
            this.galaxyEntities.Remove(gameEntityGuid);
            UnityEngine.Object.DestroyImmediate(gameObject.gameObject);
        }
    }

    private void GameEntityRepository_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        // Add events run the instantiation as a coroutine whose exceptions go to the logging
        // callback.
        if (e.Action == GameEntityRepositoryChangeAction.Add)
        {
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.InstanciateWorldEntity(e.GameEntityGuid), new EventHandler<CoroutineExceptionEventArgs>(this.InstanciateWorldEntity_ExceptionCallback));
        }
		else if (e.Action == GameEntityRepositoryChangeAction.Remove)
        {
            // An entity whose Ignite is still running is not yet in galaxyEntities, so a Remove
            // arriving at that point marks it to be destroyed once Ignite finishes.
            if (this.galaxyEntities.ContainsKey(e.GameEntityGuid))
            {
                this.DestroyGalaxyEntity(e.GameEntityGuid);
            }
            else
            {
                this.ignitingEntities.Remove(e.GameEntityGuid);
            }
        }
    }

    private void InstanciateWorldEntity_ExceptionCallback(object sender, CoroutineExceptionEventArgs e)
    {
        Diagnostics.LogError("An exception has occured while initializing a world entity: {0}", new object[]
        {
            e.Exception.ToString()
        });
    }
}
