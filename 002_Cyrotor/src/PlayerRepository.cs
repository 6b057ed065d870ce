/*
 * Keeps the list of players in the game. Every registration and unregistration is logged and
 * raises OnChange with an Add or Remove action. Lookups find players by Steam ID or by empire
 * index, and a read-only view of the list is available. Releasing empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

public class PlayerRepository : GameAncillary, IPlayerRepositoryService, IService, IRepositoryService<Player>, IEnumerable<Player>, IEnumerable
{
	public event EventHandler<PlayerRepositoryChangeEventArgs> OnChange;

	public int Count
	{
		get
		{
			return this.players.Count;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.AddService<IPlayerRepositoryService>(this);
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IPlayerRepositoryService>();
	}

	public IEnumerator<Player> GetEnumerator()
	{
		return this.players.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.players.GetEnumerator();
	}

	public void Register(Player player)
	{
		this.players.Add(player);
		this.NotifyChange(PlayerRepositoryChangeAction.Add, player);
		// The log reads player.Empire.Index, so a registered player must already have an empire
		// assigned.
		global::Game.Log("[PlayerRepository] Player '{0}' has been registered ({1}/{2}) on Empire #{3}.", new object[]
		{
			player.LocalizedName,
			player.Type,
			player.Location,
			player.Empire.Index
		});
	}

	public void Unregister(Player player)
	{
		// Removing a player not in the list changes nothing, yet the Remove notification and log
		// still run.
		this.players.Remove(player);
		((IPlayerRepositoryService)this).NotifyChange(PlayerRepositoryChangeAction.Remove, player);
		global::Game.Log("[PlayerRepository] Player '{0}' has been unregistered ({1}/{2}) from Empire #{3}.", new object[]
		{
			player.LocalizedName,
			player.Type,
			player.Location,
			player.Empire.Index
		});
	}

	public void NotifyChange(PlayerRepositoryChangeAction action, Player player)
	{
		if (this.OnChange != null)
		{
			this.OnChange(this, new PlayerRepositoryChangeEventArgs(action, player));
		}
	}

	/// <summary>
	/// With Steam not running and the zero ID, falls back to the Graphical-type player.
	/// SingleOrDefault throws if more than one player matches, so at most one Graphical player and
	/// at most one player per SteamID may exist. No match gives null.
	/// </summary>
	public Player GetPlayerBySteamID(SteamID steamIDUser)
	{
		if (!SteamAPI.IsSteamRunning && steamIDUser == SteamID.Zero)
		{
			Player player = this.players.SingleOrDefault((Player p) => p.Type == PlayerType.Graphical);
			global::Game.AssertNotNull(player);
			Network.LogWarning("[PlayerRepository] Steam is not running. Considering player on Empire#{0} (Type=Graphical) as the player you are looking for...", new object[]
			{
				player.Empire.Index
			});
			return player;
		}
		return this.players.SingleOrDefault((Player p) => p.SteamID == steamIDUser);
	}

	/// <summary>
	/// Linear scan returning the first player whose empire has that index, or null.
	/// </summary>
	public Player GetPlayerByEmpireIndex(int empireIndex)
	{
		for (int i = 0; i < this.players.Count; i++)
		{
			if (this.players[i].Empire.Index == empireIndex)
			{
				return this.players[i];
			}
		}
		return null;
	}

	public IList<Player> AsReadOnlyList()
	{
		// The wrapper reflects later changes to the list but cannot be used to modify it.
		return this.players.AsReadOnly();
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.players.Clear();
	}

	private List<Player> players = new List<Player>();
}
