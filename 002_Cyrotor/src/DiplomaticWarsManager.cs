/*
 * Keeps the list of ongoing wars and mirrors every addition and removal into the game entity
 * repository, raising a collection-change event each time. A war is built from attacker and
 * defender descriptors: each descriptor's empire is looked up by index in the game, added to its
 * group and given the descriptor's war points, and only then is the war registered. At a client's
 * end of turn every war ages and its groups' force truce cooldowns tick down. At the server's
 * begin of turn, a war with a fully eliminated side is not removed on the spot; instead an order
 * to destroy it is posted. On load, the deserialized wars are reloaded and registered as entities
 * again without raising any collection event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Repository of the wars in progress, saved with the game. Wars are created and destroyed by the
/// order processors of every client; each client ends a turn by moving every war one turn on, and
/// the server starts a turn by ending the wars one side of which is all eliminated.
/// </summary>
public class DiplomaticWarsManager : GameAncillary, IDiplomaticWarRepositoryService, IDiplomaticWarRepositoryControl
{
	/// <summary>
	/// SerializeElements assigns this field the list the serializer returns, so a reference to the
	/// list taken before serialization may no longer be the live one.
	/// </summary>
	private List<WarInstance> warInstances = new List<WarInstance>();

	public event CollectionChangeEventHandler OnWarCollectionChange;

	public event EventHandler<ForceTruceStateChangedEventArgs> OnForceTruceStateChanged;

	public WarInstance CreateWarInstance(GameEntityGUID guid, List<WarEmpireDescriptor> attackerEmpireDescriptors, List<WarEmpireDescriptor> defenderEmpireDescriptors)
	{
		WarInstance warInstance = new WarInstance(guid);
		this.AddEmpires(warInstance.AttackerGroup, attackerEmpireDescriptors);
		this.AddEmpires(warInstance.DefenderGroup, defenderEmpireDescriptors);
		// Registration comes after both groups are filled, so collection-change listeners receive
		// a complete war.
		this.Register(warInstance);
		return warInstance;
	}

	/// <summary>
	/// An unknown GUID is only logged and the call returns; no exception is thrown, unlike the
	/// instance overload on null.
	/// </summary>
	public void DestroyWarInstance(GameEntityGUID guid, bool autoUnregister = true)
	{
		WarInstance warInstance;
		if (!this.TryGetWarInstance(guid, out warInstance))
		{
			Game.LogError("Can't destroy the war instance #{0}, it is not in the repository.", guid);
			return;
		}
		this.DestroyWarInstance(warInstance, autoUnregister);
	}

	public void DestroyWarInstance(WarInstance warInstance, bool autoUnregister = true)
	{
		if (warInstance == null)
		{
			throw new ArgumentNullException("warInstance");
		}
		// When false, only Dispose runs: the war stays in this list and in the entity repository,
		// and no Remove event is raised.
		if (autoUnregister)
		{
			this.Unregister(warInstance);
		}
		// Dispose runs after Unregister, so listeners of the Remove event get the war before it is
		// disposed.
		warInstance.Dispose();
	}

	public void NotifyForceTruceStateChanged(ForceTruce forceTruce)
	{
		if (this.OnForceTruceStateChanged != null)
		{
			this.OnForceTruceStateChanged(this, new ForceTruceStateChangedEventArgs(forceTruce));
		}
	}

	/// <summary>
	/// Each war lasts one turn more, turns its war points trends into war exhaust and counts its
	/// force truce cooldowns down.
	/// </summary>
	public void OnClientEndTurn()
	{
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			WarInstance warInstance = this.warInstances[i];
			warInstance.Duration++;
			warInstance.ApplyWarPointsTrendsOnWarExhaust();
			// Enumerating a war yields its groups, and each group's force truce cooldown steps
			// down once per end of turn.
			foreach (WarGroup warGroup in warInstance)
			{
				warGroup.DecrementForceTruceCooldown();
			}
		}
	}

	public void OnServerBeginTurn()
	{
		// The control interface is reached by casting the registered service; if there is no such
		// service, or it does not implement the interface, the whole check is skipped for this
		// turn.
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		if (playerControllerRepositoryControl == null)
		{
			return;
		}
		// Qualifying wars are not touched here; an OrderDestroyWarInstance with the war's GUID is
		// posted through the controller whose id is "server".
		PlayerController playerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			WarInstance warInstance = this.warInstances[i];
			// A side counts as eliminated only when every one of its empires has
			// HasBeenEliminated; a group with no empires counts as eliminated too, since
			// IsEliminated returns true for an empty group.
			if (DiplomaticWarsManager.IsEliminated(warInstance.AttackerGroup) || DiplomaticWarsManager.IsEliminated(warInstance.DefenderGroup))
			{
				playerController.PostOrder(new OrderDestroyWarInstance(warInstance.GUID));
			}
		}
	}

	public bool TryGetWarInstance(GameEntityGUID guid, out WarInstance warInstance)
	{
		// Linear search that returns the first war in list order with that GUID, or null.
		warInstance = this.warInstances.Find(match => match.GUID == guid);
		return warInstance != null;
	}

	public bool TryGetWarInstanceOpposingEmpires(Empire empire, Empire otherEmpire, out WarInstance warInstance)
	{
		// Both empires must hold a role other than None, and the roles must differ, so they stand
		// on opposite sides. Two empires on the same side, or one empire passed twice, match
		// nothing, and the first match in list order wins.
		warInstance = this.warInstances.Find(match => match.GetRole(empire) != WarGroup.Role.None && match.GetRole(otherEmpire) != WarGroup.Role.None && match.GetRole(empire) != match.GetRole(otherEmpire));
		return warInstance != null;
	}

	public WarInstance GetWarInstance(GameEntityGUID guid)
	{
		WarInstance warInstance;
		// The boolean result is ignored, so an unknown GUID simply returns null.
		this.TryGetWarInstance(guid, out warInstance);
		return warInstance;
	}

	public void Register(WarInstance instance)
	{
		if (instance == null)
		{
			throw new ArgumentNullException("instance");
		}
		// There is no duplicate check, so registering the same instance twice puts it in the list
		// twice.
		this.warInstances.Add(instance);
		Services.GetService<IGameEntityRepositoryService>().Register(instance);
		this.OnWarCollectionChanged(CollectionChangeAction.Add, instance);
	}

	public void Unregister(WarInstance instance)
	{
		if (instance == null)
		{
			throw new ArgumentNullException("instance");
		}
		// List.Remove drops only the first occurrence and returns false for an unknown war; in
		// that case neither the entity repository nor the listeners are told anything.
		if (this.warInstances.Remove(instance))
		{
			Services.GetService<IGameEntityRepositoryService>().Unregister(instance);
			this.OnWarCollectionChanged(CollectionChangeAction.Remove, instance);
		}
	}

	public IEnumerator<WarInstance> GetEnumerator()
	{
		return this.warInstances.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// On load, this assignment is what fills the list from the saved elements.
		this.warInstances = serializer.SerializeElement<WarInstance>("WarInstances", this.warInstances, "WarInstance");
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		for (int i = 0; i < this.warInstances.Count; i++)
		{
			// Each war's LoadGame runs before its entity registration, and Register is bypassed,
			// so no Add events fire for loaded wars.
			this.warInstances[i].LoadGame(game);
			gameEntityRepositoryService.Register(this.warInstances[i]);
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// Only the service interface goes into the container; the control interface is reached by
		// casting it.
		serviceContainer.AddService<IDiplomaticWarRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IDiplomaticWarRepositoryService>();
	}

	private static bool IsEliminated(WarGroup warGroup)
	{
		foreach (WarEmpire warEmpire in warGroup)
		{
			// Returns false at the first surviving empire, so the loop stops early.
			if (!warEmpire.Empire.HasBeenEliminated)
			{
				return false;
			}
		}
		return true;
	}

	private void AddEmpires(WarGroup warGroup, List<WarEmpireDescriptor> empireDescriptors)
	{
		for (int i = 0; i < empireDescriptors.Count; i++)
		{
			WarEmpire warEmpire = warGroup.AddEmpire(this.Game.Empires[empireDescriptors[i].EmpireIndex]);
			// When AddEmpire returns null, that descriptor's war points are not transferred and
			// the loop moves on to the next descriptor.
			if (warEmpire != null)
			{
				warEmpire.TransferWarPoints(empireDescriptors[i]);
			}
		}
	}

	private void OnWarCollectionChanged(CollectionChangeAction action, WarInstance warInstance)
	{
		if (this.OnWarCollectionChange != null)
		{
			// Raised after the list has already changed, with the war as the changed element.
			this.OnWarCollectionChange(this, new CollectionChangeEventArgs(action, warInstance));
		}
	}
}
