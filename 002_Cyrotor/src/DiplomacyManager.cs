/*
 * Tracks the diplomatic tributes running between empires and drives the automatic diplomatic
 * relation changes at each turn start. A tribute joins the active list only if its Start call
 * succeeds. Each client turn start advances every active tribute and drops the terminated ones,
 * raising OnTributeCollectionChange for each add, refresh or removal. The list is saved through
 * SerializeElements, and LoadGame rebinds each saved tribute to the game. At each server turn
 * start, the code walks every empire's diplomatic relations and posts an order for an applicable
 * automatic transition through the controller looked up by the id "server".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

public class DiplomacyManager : GameAncillary, IDiplomaticTributeService, IDiplomacyService, IDiplomacyControl, IService
{
	private ISessionService sessionService;

	private PlayerController playerController;

	private Empire[] empires;

	/// <summary>
	/// Holds tributes whose Start returned true and that have not yet been seen Terminated during
	/// an update.
	/// </summary>
	private List<DiplomaticTribute> activeTributes = new List<DiplomaticTribute>();

	/// <summary>
	/// Empire indices already covered by a notifying order in the current OnServerBeginTurn; it is
	/// cleared at the start of each call.
	/// </summary>
	private List<int> notifiedEmpireIndexCache = new List<int>();

	/// <summary>
	/// The controller is looked up lazily and cached once found. It stays null while Game is null
	/// or the repository does not implement IPlayerControllerRepositoryControl, and the lookup is
	/// retried on the next access.
	/// </summary>
	private PlayerController PlayerController
	{
		get
		{
			if (playerController == null && base.Game != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
				if (playerControllerRepositoryControl != null)
				{
					playerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
				}
			}
			return playerController;
		}
	}

	public event CollectionChangeEventHandler OnTributeCollectionChange;

	public void StartNewDiplomaticTribute(Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float resourceAmountTotal, int totalDuration, DiplomaticTribute.Source source)
	{
		StartNewDiplomaticTribute(new DiplomaticTribute(empireWhichProvides, empireWhichReceives, resourceName, resourceAmountTotal, totalDuration, source));
	}

	/// <summary>
	/// If Start returns false, the tribute is dropped without being stored or announced.
	/// </summary>
	public void StartNewDiplomaticTribute(DiplomaticTribute diplomaticTribute)
	{
		if (diplomaticTribute.Start())
		{
			activeTributes.Add(diplomaticTribute);
			NotifyActiveDiplomaticTributeCollectionChange(CollectionChangeAction.Add, diplomaticTribute);
		}
	}

	public void UpdateDiplomaticTributes()
	{
		// Walking from the end lets RemoveAt(i) drop the current entry without skipping one. With
		// three tributes, removing index 2 still leaves indices 1 and 0 to visit.
		for (int i = activeTributes.Count - 1; i >= 0; i--)
		{
			activeTributes[i].Update();
			if (activeTributes[i].TributeState == DiplomaticTribute.State.Terminated)
			{
				// The Remove notification is raised before RemoveAt, so handlers still find the
				// tribute in the list.
				NotifyActiveDiplomaticTributeCollectionChange(CollectionChangeAction.Remove, activeTributes[i]);
				activeTributes.RemoveAt(i);
			}
			else
			{
				NotifyActiveDiplomaticTributeCollectionChange(CollectionChangeAction.Refresh, activeTributes[i]);
			}
		}
	}

	/// <summary>
	/// Reads by index and re-checks Count on each step instead of using the list's enumerator, so
	/// changing the list mid-enumeration does not throw.
	/// </summary>
	public IEnumerable<DiplomaticTribute> EnumerateDiplomaticTributes(Predicate<DiplomaticTribute> predicate)
	{
		int index = 0;
		while (index < activeTributes.Count)
		{
			if (predicate(activeTributes[index]))
			{
				yield return activeTributes[index];
			}
			index++;
		}
	}

	public IEnumerable<DiplomaticTribute> EnumerateDiplomaticTributes()
	{
		int index = 0;
		while (index < activeTributes.Count)
		{
			yield return activeTributes[index];
			index++;
		}
	}

	/// <summary>
	/// The receiver comes first: this reads the receiver's relation toward the provider. It returns
	/// -1 when the receiver has no foreign affairs agency or no relation to the provider.
	/// </summary>
	public int GetCurrentStatusDuration(Empire empireWhichReceives, Empire empireWhichProvides)
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation diplomaticRelation = null;
		if (departmentOfForeignAffairs != null)
		{
			diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichProvides);
		}
		return (diplomaticRelation != null) ? diplomaticRelation.GetRemainingTurn() : (-1);
	}

	/// <summary>
	/// Subscribers get this manager as sender; the log line is written even when nobody is
	/// subscribed.
	/// </summary>
	private void NotifyActiveDiplomaticTributeCollectionChange(CollectionChangeAction action, DiplomaticTribute diplomaticTribute)
	{
		if (this.OnTributeCollectionChange != null)
		{
			this.OnTributeCollectionChange(this, new CollectionChangeEventArgs(action, diplomaticTribute));
		}
		global::Game.Log("[Tribute] {1} '{0}'", diplomaticTribute, action);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// SerializeElement returns the list to use, so the field is reassigned; LoadGame then
		// passes the game to each tribute held here.
		activeTributes = serializer.SerializeElement("ActiveDiplomaticTributes", activeTributes, "DiplomaticTribute");
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		sessionService = Services.GetService<ISessionService>();
		serviceContainer.AddService<IDiplomacyService>(this);
		serviceContainer.AddService<IDiplomaticTributeService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IDiplomacyService>();
		serviceContainer.RemoveService<IDiplomaticTributeService>();
	}

	/// <summary>
	/// Caches the empire array that OnServerBeginTurn needs; until this runs, that method returns
	/// at once.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		global::Game.Assert(base.Game != null && base.Game.Empires != null);
		empires = base.Game.Empires;
		for (int i = 0; i < activeTributes.Count; i++)
		{
			activeTributes[i].LoadGame(game);
		}
	}

	/// <summary>
	/// On the client, a turn start only advances tributes; the server turn start below never
	/// touches them.
	/// </summary>
	void IDiplomacyControl.OnClientBeginTurn()
	{
		UpdateDiplomaticTributes();
	}

	void IDiplomacyControl.OnServerBeginTurn()
	{
		if (empires == null)
		{
			return;
		}
		notifiedEmpireIndexCache.Clear();
		for (int i = 0; i < empires.Length; i++)
		{
			Empire empire = empires[i];
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs == null)
			{
				continue;
			}
			for (int j = 0; j < departmentOfForeignAffairs.DiplomaticRelations.Count; j++)
			{
				DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.DiplomaticRelations[j];
				// Relations with no state, or a state without automatic transitions, are skipped.
				if (diplomaticRelation.State == null || diplomaticRelation.State.AutomaticTransitions == null)
				{
					continue;
				}
				for (int k = 0; k < diplomaticRelation.State.AutomaticTransitions.Length; k++)
				{
					DiplomaticRelationStateTransition diplomaticRelationStateTransition = diplomaticRelation.State.AutomaticTransitions[k];
					if (!diplomaticRelationStateTransition.IsApplicable(diplomaticRelation))
					{
						continue;
					}
					// Notification goes only to pairs where neither empire was in an earlier
					// notified order this turn. For example, if A→B posts with true, a later B→A
					// or B→C order posts with false because B is cached.
					bool notifyEmpires = !notifiedEmpireIndexCache.Contains(diplomaticRelation.OwnerEmpireIndex) && !notifiedEmpireIndexCache.Contains(diplomaticRelation.OtherEmpireIndex);
					if (notifyEmpires)
					{
						notifiedEmpireIndexCache.Add(diplomaticRelation.OwnerEmpireIndex);
						notifiedEmpireIndexCache.Add(diplomaticRelation.OtherEmpireIndex);
					}
					// The order is posted whether or not notifyEmpires is set; the flag only
					// controls notification.
					OrderChangeDiplomaticRelationState order = new OrderChangeDiplomaticRelationState(diplomaticRelation.OwnerEmpireIndex, diplomaticRelation.OtherEmpireIndex, diplomaticRelationStateTransition.DestinationState, notifyEmpires);
					// Only the first applicable transition posts an order, so one relation yields
					// at most one.
					PlayerController.PostOrder(order);
					break;
				}
			}
		}
	}
}
