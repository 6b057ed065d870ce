/*
 * Shows one status line per player. OnGameCreated takes the player list once, creates one line for
 * each player and binds each line to its player. Refresh, which also runs immediately on show,
 * refreshes every line, re-arranges the table and resizes the panel. OnGameReleasing unbinds the
 * lines and drops the list, so it has to run before the lines are bound again.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PlayersListPanel : GuiPanel
{
	public void OnGameCreated()
	{
		IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		// The list is taken once here and reused by every Refresh until OnGameReleasing clears it.
		this.players = playerRepositoryService.AsReadOnlyList();
		this.PlayersTable.ReserveChildren(this.players.Count, this.PlayerStatusLinePrefab, "PlayerStatus");
		this.PlayersTable.RefreshChildrenIList<Player>(this.players, new AgeTransform.RefreshTableItem<Player>(this.BindPlayerStatusLine));
	}

	public void OnGameReleasing()
	{
		foreach (PlayerStatusLine playerStatusLine in this.PlayersTable.GetComponentsInChildren<PlayerStatusLine>())
		{
			playerStatusLine.Unbind();
		}
		this.players = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		base.RefreshNow();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Lines are only refreshed here, not rebound; binding happens in OnGameCreated.
		this.PlayersTable.RefreshChildrenIList<Player>(this.players, new AgeTransform.RefreshTableItem<Player>(this.RefreshPlayerStatusLine));
		this.PlayersTable.ArrangeChildren(false);
		// The panel fits the table plus its margins; for example, margins of 4 and 4 around a
		// table of 120 give 128.
		base.AgeTransform.Height = this.PlayersTable.PixelMarginTop + this.PlayersTable.Height + this.PlayersTable.PixelMarginBottom;
	}

	private void BindPlayerStatusLine(AgeTransform item, Player player, int index)
	{
		PlayerStatusLine component = item.GetComponent<PlayerStatusLine>();
		component.Bind(player);
	}

	private void RefreshPlayerStatusLine(AgeTransform item, Player player, int index)
	{
		PlayerStatusLine component = item.GetComponent<PlayerStatusLine>();
		component.Refresh();
	}

	public AgeTransform PlayersTable;

	public Transform PlayerStatusLinePrefab;

	private IList<Player> players;
}
