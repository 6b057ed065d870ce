/*
 * Read side and stub workflow of the diplomatic contract repository. It enumerates contracts as
 * pairs keyed by a ulong and looks them up by GUID. It can find all contracts matching a
 * predicate, or fetch the active or proposed contract between a proposing and a receiving empire.
 * Two events report repository changes and contract state changes. Contract stubs are tracked by a
 * uint ticket number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IDiplomaticContractRepositoryService : IService, IEnumerable<KeyValuePair<ulong, DiplomaticContract>>, IEnumerable
{
	event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;
	event EventHandler<DiplomaticContractStateChangeEventArgs> DiplomaticContractStateChange;
	int Count { get; }
	IGameEntity this[GameEntityGUID guid] { get; }
	bool Contains(GameEntityGUID guid);
	IEnumerable<DiplomaticContract> FindAll(Predicate<DiplomaticContract> match);
	bool TryGetValue(GameEntityGUID guid, out DiplomaticContract gameEntity);
	bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract);
	bool TryGetProposedDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract);
	/// <summary>
	/// InitializeContractStub hands out the ticket that StartContractStub then takes, so they are
	/// called in that order. InitializeAndStartContractStub takes the same empires, definition name
	/// and ready delegate and returns the ticket through an out parameter. It also adds two empire
	/// point investments that default to 0.
	/// </summary>
	void InitializeContractStub(out uint ticketNumber);
	void StartContractStub(uint ticketNumber, Empire empireWhichProposes, Empire empireWhichReceives, Cyrotor.StaticString definitionName, ContractStubInitializer.OnContractReadyDelegate readyDelegate);
	void InitializeAndStartContractStub(Empire empireWhichProposes, Empire empireWhichReceives, Cyrotor.StaticString definitionName, out uint ticketNumber, ContractStubInitializer.OnContractReadyDelegate readyDelegate, float empireWhichProposesEmpirePointInvestment = 0f, float empireWhichReceivesEmpirePointInvestment = 0f);
	/// <summary>
	/// Takes the definition name as a plain string, whereas the stub start methods take a
	/// StaticString.
	/// </summary>
	bool CheckContractStubPrerequisites(Empire empireWhichProposes, Empire empireWhichReceives, string definitionName);
}
