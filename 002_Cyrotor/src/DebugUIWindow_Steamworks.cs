/*
 * Debug window showing Steam user, application and friend details through the Steamworks interop
 * layer. RenderWindowBody stops with a red message when Steam is not running; otherwise it draws
 * the user, application and friend list sections in that order. The friend list is rebuilt from
 * Steam every frame: each friend's id, persona name and state go into a Friend value, the list is
 * sorted with offline friends last, and two toggles show or hide the online and offline groups.
 * Several Steam calls are wrapped in try/catch, so a failing call shows a red error label where
 * its value would be.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Interop.Steamworks;

public class DebugUIWindow_Steamworks : DebugUIWindow_Draggable
{
	// --- FIELDS ----------------------
	private static float		labelLength			= 175f;

	private UnityEngine.Vector2	friendlistScroll	= new UnityEngine.Vector2();
	/// <summary>
	/// Online friends are shown by default and offline friends are hidden until toggled. Both flags
	/// persist between frames.
	/// </summary>
	private bool				showOnlineFriends	= true;
	private bool				showOfflineFriends	= false;

	// --- AWAKE -----------------------
	/// <summary>
	/// Awaken this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// Default window size of 300 by 595 pixels.
		this.size = new UnityEngine.Vector2(300, 595);
	}

	// --- RENDER ----------------------
	/// <summary>
	/// Renders the window body.
	/// </summary>
	protected override void RenderWindowBody()
	{
		UnityEngine.GUI.skin = DebugUIController.ContentSkin;

		if (!Cyrotor.Interop.Steamworks.SteamAPI.IsSteamRunning)
		{
			UnityEngine.GUILayout.Label("<color=red>Steam is not running.</color>");
			return;
		}

		this.DrawUser();
		this.DrawSettings();
		this.DrawFriends();
	}

	/// <summary>
	/// Draws the user GUI.
	/// </summary>
	private void DrawUser()
	{
		UnityEngine.GUILayout.Box("User", DebugUIController.ContentSkin.GetStyle("Title"), new UnityEngine.GUILayoutOption[] { UnityEngine.GUILayout.ExpandWidth(true) });

		// Without a Steam user object, the section shows only its title.
		if (Cyrotor.Interop.Steamworks.SteamAPI.SteamUser == null)
		{
			return;
		}

		SteamID steamID = Cyrotor.Interop.Steamworks.SteamAPI.SteamUser.SteamID;

		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label("Username", UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		UnityEngine.GUILayout.Label(string.Format("<color=white>{0}</color>", Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.GetFriendPersonaName(steamID)), new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.EndHorizontal();

		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label("SteamID", UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		// The account id is printed in lower-case hexadecimal with a 0x prefix. For example, 255
		// shows as 0xff.
		UnityEngine.GUILayout.Label(string.Format("<color=white>0x{0:x}</color>", steamID.AccountID), new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws the settings GUI.
	/// </summary>
	private void DrawSettings()
	{
		UnityEngine.GUILayout.Box("Application", DebugUIController.ContentSkin.GetStyle("Title"), new UnityEngine.GUILayoutOption[] { UnityEngine.GUILayout.ExpandWidth(true) });

		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label("ModDir", UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		UnityEngine.GUILayout.Label(string.Format("<color=white>{0}</color>", Runtime.ModDir), new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.EndHorizontal();

		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label("Version", UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		UnityEngine.GUILayout.Label(string.Format("<color=white>{0}</color>", Runtime.Version), new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.EndHorizontal();

		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label("AppID", UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));

		// Each risky read sits inside its row's BeginHorizontal/EndHorizontal pair, so an
		// exception replaces only the value label and the layout group is still closed.
		try
		{
			UnityEngine.GUILayout.Label(string.Format("<color=white>{0}</color>", Cyrotor.Interop.Steamworks.SteamAPI.SteamUtils.AppID), new UnityEngine.GUILayoutOption[0]);
		}
		catch
		{
			UnityEngine.GUILayout.Label("<color=red>error</color>");
		}

		UnityEngine.GUILayout.EndHorizontal();

		UnityEngine.GUILayout.BeginHorizontal();
		UnityEngine.GUILayout.Label("Language", UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));

		try
		{
			UnityEngine.GUILayout.Label(string.Format("<color=white>{0}</color>", Cyrotor.Interop.Steamworks.SteamAPI.SteamApps.GetCurrentGameLanguage()), new UnityEngine.GUILayoutOption[0]);
		}
		catch
		{
			UnityEngine.GUILayout.Label("<color=red>error</color>");
		}

		UnityEngine.GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws the friends GUI.
	/// </summary>
	private void DrawFriends()
	{
		int friendCount = 0;

		try
		{
			// If this call fails, the count stays 0. The list below is then empty, and only an
			// error label appears above the title.
			friendCount = Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.GetFriendCount((EFriendFlags)0xffff);
		}
		catch
		{
			UnityEngine.GUILayout.Label("<color=red>error</color>");
		}

		UnityEngine.GUILayout.Box("Friend List", DebugUIController.ContentSkin.GetStyle("Title"), new UnityEngine.GUILayoutOption[] { UnityEngine.GUILayout.ExpandWidth(true) });

		List<Friend> friends = new List<Friend>();
		for (int i = 0; i < friendCount; ++i)
		{
			// GetFriendByIndex gets the same flag mask as GetFriendCount, so the indexes cover the
			// same set of friends that was counted.
			SteamID steamID = Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.GetFriendByIndex(i, (EFriendFlags)0xffff);
			string	name	= Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.GetFriendPersonaName(steamID);
			EPersonaState	state	= Cyrotor.Interop.Steamworks.SteamAPI.SteamFriends.GetFriendPersonaState(steamID);

			friends.Add(new Friend(steamID, name, state));
		}

		// Offline friends go after all others; the rest are ordered by state value, then by name
		// ignoring case. For example, two friends in the same online state named "bob" and "Alice"
		// sort as Alice, then bob.
		friends.Sort((Friend a, Friend b) =>
		{
			// Force offline states to the bottom
			if (a.State == EPersonaState.k_EPersonaStateOffline && b.State != EPersonaState.k_EPersonaStateOffline)
			{
				return 1;
			}

			if (b.State == EPersonaState.k_EPersonaStateOffline && a.State != EPersonaState.k_EPersonaStateOffline)
			{
				return -1;
			}

			// Sort by state first (to properly sort the different online states)
			int stateSort = a.State.CompareTo(b.State);
			if (stateSort != 0)
			{
				return stateSort;
			}

			// Then sort by name
			return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
		});

		this.friendlistScroll = UnityEngine.GUILayout.BeginScrollView(this.friendlistScroll);

		// Each count is taken from the full list, so a toggle label shows its total even while
		// that group is collapsed.
		int numOnlineFriends = friends.Count(f => f.State != EPersonaState.k_EPersonaStateOffline);
		UnityEngine.GUILayout.BeginHorizontal();
		this.showOnlineFriends = UnityEngine.GUILayout.Toggle(this.showOnlineFriends, string.Format("Online ({0})", numOnlineFriends), UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		UnityEngine.GUILayout.EndHorizontal();
		if (this.showOnlineFriends)
		{
			// Each group is drawn by a full pass over the sorted list that keeps only friends in
			// that group, so the sort order is preserved within the group.
			for (int i = 0; i < friends.Count; ++i)
			{
				if (friends[i].State != EPersonaState.k_EPersonaStateOffline)
				{
					this.DrawFriend(friends[i]);
				}
			}
		}

		int numOfflineFriends = friends.Count(f => f.State == EPersonaState.k_EPersonaStateOffline);
		UnityEngine.GUILayout.BeginHorizontal();
		this.showOfflineFriends = UnityEngine.GUILayout.Toggle(this.showOfflineFriends, string.Format("Offline ({0})", numOfflineFriends), UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		UnityEngine.GUILayout.EndHorizontal();
		if (this.showOfflineFriends)
		{
			for (int i = 0; i < friends.Count; ++i)
			{
				if (friends[i].State == EPersonaState.k_EPersonaStateOffline)
				{
					this.DrawFriend(friends[i]);
				}
			}
		}


		UnityEngine.GUILayout.EndScrollView();
	}

	/// <summary>
	/// Draws one friend row: the name and state in a rich-text color chosen by persona state,
	/// followed by the account id in hexadecimal.
	/// </summary>
	private void DrawFriend(Friend friend)
	{
		string color;
		// Each listed persona state maps to its own hex color string. Any other state falls back
		// to the default case.
		switch (friend.State)
		{
			case EPersonaState.k_EPersonaStateOffline:
				color = "808080";
				break;
			case EPersonaState.k_EPersonaStateOnline:
				color = "00c000";
				break;
			case EPersonaState.k_EPersonaStateBusy:
				color = "ff0000";
				break;
			case EPersonaState.k_EPersonaStateAway:
				color = "00c0ff";
				break;
			case EPersonaState.k_EPersonaStateSnooze:
				color = "0080ff";
				break;
			default:
				color = "ffffff";
				break;
		}


		UnityEngine.GUILayout.BeginHorizontal();
		// The state's enum name has its k_EPersonaState prefix removed, so an online friend shows
		// as "Name (Online)".
		UnityEngine.GUILayout.Label(string.Format("<color=#{2}>{0} ({1})</color>", friend.Name, friend.State.ToString().Replace("k_EPersonaState", string.Empty), color), UnityEngine.GUILayout.Width(DebugUIWindow_Steamworks.labelLength));
		UnityEngine.GUILayout.Label(string.Format("0x{0:x}", friend.SteamID.AccountID), new UnityEngine.GUILayoutOption[0]);
		UnityEngine.GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Read-only snapshot of one friend, built fresh each frame and used only for sorting and
	/// drawing.
	/// </summary>
	private struct Friend
	{
		public readonly SteamID SteamID;
		public readonly EPersonaState State;
		public readonly string Name;

		public Friend(SteamID steamID, string name, EPersonaState state)
		{
			this.SteamID = steamID;
			this.Name = name;
			this.State = state;
		}
	}
}
