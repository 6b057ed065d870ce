/*
 * Keeps one name-keyed lookup of everything that can be built, merging the ship designs from the
 * ship design repository with the ConstructibleElement database and following later design
 * additions and removals. It is filled in BindServices, which waits until the ship design service
 * exists, and every change is announced through ConstructibleRepositoryChange, starting with a
 * Refresh once the initial fill is done.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class ConstructibleRepository : GameAncillary, IConstructibleRepositoryService, IService
{
	/// <summary>
	/// Created only in BindServices, so lookups and registration need that step to have run first.
	/// </summary>
	private Dictionary<StaticString, IConstructible> constructibles;

	private Cyrotor.WeakReference<IShipDesignRepositoryService> shipDesignRepositoryService;

	public event CollectionChangeEventHandler ConstructibleRepositoryChange;

	public ConstructibleRepository() : base()
	{
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices();
		// Polls once per frame until the ship design service is registered, since the designs are
		// needed for the initial fill.
		while (Services.GetService<IShipDesignRepositoryService>() == null)
		{
			yield return null;
		}

		this.shipDesignRepositoryService = Services.GetServiceWeakRef<IShipDesignRepositoryService>();
		this.constructibles = new Dictionary<StaticString, IConstructible>();
		foreach(ShipDesign design in this.shipDesignRepositoryService.Target.GetValues())
		{
			this.constructibles.Add(design.Name, design);
		}

		IDatabase<ConstructibleElement> constructibleElementsDatabase = Databases.GetDatabase<ConstructibleElement>(false);
		foreach(ConstructibleElement constructibleElement in constructibleElementsDatabase.GetValues())
		{
			// The indexer overwrites, so a database element with the same name as a ship design
			// replaces that design in the lookup.
			this.constructibles[constructibleElement.Name] = constructibleElement;
		}

		// Refresh with a null element tells listeners to reread the whole collection rather than
		// apply one change.
		this.NotifyConstructibleRepositoryChange(CollectionChangeAction.Refresh, null);
		this.shipDesignRepositoryService.Target.ShipDesignRepositoryChange += IShipDesignRepositoryService_ShipDesignRepositoryChange;
		serviceContainer.AddService<IConstructibleRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		// Unsubscribes only while the design service is still alive, since a collected target
		// cannot be reached.
		if (this.shipDesignRepositoryService.IsAlive)
		{
			this.shipDesignRepositoryService.Target.ShipDesignRepositoryChange -= IShipDesignRepositoryService_ShipDesignRepositoryChange;
		}
		serviceContainer.RemoveService<IConstructibleRepositoryService>();
	}

	public bool TryGetValue(StaticString name, out IConstructible constructible)
	{
		return this.constructibles.TryGetValue(name, out constructible);
	}

	public void Register(IConstructible constructible)
	{
		if (constructible == null)
		{
			throw new ArgumentNullException("constructible");
		}
		// Names must be unique: a duplicate is logged and ignored, and no event is raised.
		if (!this.constructibles.ContainsKey(constructible.Name))
		{
			this.constructibles.Add(constructible.Name, constructible);
			this.NotifyConstructibleRepositoryChange(CollectionChangeAction.Add, constructible);
		}
		else
		{
			Game.LogWarning("A constructible is already registered with name '{0}'", new object[]
			{
				constructible.Name
			});
		}
	}

	public void Unregister(IConstructible constructible)
	{
		if (constructible == null)
		{
			throw new ArgumentNullException("constructible");
		}
		// Removal is by name, so whatever entry holds that name is removed; an unknown name does
		// nothing and raises no event.
		if (this.constructibles.ContainsKey(constructible.Name))
		{
			this.constructibles.Remove(constructible.Name);
			this.NotifyConstructibleRepositoryChange(CollectionChangeAction.Remove, constructible);
		}
	}

	public IEnumerable<IConstructible> GetValues()
	{
		return this.constructibles.Values.AsEnumerable<IConstructible>();
	}

	/// <summary>
	/// Lazily yields only the values whose runtime type is or derives from TFilter, walking the
	/// dictionary on each enumeration.
	/// </summary>
	public IEnumerable<IConstructible> GetValues<TFilter>()
	{
		foreach (IConstructible constructible   in this.constructibles.Values)
		{			
			if(constructible is TFilter)
			{ 
				yield return constructible;
			}
		}
	}

	private void NotifyConstructibleRepositoryChange(CollectionChangeAction action, IConstructible constructible)
	{
		if (this.ConstructibleRepositoryChange != null)
		{
			this.ConstructibleRepositoryChange(this, new CollectionChangeEventArgs(action, constructible));
		}
	}

	private void IShipDesignRepositoryService_ShipDesignRepositoryChange(object sender, ShipDesignRepositoryChangeEventArgs e)
	{
		// Keeps the lookup in step with the design repository; actions other than Add and Remove
		// are ignored. Dictionary.Add throws if the name is already present, which the assert
		// flags first.
		switch (e.Action)
		{
			case ShipDesignRepositoryChangeAction.Add:
				Game.Assert(!this.constructibles.ContainsKey(e.ShipDesign.Name));
				this.constructibles.Add(e.ShipDesign.Name, e.ShipDesign);
				this.NotifyConstructibleRepositoryChange(CollectionChangeAction.Add, e.ShipDesign);
				break;
			case ShipDesignRepositoryChangeAction.Remove:
				Game.Assert(this.constructibles.ContainsKey(e.ShipDesign.Name));
				this.constructibles.Remove(e.ShipDesign.Name);
				this.NotifyConstructibleRepositoryChange(CollectionChangeAction.Remove, e.ShipDesign);
				break;
		}
	}
}
