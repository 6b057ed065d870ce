/*
 * Indexed collection of lobby slots with a Count, Steam ID lookup and a change event; its public
 * GetEnumerator method is enough for foreach to iterate it.
 */
using Cyrotor.Interop.Steamworks;

public interface ILobbySlotProvider
{
	event System.ComponentModel.CollectionChangeEventHandler OnCollectionChange;

	int Count { get; }

	LobbySlot this[int index] { get; }

	LobbySlot GetBySteamID(SteamID steamID);

	System.Collections.Generic.IEnumerator<LobbySlot> GetEnumerator();
}
