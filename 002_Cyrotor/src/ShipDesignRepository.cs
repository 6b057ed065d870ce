/*
 * Keeps the list of ship designs, mirrors each one into the game entity repository, and raises a
 * change event whenever a design is added or removed. The static ShipDesign.NextModel counter is
 * saved as an attribute and the list as elements. Load runs after deserialization: it calls Load
 * on each design and registers any GUID the entity repository does not yet hold, so BindServices
 * must already have set the weak reference. A design with a usage count of at most one is disposed
 * and unregistered once a newer revision of the same Model is in the list, checked after LoadGame,
 * after every Register, and when a usage count drops.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

public class ShipDesignRepository : GameAncillary, IShipDesignRepositoryService, IService, IRepositoryService<ShipDesign>, IEnumerable<ShipDesign>, IEnumerable
{
	/// <summary>
	/// Locked during serialization, GetVisibleDesigns, Register, Unregister and Releasing;
	/// GetValues, TryGetValue by name and the enumerators read it without the lock.
	/// </summary>
	private List<ShipDesign> shipDesigns = new List<ShipDesign>();

	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

	public ShipDesignRepository()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// NextModel is static, so loading a save resets the counter shared by every ShipDesign,
		// not just state on this instance.
		ShipDesign.NextModel = serializer.SerializeAttribute<uint>("NextModel", ShipDesign.NextModel);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		lock (this.shipDesigns)
		{
			serializer.SerializeElement<ShipDesign>("ShipDesigns", this.shipDesigns, "ShipDesign");
		}
	}

	public event EventHandler<ShipDesignRepositoryChangeEventArgs> ShipDesignRepositoryChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// Only a weak reference is kept; TryGetValue, Register and Unregister test IsAlive before
		// use, while Load reads Target directly.
		yield return base.BindService<IGameEntityRepositoryService>((Cyrotor.WeakReference<IGameEntityRepositoryService> service) => this.gameEntityRepositoryService = service);
		serviceContainer.AddService<IShipDesignRepositoryService>(this);
	}

	public override IEnumerator Load(Archive archive)
	{
		yield return base.Load(archive);
		int i = 0;
		using (IEnumerator<ShipDesign> shipDesignEnumerator = this.GetEnumerator())
		{
			while (shipDesignEnumerator.MoveNext())
			{
				ShipDesign shipDesign = shipDesignEnumerator.Current;
				shipDesign.Load();
				// Designs whose GUID is already known are skipped, so only newly loaded designs
				// raise Add events.
				if (!this.gameEntityRepositoryService.Target.Contains(shipDesign.GUID))
				{
                    this.gameEntityRepositoryService.Target.Register(shipDesign);
					this.OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction.Add, shipDesign);
				}
				i++;
				// Yields a frame after every 100 designs; with 250 designs it yields at the 100th
				// and 200th, then finishes.
				if (i % 100 == 0)
				{
					yield return null;
				}
			}
		}
		yield break;
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		// Runs only once the whole game has loaded, so usage counts are in place before any older
		// revision is discarded.
		this.DisposeUnusedShipDesignsIFN();
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IShipDesignRepositoryService>();
	}

	public ReadOnlyCollection<ShipDesign> GetValues()
	{
		// A read-only wrapper over the live list, so later Register or Unregister calls show
		// through it.
		return this.shipDesigns.AsReadOnly();
	}

	public List<IConstructible> GetVisibleDesigns()
	{
		List<IConstructible> result;
		lock (this.shipDesigns)
		{
			// The filtered list is built under the lock, so the caller gets a snapshot that later
			// changes to the repository do not touch.
			List<IConstructible> visibleDesigns = (from x in this.shipDesigns.Cast<IConstructible>()
			where !x.Hidden
			select x).ToList<IConstructible>();
			result = visibleDesigns;
		}
		return result;
	}

	public bool TryGetValue(GameEntityGUID guid, out ShipDesign shipDesign)
	{
		shipDesign = null;
		// Lookup goes through the entity repository rather than the local list, so it fails when
		// that service is gone and finds any ShipDesign registered there.
		if (!this.gameEntityRepositoryService.IsAlive)
		{
			return false;
		}
		IGameEntity gameEntity = null;
		if (this.gameEntityRepositoryService.Target.TryGetValue(guid, out gameEntity) && gameEntity is ShipDesign)
		{
			shipDesign = (gameEntity as ShipDesign);
			return true;
		}
		return false;
	}

	public bool TryGetValue(StaticString designName, out ShipDesign shipDesign)
	{
		shipDesign = null;
		if (!this.gameEntityRepositoryService.IsAlive)
		{
			return false;
		}
		// Linear scan returning the first match on DefaultName; with duplicate names the
		// earlier-registered design wins.
		foreach (ShipDesign candidate in this.shipDesigns)
		{
			if (candidate.DefaultName == designName)
			{
				shipDesign = candidate;
				return true;
			}
		}
		return false;
	}

	public void Register(ShipDesign instance)
	{
		lock (this.shipDesigns)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}
			// An instance already listed is not added again and raises no event.
			if (!this.shipDesigns.Contains(instance))
			{
				this.shipDesigns.Add(instance);
				if (this.gameEntityRepositoryService.IsAlive)
				{
                    this.gameEntityRepositoryService.Target.Register(instance);
				}
				this.OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction.Add, instance);
			}
			// Runs on every call, even for an instance already listed. The lock is re-entrant, so
			// the nested Unregister calls can take it again.
			this.DisposeObsoleteUnusedShipDesignsIFN(instance);
		}
	}

	public void Unregister(ShipDesign instance)
	{
		lock (this.shipDesigns)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}
			// Remove returns false for an unknown instance, so nothing is unregistered and no
			// event is raised.
			if (this.shipDesigns.Remove(instance))
			{
				if (this.gameEntityRepositoryService.IsAlive)
				{
                    this.gameEntityRepositoryService.Target.Unregister(instance);
				}
				this.OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction.Remove, instance);
			}
		}
	}

	public IEnumerator<ShipDesign> GetEnumerator()
	{
		return this.shipDesigns.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.shipDesigns.GetEnumerator();
	}

	public void NotifyShipDesignUsageCountDecreased(ShipDesign shipDesign)
	{
		this.DisposeUnusedShipDesignIFN(shipDesign);
	}

	protected override void Releasing()
	{
		lock (this.shipDesigns)
		{
			base.Releasing();
			// Designs still present at release trigger a warning, are disposed last to first, and
			// the list is then cleared.
			if (this.shipDesigns != null && this.shipDesigns.Count > 0)
			{
				Game.LogWarning("{0} ShipDesigns have not been disposed before ShipDesignRepository.Release().", new object[]
				{
					this.shipDesigns.Count
				});
				for (int i = this.shipDesigns.Count - 1; i >= 0; i--)
				{
					this.shipDesigns[i].Dispose();
				}
				this.shipDesigns.Clear();
			}
		}
	}

	private void OnShipDesignRepositoryChange(ShipDesignRepositoryChangeAction action, ShipDesign shipDesign)
	{
		if (this.ShipDesignRepositoryChange != null)
		{
			this.ShipDesignRepositoryChange(this, new ShipDesignRepositoryChangeEventArgs(action, shipDesign));
		}
	}

	private void DisposeUnusedShipDesignIFN(ShipDesign shipDesign)
	{
		// Designs used more than once are kept. Otherwise the whole list is searched: Model 4
		// revision 2 with usage 1 is disposed if Model 4 revision 3 is listed.
		if (shipDesign.UsageCount > 1)
		{
			return;
		}
		bool hasNewerRevision = false;
		for (int i = this.shipDesigns.Count - 1; i >= 0; i--)
		{
			ShipDesign otherDesign = this.shipDesigns[i];
			if (otherDesign.Model == shipDesign.Model && otherDesign.Revision > shipDesign.Revision)
			{
				hasNewerRevision = true;
				break;
			}
		}
		if (!hasNewerRevision)
		{
			return;
		}
		shipDesign.Dispose();
		this.Unregister(shipDesign);
	}

	private void DisposeObsoleteUnusedShipDesignsIFN(ShipDesign mostRecent)
	{
		int disposedCount = 0;
		StringBuilder stringBuilder = new StringBuilder();
		// Walks backward so that removing index i through Unregister shifts only entries already
		// visited. The mostRecent instance never matches itself, since its Revision is not less
		// than its own.
		for (int i = this.shipDesigns.Count - 1; i >= 0; i--)
		{
			ShipDesign shipDesign = this.shipDesigns[i];
			if (shipDesign.UsageCount <= 1)
			{
				if (shipDesign.Model == mostRecent.Model && shipDesign.Revision < mostRecent.Revision)
				{
					shipDesign.Dispose();
					this.Unregister(shipDesign);
					disposedCount++;
					if (disposedCount > 1)
					{
						stringBuilder.AppendFormat(", {0} #{1} ({2})", shipDesign.LocalizedName, shipDesign.Revision, shipDesign.GUID);
					}
					else
					{
						stringBuilder.AppendFormat("{0} #{1} ({2})", shipDesign.LocalizedName, shipDesign.Revision, shipDesign.GUID);
					}
				}
			}
		}
		if (disposedCount > 0)
		{
			Game.Log("[Optim] Disposed {0} obsolete ship designs: {1}", new object[]
			{
				disposedCount,
				stringBuilder
			});
		}
	}

	private void DisposeUnusedShipDesignsIFN()
	{
		int disposedCount = 0;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = this.shipDesigns.Count - 1; i >= 0; i--)
		{
			ShipDesign shipDesign = this.shipDesigns[i];
			if (shipDesign.UsageCount <= 1)
			{
				bool hasNewerRevision = false;
				// Only entries after index i are compared, so a design is disposed only when a
				// newer revision of its Model sits later in the list.
				for (int j = this.shipDesigns.Count - 1; j > i; j--)
				{
					ShipDesign otherDesign = this.shipDesigns[j];
					if (otherDesign.Model == shipDesign.Model && otherDesign.Revision > shipDesign.Revision)
					{
						hasNewerRevision = true;
						break;
					}
				}
				if (hasNewerRevision)
				{
					shipDesign.Dispose();
					this.Unregister(shipDesign);
					disposedCount++;
					if (disposedCount > 1)
					{
						stringBuilder.AppendFormat(", {0} #{1} ({2})", shipDesign.LocalizedName, shipDesign.Revision, shipDesign.GUID);
					}
					else
					{
						stringBuilder.AppendFormat("{0} #{1} ({2})", shipDesign.LocalizedName, shipDesign.Revision, shipDesign.GUID);
					}
				}
			}
		}
		if (disposedCount > 0)
		{
			Game.LogWarning("[Optim] Disposed {0} obsolete ship designs: {1}", new object[]
			{
				disposedCount,
				stringBuilder
			});
		}
	}
}
