/*
 * Control side of the contract repository. It clears the repository, unregisters contracts by
 * entity or by GUID, and sets a contract's state for an option index that defaults to 0. It also
 * runs the server turn-start step.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IDiplomaticContractRepositoryControl : IService, IRepositoryService<DiplomaticContract>, IEnumerable<DiplomaticContract>, IEnumerable
{
	void Clear();
	void Unregister(IGameEntity gameEntity);
	void Unregister(GameEntityGUID guid);
	void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState destinationState, int optionIndex = 0);
	void OnServerBeginTurn();
}
