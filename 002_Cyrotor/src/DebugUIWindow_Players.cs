/*
 * Lists every player from the player repository service as a table in a scrollable debug window,
 * with one row per player and one column per property. The column dictionary drives the window
 * width in Awake, the header labels and every row. Adding an entry there plus a case in
 * GetPlayerProperty therefore adds the column everywhere. BuildContext fails until the repository
 * service is found, and rendering enumerates that service directly.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

using Services = Cyrotor.Unity.Framework.Services;

public class DebugUIWindow_Players : DebugUIWindow_Draggable
{
	private enum PlayerProperty
	{
		SteamID = 0,
		TeamID = 1,
		Name = 2,
		Type = 3,
		Location = 4,
		AiExecMode = 5,
		State = 6,
		NetSync = 7,
		GameClientState = 8,
	}

	/// <summary>
	/// Gives the pixel width of each column. The header and the rows both walk this same
	/// dictionary, so labels and cells share the same order and width.
	/// </summary>
	private static readonly Dictionary<PlayerProperty, float> PlayerPropertyColumns = new Dictionary<PlayerProperty, float>()
	{
		{ PlayerProperty.SteamID, 100.0f },
		{ PlayerProperty.TeamID, 75.0f },
		{ PlayerProperty.Name, 150.0f },
		{ PlayerProperty.Type, 75.0f },
		{ PlayerProperty.Location, 75.0f },
		{ PlayerProperty.AiExecMode, 100.0f },
		{ PlayerProperty.State, 75.0f },
		{ PlayerProperty.NetSync, 100.0f },
		{ PlayerProperty.GameClientState, 250.0f },
	};

	private Vector2 scrollPosition;
	
	private IPlayerRepositoryService playerRepositoryService;

	public override bool BuildContext()
	{
		if(!base.BuildContext())
		{
			return false;
		}

		playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		return playerRepositoryService != null;
	}

	protected override void Awake()
	{
		base.Awake();

		// Allows two pixels of padding per column plus one extra pair, which is 20 for nine
		// columns. The widths add up to 1000, giving a window 1020 wide.
		float totalColumns = (PlayerPropertyColumns.Count + 1) * 2;

		foreach(KeyValuePair<PlayerProperty, float> pair in PlayerPropertyColumns)
		{
			totalColumns += pair.Value;
		}

		size = new Vector2(totalColumns, 200);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;

 		scrollPosition = GUILayout.BeginScrollView(scrollPosition);

		DrawPlayerHeader();

		foreach (Player player in playerRepositoryService)
		{
			// Player state is recomputed just before its row is drawn, on every GUI pass.
			PlayerHelper.ComputePlayerState(player, false);
			DrawPlayer(player);
		}

		GUILayout.EndScrollView();
	}

	private static string GetPlayerProperty(PlayerProperty playerProperty, Player player)
	{
		string text = string.Empty;

		switch(playerProperty)
		{
			case PlayerProperty.SteamID:
				// Prints the account id in hex, or "0x0" when the player has no Steam id.
				text = string.Format("0x{0:x}", player.SteamID != null ? player.SteamID.AccountID : 0);
				break;

			case PlayerProperty.TeamID:
				text = player.TeamIndex.ToString();
				break;

			case PlayerProperty.Name:
				// When the player has an empire, the name is wrapped in rich-text color markup
				// using the empire color.
				text = player.Empire != null
					? Gui.ColorizeText_UnityGUI(player.LocalizedName, player.Empire.Color)
					: player.LocalizedName;
				break;

			case PlayerProperty.Type:
				text = player.Type.ToString();
				break;

			case PlayerProperty.Location:
				text = player.Location.ToString();
				break;

			case PlayerProperty.AiExecMode:
				text = player.AiExecutionMode.ToString();
				break;

			case PlayerProperty.State:
				text = player.State.ToString();
				break;

			case PlayerProperty.NetSync:
				text = player.SynchronizationState.ToString();
				break;

			case PlayerProperty.GameClientState:
				// Strips the prefix to keep the value short, and shows nothing for a null or empty
				// state.
				text = string.IsNullOrEmpty(player.GameClientState)
					? string.Empty
					: player.GameClientState.Replace("GameClientState_", string.Empty);
				break;

			default:
				// Reached only by an enum value that has no case above.
				throw new ArgumentOutOfRangeException(playerProperty.ToString());
		}

		return text;
	}

	private void DrawPlayerHeader()
	{
		GUILayout.BeginHorizontal();

		foreach (KeyValuePair<PlayerProperty, float> pair in PlayerPropertyColumns)
		{
			// Each header is the enum member name in bold rich text.
			GUILayout.Label(string.Format("<b>{0}</b>", pair.Key), GUILayout.Width(pair.Value));
		}

		GUILayout.EndHorizontal();
	}
	
	private void DrawPlayer(Player player)
	{
		GUILayout.BeginHorizontal();

		foreach (KeyValuePair<PlayerProperty, float> pair in PlayerPropertyColumns)
		{
			GUILayout.Label(GetPlayerProperty(pair.Key, player), GUILayout.Width(pair.Value));
		}

		GUILayout.EndHorizontal();
	}
}
