/*
 * Keeps the game's diplomatic contracts in a dictionary keyed by GUID plus a list that mirrors it,
 * and hands out contract stub initializers under sequential ticket numbers. Register and
 * Unregister update both collections and raise DiplomaticContractRepositoryChange, while FindAll
 * and the TryGet lookups scan the list. Initializers are created under a lock on their list,
 * started with the two empires and a definition name, and disposed by Update once they report
 * Terminated. SetDiplomaticContractState applies a transition and notifies listeners, and at the
 * start of each server turn stale proposals are resolved by posting orders through the server
 * player controller. Only the dictionary and the next ticket number are saved; LoadGame rebuilds
 * the list from the dictionary.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

#endregion

public class DiplomaticContractsManager : GameAncillary, IDiplomaticContractRepositoryService, IDiplomaticContractRepositoryControl
{
	#region Nested type: RequestActiveDiplomaticContractCallback

	public delegate void RequestActiveDiplomaticContractCallback(DiplomaticContract contract);

	#endregion

	/// <summary>
	/// Pending and running initializers; this list is also the lock object wherever the list is
	/// changed or nextTicketNumber is incremented.
	/// </summary>
	private readonly List<ContractStubInitializer> initializers = new List<ContractStubInitializer>();
	
	/// <summary>
	/// Serialized as an attribute, so after a load numbering resumes from the saved value.
	/// </summary>
	private uint nextTicketNumber;

	/// <summary>
	/// The store behind Count, the indexer, Contains, TryGetValue and the enumerators, and the only
	/// contract collection that is serialized.
	/// </summary>
	private Dictionary<ulong, DiplomaticContract> diplomaticContractsByGUID = new Dictionary<ulong, DiplomaticContract>();

	/// <summary>
	/// Mirror of the dictionary's values in registration order, scanned by FindAll and
	/// OnServerBeginTurn; it is not serialized and is refilled by LoadGame.
	/// </summary>
	private List<DiplomaticContract> diplomaticContracts = new List<DiplomaticContract>();

	/// <summary>
	/// Reserves the next ticket number and queues an initializer without starting it; the caller
	/// must later pass the same number to StartContractStub to start it.
	/// </summary>
	public void InitializeContractStub(out uint ticketNumber)
	{
		lock (this.initializers)
		{
			ticketNumber = nextTicketNumber++;
			var contractStubInitializer = new ContractStubInitializer(ticketNumber);
			this.initializers.Add(contractStubInitializer);
		}
	}

	public void StartContractStub(uint ticketNumber, Empire empireWhichProposes, Empire empireWhichReceives, StaticString definitionName, ContractStubInitializer.OnContractReadyDelegate readyDelegate)
	{
		// Looked up without the lock; the number must belong to an initializer still in the list,
		// since Update removes terminated ones and Find returns null for an unknown number.
		var contractStubInitializer = this.initializers.Find(match => match.TicketNumber == ticketNumber);
		// This path starts the stub with no empire point investment from either side.
		contractStubInitializer.Start(empireWhichProposes, empireWhichReceives, definitionName, readyDelegate, this, 0f, 0f);
	}
	
	/// <summary>
	/// Same reservation as InitializeContractStub followed by an immediate start; Start is called
	/// after the lock is released, so the initializer list is not held while it runs.
	/// </summary>
	public void InitializeAndStartContractStub(Empire empireWhichProposes, Empire empireWhichReceives, StaticString definitionName, out uint ticketNumber, ContractStubInitializer.OnContractReadyDelegate readyDelegate, float empireWhichProposesEmpirePointInvestment = 0f, float empireWhichReceivesEmpirePointInvestment = 0f)
	{
		ContractStubInitializer contractStubInitializer = null;
		lock (this.initializers)
		{
			ticketNumber = nextTicketNumber++;
			contractStubInitializer = new ContractStubInitializer(ticketNumber);
			this.initializers.Add(contractStubInitializer);
		}
        contractStubInitializer.Start(empireWhichProposes, empireWhichReceives, definitionName, readyDelegate, this, empireWhichProposesEmpirePointInvestment, empireWhichReceivesEmpirePointInvestment);
	}

	/// <summary>
	/// Looks up the stub definition by name and returns false with a logged error if it is absent;
	/// otherwise every diplomatic prerequisite is checked, and a definition with no prerequisite
	/// array passes.
	/// </summary>
	public bool CheckContractStubPrerequisites(Empire empireWhichProposes, Empire empireWhichReceives, string definitionName)
	{
		var database = Databases.GetDatabase<ContractStubDefinition>(false);
		Game.AssertNotNull(database);
		ContractStubDefinition contractStubDefinition = null;
		if (database.TryGetValue(definitionName, out contractStubDefinition) == false)
		{
			Game.LogError("Element '{0}' no found in database.", definitionName);
			return false;
		}
		var check = true;
		if (contractStubDefinition.DiplomaticPrerequisites != null)
		{
			for (int i = 0; i < contractStubDefinition.DiplomaticPrerequisites.Length; i++)
            {
				// The &= keeps evaluating the remaining prerequisites after one fails, so each
				// Check call runs; the result is true only if all of them passed.
				check &= contractStubDefinition.DiplomaticPrerequisites[i].Check(empireWhichProposes, empireWhichReceives);
			}
		}
		return check;
	}

	/// <summary>
	/// Its only work is pruning finished initializers, so a stub stays in the list until the next
	/// Update after it terminates.
	/// </summary>
	public void Update()
	{
		this.ClearTerminatedContractStubInitializers();
	}

	private void ClearTerminatedContractStubInitializers()
	{
		lock (this.initializers)
		{
			// Walks backwards so RemoveAt does not shift entries that have yet to be visited.
			for (int index = this.initializers.Count - 1; index >= 0; index--)
			{
				if (this.initializers[index].Terminated)
				{
					this.initializers[index].Dispose();
					this.initializers.RemoveAt(index);
				}
			}
		}
	}

	/// <summary>
	/// Finds the Signed or Negotiation contract from the proposer to the receiver, matched by
	/// empire index in that direction only, and keeps the one with the highest
	/// ContractRevisionNumber. On a tie the first match in list order wins because equal revisions
	/// are skipped; for revisions 2, 5, 5 the first 5 is returned. Returns false with a null
	/// contract when nothing matches.
	/// </summary>
	public bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract)
	{
		if (empireWhichProposes == null)
		{
			throw new ArgumentNullException("empireWhichProposes");
		}

		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empireWhichReceives");
		}

		diplomaticContract = null;

		Predicate<DiplomaticContract> match = match => (match.State == DiplomaticContractState.Signed || match.State == DiplomaticContractState.Negotiation) && match.EmpireWhichProposes.Index == empireWhichProposes.Index && match.EmpireWhichReceives.Index == empireWhichReceives.Index;

		foreach (DiplomaticContract contract in this.FindAll(match))
		{
			if (diplomaticContract != null && diplomaticContract.ContractRevisionNumber >= contract.ContractRevisionNumber)
			{
				continue;
			}

			diplomaticContract = contract;
		}

		return diplomaticContract != null;
	}

	/// <summary>
	/// Same search as TryGetActiveDiplomaticContract, restricted to contracts in the Proposed
	/// state.
	/// </summary>
	public bool TryGetProposedDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract)
	{
		if (empireWhichProposes == null)
		{
			throw new ArgumentNullException("empireWhichProposes");
		}

		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empireWhichReceives");
		}

		diplomaticContract = null;

		Predicate<DiplomaticContract> match = match => match.State == DiplomaticContractState.Proposed && match.EmpireWhichProposes.Index == empireWhichProposes.Index && match.EmpireWhichReceives.Index == empireWhichReceives.Index;

		foreach (DiplomaticContract contract in this.FindAll(match))
		{
			if (diplomaticContract != null && diplomaticContract.ContractRevisionNumber >= contract.ContractRevisionNumber)
			{
				continue;
			}

			diplomaticContract = contract;
		}

		return diplomaticContract != null;
	}

	#region IDiplomaticContractRepositoryService Members

	public event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;
	public event EventHandler<DiplomaticContractStateChangeEventArgs> DiplomaticContractStateChange;

	#endregion

	#region IRepositoryService<DiplomaticContract> Members

	public int Count
	{
		get
		{
			return this.diplomaticContractsByGUID.Count;
		}
	}

	private PlayerController playerController;

	/// <summary>
	/// Resolved lazily to the controller with id "server"; while Game is null or the service is
	/// missing or is not the control interface, the field stays null and the lookup is retried on
	/// the next access.
	/// </summary>
	private PlayerController PlayerController
	{
		get
		{
			if (this.playerController == null && Game != null)
			{
				var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
				if (playerControllerRepositoryService != null)
				{
					this.playerController = playerControllerRepositoryService.GetPlayerControllerById("server");
				}
			}

			return this.playerController;
		}
	}

	/// <summary>
	/// Dictionary indexer: an unknown GUID throws KeyNotFoundException rather than returning null.
	/// </summary>
	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			return this.diplomaticContractsByGUID[guid];
		}
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.diplomaticContractsByGUID.ContainsKey(guid);
	}

	/// <summary>
	/// Lazy iterator over the list: matching runs as the caller enumerates, a null predicate yields
	/// every contract, and Count is re-read each step so contracts registered meanwhile are visited
	/// too.
	/// </summary>
	public IEnumerable<DiplomaticContract> FindAll(Predicate<DiplomaticContract> match)
	{
		int contractIndex = 0;
		while (contractIndex < this.diplomaticContracts.Count)
		{
			var diplomaticContract = this.diplomaticContracts[contractIndex];
			if (match == null || match(diplomaticContract))
			{
				yield return diplomaticContract;
			}

			contractIndex++;
		}
	}

	public bool TryGetValue(GameEntityGUID guid, out DiplomaticContract diplomaticContract)
	{
		return this.diplomaticContractsByGUID.TryGetValue(guid, out diplomaticContract);
	}

	/// <summary>
	/// Disposes every contract, then empties both collections; no repository change event is raised
	/// for these removals.
	/// </summary>
	public void Clear()
	{
		foreach (var contractEntry in this.diplomaticContractsByGUID)
		{
			contractEntry.Value.Dispose();
		}

		this.diplomaticContractsByGUID.Clear();
		this.diplomaticContracts.Clear();
	}

	public void Register(DiplomaticContract diplomaticContract)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		// Dictionary.Add throws on a duplicate GUID before the list is touched, so the two
		// collections stay in step.
		this.diplomaticContractsByGUID.Add(diplomaticContract.GUID, diplomaticContract);
		this.diplomaticContracts.Add(diplomaticContract);
		this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Add, diplomaticContract.GUID);

		Diagnostics.Log("Register new contract {0}.", diplomaticContract);
	}

	public void Unregister(DiplomaticContract diplomaticContract)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}

		this.Unregister(diplomaticContract.GUID);
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}

		this.Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
        // The indexer throws KeyNotFoundException for an unknown GUID, so the list removal and the
        // Remove event only happen for a registered contract.
        DiplomaticContract diplomaticContract = diplomaticContractsByGUID[guid];
		this.diplomaticContracts.Remove(diplomaticContract);
        if (this.diplomaticContractsByGUID.Remove(guid))
        {
            this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Remove, guid);
        }
	}

	#endregion

	/// <summary>
	/// Moves a contract to destinationState and notifies listeners. optionIndex only feeds the
	/// transition check, and a transition reported impossible is logged but still applied. The
	/// relation name is read before the change and passed to both empires' events. Notifications go
	/// out in this order: the DiplomaticContractStateChange event, a state change event for the
	/// receiver then the proposer, and an AI event only for Signed or Refused.
	/// </summary>
	public void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState destinationState, int optionIndex = 0)
	{
		var state = diplomaticContract.State;

		DepartmentOfForeignAffairs departmentOfForeignAffairs = diplomaticContract.EmpireWhichProposes.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		var relationName = departmentOfForeignAffairs.GetDiplomaticRelation(diplomaticContract.EmpireWhichReceives).State.Name;

		if (!diplomaticContract.IsTransitionPossible(destinationState, optionIndex))
		{
			Diagnostics.LogError("Transition between state {0} and {1} is not possible.", state, destinationState);
		}

		((IDiplomaticContractManagement)diplomaticContract).SetDiplomaticState(destinationState);

		if (DiplomaticContractStateChange != null)
		{
			DiplomaticContractStateChange(this, new DiplomaticContractStateChangeEventArgs(destinationState, diplomaticContract.GUID));
		}

		var eventService = Services.GetService<IEventService>();
		eventService.Notify(new EventDiplomaticContractStateChange(diplomaticContract.EmpireWhichReceives, diplomaticContract, relationName));
		eventService.Notify(new EventDiplomaticContractStateChange(diplomaticContract.EmpireWhichProposes, diplomaticContract, relationName));
		switch (destinationState)
		{
			case DiplomaticContractState.Signed:
                eventService.Notify(new AIEventDiplomaticContractSigned(diplomaticContract));
				break;

			case DiplomaticContractState.Refused:
                eventService.Notify(new AIEventDiplomaticContractRefused(diplomaticContract));
				break;
		}
    }

	/// <summary>
	/// Enumerates GUID and contract pairs in dictionary order, which need not match the list order
	/// used by FindAll.
	/// </summary>
	public IEnumerator<KeyValuePair<ulong, DiplomaticContract>> GetEnumerator()
	{
		return ((IEnumerable<KeyValuePair<ulong, DiplomaticContract>>)this.diplomaticContractsByGUID).GetEnumerator();
	}

	#region IDiplomaticContractRepositoryControl Members

	/// <summary>
	/// Resolves each contract still Proposed on a turn after the one its state began in: a proposal
	/// whose state began on turn 7 is handled when the server begins turn 8. Negotiations become
	/// Refused and ultimatums Signed, through orders posted by the server player controller rather
	/// than direct state changes; declarations only log an error, and an unknown method throws.
	/// </summary>
	void IDiplomaticContractRepositoryControl.OnServerBeginTurn()
	{
		Game.AssertNotNull(diplomaticContracts);
		var turn = Game.Turn;
		for (int contractIndex = 0; contractIndex < diplomaticContracts.Count; contractIndex++)
		{
			var diplomaticContract = diplomaticContracts[contractIndex];
			Game.AssertNotNull(diplomaticContract);
			if (diplomaticContract.State != DiplomaticContractState.Proposed || turn <= diplomaticContract.TurnAtTheBeginningOfTheState)
			{
				continue;
			}

			OrderChangeDiplomaticContractState orderChangeDiplomaticContractState = null;
			switch (diplomaticContract.GetPropositionMethod())
			{
				case DiplomaticContract.PropositionMethod.Negotiation:
					orderChangeDiplomaticContractState = new OrderChangeDiplomaticContractState(diplomaticContract, DiplomaticContractState.Refused, 0);
					break;
				case DiplomaticContract.PropositionMethod.Ultimatum:
					orderChangeDiplomaticContractState = new OrderChangeDiplomaticContractState(diplomaticContract, DiplomaticContractState.Signed, 0);
					break;
				case DiplomaticContract.PropositionMethod.Declaration:
					// A declaration should have been automatically signed at the creation of the declaration.
					Game.LogError("A declaration should have been automatically signed before.");
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			if (orderChangeDiplomaticContractState != null)
			{
				this.PlayerController.PostOrder(orderChangeDiplomaticContractState);
			}
		}
	}

	#endregion

	#region IEnumerable<DiplomaticContract> Members

	/// <summary>
	/// Yields the dictionary's values, so typed enumeration follows dictionary order rather than
	/// registration order.
	/// </summary>
	IEnumerator<DiplomaticContract> IEnumerable<DiplomaticContract>.GetEnumerator()
	{
		var contractEnumerator = this.diplomaticContractsByGUID.Values.GetEnumerator();
		while (contractEnumerator.MoveNext())
		{
			yield return contractEnumerator.Current;
		}
	}

	#endregion

	#region IEnumerable Members

	/// <summary>
	/// Unlike the typed enumerator, this non-generic one yields key/value pairs, not contracts.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.diplomaticContractsByGUID.GetEnumerator();
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Raises DiplomaticContractRepositoryChange only when something is subscribed.
	/// </summary>
	private void OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction action, ulong gameEntityGuid)
	{
		if (this.DiplomaticContractRepositoryChange != null)
		{
			this.DiplomaticContractRepositoryChange(this, new DiplomaticContractRepositoryChangeEventArgs(action, gameEntityGuid));
		}
	}
	#endregion

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The returned value replaces nextTicketNumber; the initializers themselves are not saved.
		this.nextTicketNumber = serializer.SerializeAttribute<uint>("NextTicketNumber", this.nextTicketNumber);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only the dictionary is written; the list is rebuilt from it in LoadGame.
		this.diplomaticContractsByGUID = serializer.SerializeElement<ulong, DiplomaticContract>("DiplomaticContractsByGUID", this.diplomaticContractsByGUID);
	}

	/// <summary>
	/// After the base load, each restored contract is appended to the list, given its own LoadGame
	/// call and registered with the game entity repository; no repository change events fire here.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		foreach (var contractEntry in this.diplomaticContractsByGUID)
		{
			DiplomaticContract diplomaticContract = contractEntry.Value;
			this.diplomaticContracts.Add(diplomaticContract);
			diplomaticContract.LoadGame(game);
            gameEntityRepositoryService.Register(diplomaticContract);
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		// Publishes this instance as the contract repository service; UnbindServices removes it
		// again.
		serviceContainer.AddService<IDiplomaticContractRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IDiplomaticContractRepositoryService>();
	}
}
