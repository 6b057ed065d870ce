/*
 * Keeps the game's encounters in a dictionary keyed by GUID and mirrors each registration into the
 * game-entity repository while that service is alive. It raises a change event for each add and
 * remove and a separate event after a bulk clear. BindServices waits one step at a time for the
 * game-entity repository to appear, holds it weakly, and then publishes itself as
 * IEncounterRepositoryService. ClearEncounters disposes finished encounters up to a given turn,
 * and Releasing disposes everything that is left.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class EncounterRepository : GameAncillary, IEncounterRepositoryService, IService, IRepositoryService<Encounter>, IEnumerable<Encounter>, IEnumerable
{
	#region Events

	public event EventHandler<EncounterRepositoryChangeEventArgs> EncounterRepositoryChange;
	public event EventHandler<EventArgs> EncounterRepositoryCleared;

	#endregion

	#region Private Variables

	/// <summary>
	/// Held as a weak reference, so each use checks IsAlive and skips the mirror call when the
	/// service is gone.
	/// </summary>
	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

	private Dictionary<GameEntityGUID, Encounter> encountersByGUID = new Dictionary<GameEntityGUID, Encounter>();

	/// <summary>
	/// Scratch list for ClearEncounters. GUIDs are gathered while the dictionary is enumerated and
	/// removed afterwards, because removing entries from a Dictionary during enumeration throws. It
	/// is cleared after each use.
	/// </summary>
	private List<GameEntityGUID> encountersToRemove = new List<GameEntityGUID>();

	#endregion

	#region Public Properties

	public IEnumerable<Encounter> Encounters { get { return this.encountersByGUID.Values; } }

	#endregion

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		// Yields once per pass until the service is registered, so binding finishes only after the
		// repository exists and the weak reference below has a target.
		while (Services.GetService<IGameEntityRepositoryService>() == null)
			yield return null;

		this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		serviceContainer.AddService<IEncounterRepositoryService>(this);

	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IEncounterRepositoryService>();
	}

	public bool TryGetValue(GameEntityGUID guid, out Encounter encounter)
	{
		encounter = null;
		if (this.encountersByGUID.TryGetValue(guid, out encounter))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Removes each Finished encounter whose GameTurn is at most gameTurn: with gameTurn 5,
	/// finished encounters from turns 3 and 5 go, while one from turn 6 or one not yet finished
	/// stays. The Cleared event is raised once even if nothing was removed, and no per-encounter
	/// Remove events are raised.
	/// </summary>
	public void ClearEncounters(int gameTurn)
	{
		foreach (Encounter encounter in this.encountersByGUID.Values)
		{
			if (encounter.GameTurn > gameTurn || encounter.State != EncounterState.Finished) continue;
			
			// We keep the galaxy encounter to keep the instance alive for now because the Galaxy Encounter will destroy it's Turnkey at a later Turn.
			if (GalaxyEncounter.CurrentManualGalaxyEncounter != null && GalaxyEncounter.CurrentManualGalaxyEncounter.Encounter == encounter) continue;

			if (this.gameEntityRepositoryService.IsAlive)
				this.gameEntityRepositoryService.Target.Unregister(encounter.GUID);
			// Only the GUID is queued here; the dictionary entry is removed in the loop after
			// enumeration ends.
			this.encountersToRemove.Add(encounter.GUID);
			encounter.Dispose();
		}

		for (int index = 0; index < this.encountersToRemove.Count; index++)
		{
			this.encountersByGUID.Remove(this.encountersToRemove[index]);
		}
		
		this.encountersToRemove.Clear();
		this.OnEncounterRepositoryCleared();
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate GUID before the entity repository or any listener is
	/// told.
	/// </summary>
	public void Register(Encounter instance)
	{
		if (instance == null) throw new ArgumentNullException("instance");
		this.encountersByGUID.Add(instance.GUID, instance);
		if (this.gameEntityRepositoryService.IsAlive)
			this.gameEntityRepositoryService.Target.Register(instance);
		this.OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Add, instance.GUID);
	}

	public void Unregister(Encounter instance)
	{
		if (instance == null) throw new ArgumentNullException("instance");
		// Only an encounter actually found in the dictionary is passed on and announced, so a
		// second call for the same instance does nothing.
		if (this.encountersByGUID.Remove(instance.GUID))
		{
			if (this.gameEntityRepositoryService.IsAlive)
				this.gameEntityRepositoryService.Target.Unregister(instance);
			this.OnEncounterRepositoryChange(EncounterRepositoryChangeAction.Remove, instance.GUID);
		}
	}

	public IEnumerator<Encounter> GetEnumerator()
	{
		return this.encountersByGUID.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.encountersByGUID.Values.GetEnumerator();
	}

	/// <summary>
	/// Disposes every remaining non-null encounter and empties the dictionary; unlike
	/// ClearEncounters, it neither unregisters them from the entity repository nor raises events.
	/// </summary>
	protected override void Releasing()
	{
		base.Releasing();
		if (this.encountersByGUID != null)
		{
			foreach (Encounter encounter in this.encountersByGUID.Values)
			{
				if (encounter != null)
				{
					encounter.Dispose();
				}
			}
		}
		if (this.encountersByGUID != null)
		{
			this.encountersByGUID.Clear();
		}
	}

	private void OnEncounterRepositoryChange(EncounterRepositoryChangeAction action, ulong encounterGUID)
	{
		if (this.EncounterRepositoryChange != null)
		{
			this.EncounterRepositoryChange(this, new EncounterRepositoryChangeEventArgs(action, encounterGUID));
		}
	}

	private void OnEncounterRepositoryCleared()
	{
		if (this.EncounterRepositoryCleared != null)
		{
			this.EncounterRepositoryCleared(this, new EventArgs());
		}
	}
}

/// <summary>
/// Tells listeners whether an encounter was added or removed, and which one by its GUID.
/// </summary>
public class EncounterRepositoryChangeEventArgs : EventArgs
{
	#region Public Properties

	public EncounterRepositoryChangeAction Action { get; private set; }

	public ulong EncounterGUID { get; private set; }

	#endregion

	public EncounterRepositoryChangeEventArgs(EncounterRepositoryChangeAction action, ulong encounterGUID)
	{
		this.Action = action;
		this.EncounterGUID = encounterGUID;
	}
}
