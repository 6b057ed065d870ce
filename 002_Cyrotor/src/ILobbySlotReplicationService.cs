/*
 * Service that replicates one lobby slot, together with the total slot count, to a single remote
 * Steam user or to an array of them, and exposes a LobbySlotReplicated event.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

public interface ILobbySlotReplicationService : IService
{
	event EventHandler<LobbySlotReplicatedEventArgs> LobbySlotReplicated;

	void ReplicateLobbySlot(LobbySlot lobbySlot, int numberOfLobbySlots, SteamID steamIDRemote);

	void ReplicateLobbySlot(LobbySlot lobbySlot, int numberOfLobbySlots, SteamID[] steamIDRemote);
}
