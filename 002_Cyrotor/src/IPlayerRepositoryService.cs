/*
 * Enumerable player repository with a count, lookup by Steam ID or by empire index, and a list
 * from AsReadOnlyList. It also has an OnChange event next to NotifyChange, which takes a change
 * action and a player.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

public interface IPlayerRepositoryService : IService, IRepositoryService<Player>, IEnumerable<Player>, System.Collections.IEnumerable
{
	event EventHandler<PlayerRepositoryChangeEventArgs> OnChange;

	int Count { get; }

	void NotifyChange(PlayerRepositoryChangeAction action, Player player);

	Player GetPlayerBySteamID(SteamID steamIDUser);

	Player GetPlayerByEmpireIndex(int empireIndex);

	IList<Player> AsReadOnlyList();
}
