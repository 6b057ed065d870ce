/*
 * Service that keeps the active minigames as a read-only collection. It starts one per GUID from a
 * definition and node positions, builds named teams from empire indices, takes client and server
 * turn calls, and has a MinigamesUpdated event.
 */
using System;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IMinigamesManagementService : IService, IDumpable
{
	event EventHandler<MinigameUpdatedEventArgs> MinigamesUpdated;

	ReadOnlyCollection<Minigame> ActiveMinigames { get; }

	void StartMinigame(GameEntityGUID guid, MinigameDefinition definition, NodePosition[] nodePositions);

	Minigame GetMinigameByGUID(GameEntityGUID guid);

	void BuildMinigameTeam(GameEntityGUID guid, Cyrotor.StaticString teamName, int[] empires);

	void ClientBeginTurn();

	void ClientEndTurn();

	void ServerEndTurn(PlayerController serverPlayerController);

	void OnMinigameFinished(Minigame minigame);
}
