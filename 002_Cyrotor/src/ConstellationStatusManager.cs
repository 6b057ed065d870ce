/*
 * Tracks who owns each constellation in the galaxy, holding one ConstellationOwnershipStatus per
 * constellation and handing itself to each status as its client, so statuses reach the galaxy, the
 * minimal colony count and the repositories through this object's explicit interface properties.
 * Services are bound first, then OnGalaxyLoaded either builds fresh statuses with bonuses drawn
 * from the bonus database or reattaches statuses restored by SerializeElements. LoadGame then
 * subscribes to colony and alliance changes and runs a full ownership update. Later colony,
 * alliance-membership and empire-elimination events forward changes to the affected statuses and
 * recompute ownership, for one constellation or for all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class ConstellationStatusManager : GameAncillary, IConstellationOwnershipStatusClient, IConstellationStatusManagementService, IService
{
	/// <summary>
	/// Registry path read in Ignite for the minimal number of colonies used by ownership checks.
	/// </summary>
	private static readonly StaticString MinimalColoniesCountKey = "Gameplay/ConstellationOwnership/MinimalColonyCount";

	/// <summary>
	/// Parallel to galaxy.Constellations by index when built in OnGalaxyLoaded; it is also the
	/// serialized state, so a non-null array at galaxy load means a saved game was restored.
	/// </summary>
	private ConstellationOwnershipStatus[] constellationStatuses;
	private Cyrotor.WeakReference<IEventService> weakEventService;
	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> weakColonizedStarSystemRepository;
	private Cyrotor.WeakReference<IAllianceRepositoryService> weakAllianceRepository;

	private Galaxy galaxy;
	private IDatabase<ConstellationOwnershipBonusDefinition> constellationBonusDb;
	private int minColoniesCount;

	public ConstellationStatusManager()
		: base()
	{
	}

	/// <summary>
	/// Explicit client members give statuses access to the manager's services; the repository
	/// getters return null when the service was never bound or was cleared.
	/// </summary>
	IAllianceRepositoryService IConstellationOwnershipStatusClient.AllianceRepository
	{
		get
		{
			if (weakAllianceRepository != null)
			{
				return weakAllianceRepository.Target;
			}

			return null;
		}
	}

	IColonizedStarSystemRepositoryService IConstellationOwnershipStatusClient.ColonizedStarSystemRepository
	{
		get
		{
			if (weakColonizedStarSystemRepository != null)
			{
				return weakColonizedStarSystemRepository.Target;
			}

			return null;
		}
	}

	IEventService IConstellationOwnershipStatusClient.EventService
	{
		get
		{
			// The event service is expected to exist whenever a status asks for it; the assert
			// flags a missing one, and release builds still get null instead of an exception.
			Game.Assert(weakEventService != null && weakEventService.Target != null);
			return weakEventService != null ? weakEventService.Target : null;
		}
	}

	Galaxy IConstellationOwnershipStatusClient.Galaxy
	{
		get
		{
			return this.galaxy;
		}
	}

	int IConstellationOwnershipStatusClient.MinimalColoniesCount
	{
		get
		{
			return this.minColoniesCount;
		}
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Writes the array on save and replaces it on load, which is what lets OnGalaxyLoaded tell
		// a restored game from a new one.
		this.constellationStatuses = serializer.SerializeElement<ConstellationOwnershipStatus>("ConstellationsStatuses", this.constellationStatuses);
	}

	/// <summary>
	/// Lazily yields the statuses in array order and yields nothing when no statuses exist yet or
	/// after release.
	/// </summary>
	public IEnumerable<IConstellationOwnershipStatus> ConstellationStatuses
	{
		get
		{
			if (this.constellationStatuses != null)
			{
				for (int index = 0; index < this.constellationStatuses.Length; index++)
				{
					yield return this.constellationStatuses[index];
				}
			}
		}
	}

	public override IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield return base.Ignite(serviceContainer);
		// The current field value is the fallback, so a missing registry entry leaves the count
		// unchanged.
		this.minColoniesCount = Runtime.Registry.GetValue(MinimalColoniesCountKey, this.minColoniesCount);
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		// Each BindService call finishes before the next line runs, so the weak references are
		// stored before they are used below.
		yield return base.BindService<IColonizedStarSystemRepositoryService>(
			delegate(Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> weakRef)
				{
					this.weakColonizedStarSystemRepository = weakRef;
				});
		yield return base.BindService<IEventService>(delegate(Cyrotor.WeakReference<IEventService> weakRef)
			{
				this.weakEventService = weakRef;
			});
		// Reads Target directly, relying on the event service having just been bound; the
		// subscription is what lets empire eliminations trigger a full ownership update.
		this.weakEventService.Target.EventRaised += this.EventService_OnEventRaised;

		this.constellationBonusDb = Databases.GetDatabase<ConstellationOwnershipBonusDefinition>(false);

		// Registered last, so other services only find this one after its dependencies and the
		// bonus database are in place.
		serviceContainer.AddService<IConstellationStatusManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IConstellationStatusManagementService>();
		this.weakColonizedStarSystemRepository = null;

		// The handler is detached only while the event service is still alive, since a collected
		// target cannot be reached.
		if (this.weakEventService != null && this.weakEventService.Target != null)
		{
			this.weakEventService.Target.EventRaised -= this.EventService_OnEventRaised;
		}

		this.weakEventService = null;

		this.constellationBonusDb = null;

		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator OnGalaxyLoaded(Galaxy galaxy)
	{
		// For a new game constellationStatuses is still null here and fresh statuses are built;
		// for a restored game each deserialized status is reattached to this client through Load.
		yield return base.OnGalaxyLoaded(galaxy);

		this.galaxy = galaxy;
		Constellation[] constellations = this.galaxy.Constellations;
		if (this.constellationStatuses == null)
		{
			// Returns one entry per constellation, possibly null, so index i pairs constellation i
			// with bonus i.
			ConstellationOwnershipBonusDefinition[] bonusDefinitionArray = this.PickRandomBonuses();
			this.constellationStatuses = new ConstellationOwnershipStatus[constellations.Length];
			for (int i = 0; i < constellations.Length; i++)
			{
				this.constellationStatuses[i] = new ConstellationOwnershipStatus(constellations[i], bonusDefinitionArray[i], this);
			}
		}
		else
		{
			for (int i = 0; i < this.constellationStatuses.Length; i++)
			{
				this.constellationStatuses[i].Load(this);
			}
		}
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		// Colony subscriptions wait until LoadGame so that statuses built in OnGalaxyLoaded exist
		// before any change reaches them.
		if (this.weakColonizedStarSystemRepository != null && this.weakColonizedStarSystemRepository.Target != null)
		{
			IColonizedStarSystemRepositoryService weakColonizedStarSystemRepository = this.weakColonizedStarSystemRepository.Target;
			weakColonizedStarSystemRepository.OnColonizedStarSystemStateChanged += ColonizedStarSystemRepository_OnStateChanged;
			weakColonizedStarSystemRepository.OnColonizedStarSystemCollectionChanged += ColonizedStarSystemRepository_OnCollectionChanged;
		}

		this.weakAllianceRepository = Services.GetServiceWeakRef<IAllianceRepositoryService>();
		if (this.weakAllianceRepository != null && this.weakAllianceRepository.Target != null)
		{
			IAllianceRepositoryService weakAllianceRepository = this.weakAllianceRepository.Target;
			weakAllianceRepository.OnAllianceCollectionChange += AllianceRepository_OnCollectionChanged;
			// Hooks every alliance already present, because the collection-change handler only
			// sees alliances added or removed later.
			foreach(Alliance alliance in weakAllianceRepository)
			{
				this.SetupAlliance(alliance, true);
			}
		}

		// With no constellation given, every status is recomputed once after loading.
		this.UpdateOwnerships();
	}

	public override void PreRelease()
	{
		// Detaches the repository-level handlers added in LoadGame before the base release runs.
		if (this.weakAllianceRepository != null && this.weakAllianceRepository.Target != null)
		{
			IAllianceRepositoryService weakAllianceRepository = this.weakAllianceRepository.Target;
			weakAllianceRepository.OnAllianceCollectionChange -= AllianceRepository_OnCollectionChanged;
		}

		this.weakAllianceRepository = null;

		if (this.weakColonizedStarSystemRepository != null && this.weakColonizedStarSystemRepository.Target != null)
		{
			IColonizedStarSystemRepositoryService weakColonizedStarSystemRepository = this.weakColonizedStarSystemRepository.Target;
			weakColonizedStarSystemRepository.OnColonizedStarSystemStateChanged -= ColonizedStarSystemRepository_OnStateChanged;
			weakColonizedStarSystemRepository.OnColonizedStarSystemCollectionChanged -= ColonizedStarSystemRepository_OnCollectionChanged;
		}

		base.PreRelease();
	}

	protected override void Releasing()
	{
		base.Releasing();

		if (this.constellationStatuses != null)
		{
			for (int index = 0; index < this.constellationStatuses.Length; index++)
			{
				// Each status is disposed and dropped so no status outlives the manager's release.
				this.constellationStatuses[index].Dispose();
				this.constellationStatuses[index] = null;
			}
			this.constellationStatuses = null;
		}
		this.galaxy = null;
	}

	private void RebuildContestants()
	{
		for (int i = 0; i < this.constellationStatuses.Length; i++)
		{
			this.constellationStatuses[i].BuildContestants();
		}
	}

	/// <summary>
	/// A null constellation updates every status; otherwise only statuses whose Constellation
	/// matches are updated. The assert checks that the colonized star system repository is bound
	/// before any update.
	/// </summary>
	private void UpdateOwnerships(Constellation constellation = null)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepository = null;
		if (this.weakColonizedStarSystemRepository != null)
		{
			colonizedStarSystemRepository = this.weakColonizedStarSystemRepository.Target;
		}
		Game.Assert(!(colonizedStarSystemRepository == null));

		for (int i = 0; i < this.constellationStatuses.Length; i++)
		{
			if (constellation == null || constellation == constellationStatuses[i].Constellation)
			{
				this.constellationStatuses[i].Update();
			}
		}
	}

	/// <summary>
	/// Fills one slot per constellation by repeatedly appending every bonus definition to a list,
	/// shuffling it with a random generator seeded from the galaxy seed, and copying entries in
	/// order until all slots are full. With 3 definitions and 5 constellations, the first pass
	/// fills slots 0 to 2; the list keeps its entries, so the second pass shuffles all 6 and fills
	/// slots 3 and 4 from its first two. With no database or no definitions, every slot is null.
	/// </summary>
	private ConstellationOwnershipBonusDefinition[] PickRandomBonuses()
	{
		int constellationCount = galaxy.Constellations.Length;
		ConstellationOwnershipBonusDefinition[] result = new ConstellationOwnershipBonusDefinition[constellationCount];

		ConstellationOwnershipBonusDefinition[] values = this.constellationBonusDb != null ? this.constellationBonusDb.GetValues() : new ConstellationOwnershipBonusDefinition[0];
		if (values.Length == 0)
		{
			Array.Clear(result, 0, result.Length);
			return result;
		}
		List<ConstellationOwnershipBonusDefinition> list = new List<ConstellationOwnershipBonusDefinition>();
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)this.Game.Galaxy.Seed);
		int filledCount = 0;
		int attemptCount = 0;
		while (filledCount < constellationCount && attemptCount < 10)
		{
			list.AddRange(values);
			list.Shuffle(random);
			for (int listIndex = 0; listIndex < list.Count; listIndex++)
			{
				result[filledCount++] = list[listIndex];
				if (filledCount == constellationCount)
				{
					break;
				}
			}
		}
		Game.Assert(attemptCount < 10);
		if (attemptCount == 10)
		{
			Array.Clear(result, 0, result.Length);
		}
		return result;
	}

	/// <summary>
	/// Systems that the constellation does not require for ownership are ignored. When the colony
	/// state flips, for example from Colony to another state, the matching status gets a Remove,
	/// and a flip into Colony gives an Add; the ownership update runs even when the state stays the
	/// same.
	/// </summary>
	private void ColonizedStarSystemRepository_OnStateChanged(object sender, StarSystemStateChangedEventArgs args)
	{
		Constellation constellation = null;
		if (args != null && args.ColonizedStarSystem != null)
		{
			constellation = args.ColonizedStarSystem.Node.Constellation;
			if (!constellation.MustBeColonizedForConstellationOwnership(args.ColonizedStarSystem.Node))
			{
				return;
			}
		}

		// Null args or a missing star system leave constellation null, which falls through to an
		// update of every constellation.
		if (constellation != null)
		{
			for (int i = 0; i < this.constellationStatuses.Length; i++)
			{
				if (constellationStatuses[i].Constellation == constellation)
				{
					bool before = args.OldState == StarSystemState.Colony;
					bool after = args.State == StarSystemState.Colony;
					if (before != after)
					{
						CollectionChangeAction action = (after ? CollectionChangeAction.Add : CollectionChangeAction.Remove);
						this.constellationStatuses[i].NotifyColonyUpdate(args.ColonizedStarSystem, action);
					}
					break;
				}
			}
		}

		this.UpdateOwnerships(constellation);
	}

	private void ColonizedStarSystemRepository_OnCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Constellation constellation = null;
		// An element that is not a ColonizedStarSystem leaves constellation null, so every
		// constellation is updated.
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		if (e.Element != null && colonizedStarSystem != null)
		{
			constellation = colonizedStarSystem.Node.Constellation;
			if (!constellation.MustBeColonizedForConstellationOwnership(colonizedStarSystem.Node))
			{
				return;
			}
		}

		// Only systems currently in Colony state are forwarded; a system added or removed in any
		// other state triggers no notification and no update.
		if (colonizedStarSystem != null && colonizedStarSystem.State != StarSystemState.Colony)
		{
			return;
		}

		if (constellation != null)
		{
			// Unlike the state handler this loop does not stop at the first match, so every status
			// for that constellation is notified with the original collection action.
			for (int i = 0; i < this.constellationStatuses.Length; i++)
			{
				if (constellationStatuses[i].Constellation == constellation)
				{
					this.constellationStatuses[i].NotifyColonyUpdate(colonizedStarSystem, e.Action);
				}
			}
		}

		this.UpdateOwnerships(constellation);
	}

	/// <summary>
	/// Adds or removes this manager's handler on one alliance's empire collection; register is true
	/// for alliances that appear and false for those removed.
	/// </summary>
	private void SetupAlliance(Alliance alliance, bool register)
	{
		if (register)
		{
			alliance.OnEmpireCollectionChange += Alliances_OnCollectionChanged;
		}
		else
		{
			alliance.OnEmpireCollectionChange -= Alliances_OnCollectionChanged;
		}
	}

	private void AllianceRepository_OnCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Alliance alliance = e.Element as Alliance;
		// Refresh carries no single alliance to hook or unhook, so it is skipped.
		if (alliance != null && e.Action != CollectionChangeAction.Refresh)
		{
			this.SetupAlliance(alliance, e.Action == CollectionChangeAction.Add);
		}
	}

	private void Alliances_OnCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		AllianceEmpire allianceEmpire = e.Element as AllianceEmpire;
		// majorEmpire is null when the member empire is not a MajorEmpire, and every status is
		// still notified with that null.
		MajorEmpire majorEmpire = allianceEmpire != null ? allianceEmpire.Empire as MajorEmpire : null;
		Alliance alliance = sender as Alliance;
		if (alliance != null && allianceEmpire != null && e.Action != CollectionChangeAction.Refresh)
		{
			// Membership changes can affect any constellation, so every status is told whether the
			// empire joined (Add) or left the alliance.
			for (int i = 0; i < this.constellationStatuses.Length; i++)
			{
				this.constellationStatuses[i].NotifyAllianceUpdate(alliance, majorEmpire, e.Action == CollectionChangeAction.Add);
			}
		}
	}

	private void EventService_OnEventRaised(object sender, EventRaisedEventArgs args)
	{
		// Only empire eliminations matter here; each one recomputes ownership for all
		// constellations.
		var empireEliminatedEvent = args.RaisedEvent as EventEmpireEliminated;
		if (empireEliminatedEvent != null)
		{
			UpdateOwnerships();
			return;
		}
	}
}
