/*
 * Mirrors an IDock's docked game entities as their galaxy-side components. Ignite fills the list
 * from the dock's current entities and subscribes to its change event. After that, Add and Remove
 * notifications dock and undock the matching component, and Release clears the list and
 * unsubscribes. Entities are matched to components by GUID through the galaxy entity factory
 * service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DockingController<T, C> : Cyrotor.Unity.Framework.Behaviour where T : class, IGameEntity where C : GalaxyEntity
{
	protected List<C> dockedGalaxyEntities = new List<C>();

	public IDock<T> Dock { get; private set; }

	/// <summary>
	/// As an iterator, nothing here runs, including the null check, until the caller first advances
	/// it.
	/// </summary>
	public virtual IEnumerator Ignite(IDock<T> dock)
	{
		this.Dock = dock;
		if (this.Dock == null)
		{
			throw new ArgumentNullException("The given dock is null");
		}
		this.InitDockedGalaxyEntities(dock);
		this.Dock.OnDockedEntitiesCollectionChanged += this.Dock_OnDockedEntitiesCollectionChanged;
		yield break;
	}

	public virtual void Release()
	{
		if (this.dockedGalaxyEntities != null)
		{
			this.dockedGalaxyEntities.Clear();
		}
		if (this.Dock != null)
		{
			this.Dock.OnDockedEntitiesCollectionChanged -= this.Dock_OnDockedEntitiesCollectionChanged;
			this.Dock = null;
		}
	}

	public virtual void DockGalaxyEntity(C entity)
	{
		// Duplicates are ignored, so repeated Add notifications leave a single entry.
		if (!this.dockedGalaxyEntities.Contains(entity))
		{
			this.dockedGalaxyEntities.Add(entity);
		}
	}

	public virtual void UndockGalaxyEntity(C entity)
	{
		// Removes one occurrence; undocking an entity that is not docked does nothing.
		this.dockedGalaxyEntities.Remove(entity);
	}

	public virtual C GetFirstDockedGalaxyEntity()
	{
		if (this.dockedGalaxyEntities != null && this.dockedGalaxyEntities.Count > 0)
		{
			return this.dockedGalaxyEntities[0];
		}
		return (C)((object)null);
	}

	protected virtual void InitDockedGalaxyEntities(IDock<T> dock)
	{
		for (int i = 0; i < dock.DockedEntities.Count; i++)
		{
			C galaxyEntityFromEntity = this.GetGalaxyEntityFromEntity(dock.DockedEntities[i]);
			if (galaxyEntityFromEntity != null)
			{
				this.DockGalaxyEntity(galaxyEntityFromEntity);
			}
		}
	}

	protected C GetGalaxyEntityFromEntity(T entity)
	{
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		View.AssertNotNull(galaxyEntityFactoryService);
		GameObject gameObject = null;
		// An entity with no registered GameObject gives null, as does a GameObject without a C
		// component; callers skip both.
		if (!galaxyEntityFactoryService.TryGetValue(entity.GUID, out gameObject))
		{
			return (C)((object)null);
		}
		C component = gameObject.GetComponent<C>();
		return component;
	}

	private void Dock_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs args)
	{
		T entity = args.Element as T;
		if (entity == null)
		{
			return;
		}
		C galaxyEntity = this.GetGalaxyEntityFromEntity(entity);
		if (galaxyEntity == null)
		{
			return;
		}
		// Only Add and Remove are handled; a Refresh action changes nothing.
		if (args.Action == CollectionChangeAction.Add)
		{
			this.DockGalaxyEntity(galaxyEntity);
		}
		else if (args.Action == CollectionChangeAction.Remove)
		{
			this.UndockGalaxyEntity(galaxyEntity);
		}
	}
}
