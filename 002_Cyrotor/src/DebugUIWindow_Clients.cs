/*
 * Lists the game server's client connections, one row each, showing the remote account ID, the
 * connection state and the client state text. BuildContext needs a session service, a Session and
 * a GameServer; if any of them is missing, the window has no context.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DebugUIWindow_Clients : DebugUIWindow_Draggable
{
	private GameServer gameServer;

	private Vector2 scoll;

	public override bool BuildContext()
	{
		// Cleared first, so a failed build leaves no stale server from an earlier session.
		this.gameServer = null;
		if (!base.BuildContext())
		{
			return false;
		}
		IService service = Services.GetService<ISessionService>();
		if (service == null)
		{
			return false;
		}
		ISessionService sessionService = service as ISessionService;
		Session session = sessionService.Session as Session;
		if (session == null)
		{
			return false;
		}
		this.gameServer = (session.GameServer as GameServer);
		return !(this.gameServer == null);
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(700f, 200f);
	}

	protected override void RenderWindowBody()
	{
		this.scoll = GUILayout.BeginScrollView(this.scoll, new GUILayoutOption[0]);
		// Rows follow the order in which the connection dictionary enumerates its values.
		foreach (GameClientConnection clientConnection in this.gameServer.GameClientConnections.Values)
		{
			this.DrawClientLine(clientConnection);
		}
		GUILayout.EndScrollView();
	}

	private void DrawHeader(GameClientConnection clientConnection)
	{
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("SteamID", new GUILayoutOption[0]);
		GUILayout.Label("State", new GUILayoutOption[0]);
		GUILayout.Label("GCS", new GUILayoutOption[0]);
		GUILayout.EndHorizontal();
	}

	private void DrawClientLine(GameClientConnection clientConnection)
	{
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		// The account ID is shown in bold as eight hex digits, e.g. 255 appears as 0x000000ff.
		GUILayout.Label(string.Format("<b>0x{0:x8}</b>", clientConnection.SteamIDRemote.AccountID), new GUILayoutOption[]
		{
			GUILayout.Width(100f)
		});
		GUILayout.Label(clientConnection.GameClientConnectionState.ToString(), new GUILayoutOption[]
		{
			GUILayout.Width(200f)
		});
		// The client state text is cut at its first comma, so "A,B" is shown as "A". Text without
		// a comma is shown whole.
		if (clientConnection.GameClientState.Contains(","))
		{
			GUILayout.Label(clientConnection.GameClientState.Substring(0, clientConnection.GameClientState.IndexOf(',')), new GUILayoutOption[]
			{
				GUILayout.Width(380f)
			});
		}
		else
		{
			GUILayout.Label(clientConnection.GameClientState, new GUILayoutOption[]
			{
				GUILayout.Width(380f)
			});
		}
		GUILayout.EndHorizontal();
	}
}
