/*
 * Small status panel showing the active player's empire, the current view layer, the current
 * cursor type, and the names of the game server and client states. BuildContext takes a snapshot
 * of all these values from their services and the session. RenderWindowBody draws only that
 * snapshot, so changes appear after BuildContext runs again. Each optional line is skipped when
 * its value is null or empty.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

/// <summary>
/// UI panel showing the active empire, view layer, cursor and game states.
/// </summary>
public class DebugUIWindow_ViewLayers : DebugUIWindow_Draggable
{
	private Empire empire;

	private Cyrotor.Unity.View.Cursor cursor;

	private StaticString layer;

	private FiniteState serverState;

	private FiniteState clientState;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}

		this.empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (this.empire == null)
		{
			return false;
		}

		ICursorService cursorService = Services.GetService<ICursorService>();
		if (cursorService == null)
		{
			return false;
		}

		// The cursor may be null; rendering checks for that before drawing its line.
		this.cursor = cursorService.CurrentCursor;
		ILayerService layerService = Services.GetService<ILayerService>();
		if (layerService == null)
		{
			return false;
		}

		this.layer = layerService.LayerDescriptorCurrent;
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService == null)
		{
			return false;
		}

		// A direct cast rather than "as", so a session of another type throws instead of making
		// BuildContext return false.
		Session session = (Session)sessionService.Session;
		// Either the server or the client may be absent; its state then stays null and its line is
		// hidden.
		this.serverState = (session.GameServer != null) ? session.GameServer.CurrentState : null;
		this.clientState = (session.GameClient != null) ? session.GameClient.CurrentState : null;
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(200f, 130f);
	}

	protected override void RenderWindowBody()
	{
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		// The previous color is saved and restored, so only the empire label is tinted with the
		// empire color.
		Color color = GUI.color;
		GUI.color = this.empire.Color;
		GUILayout.Label(this.empire.ToString(), DebugUIController.ContentSkin.GetStyle("SmallRightLabel"), new GUILayoutOption[0]);
		GUI.color = color;
		if (!StaticString.IsNullOrEmpty(this.layer))
		{
			GUILayout.Label((string)this.layer, DebugUIController.ContentSkin.GetStyle("SmallRightLabel"), new GUILayoutOption[0]);
		}

		if (this.cursor != null)
		{
			// Shows the cursor's runtime type name rather than any state it holds.
			GUILayout.Label(this.cursor.GetType().ToString(), DebugUIController.ContentSkin.GetStyle("SmallRightLabel"), new GUILayoutOption[0]);
		}

		if (this.serverState != null)
		{
			// The "GameServerState_" part is removed from the type name and " (S)" is appended; a
			// state type named GameServerState_X shows as "X (S)".
			GUILayout.Label(this.serverState.GetType().ToString().Replace("GameServerState_", string.Empty) + " (S)", DebugUIController.ContentSkin.GetStyle("SmallRightLabel"), new GUILayoutOption[0]);
		}

		if (this.clientState != null)
		{
			// Same trimming for the client state, marked " (C)".
			GUILayout.Label(this.clientState.GetType().ToString().Replace("GameClientState_", string.Empty) + " (C)", DebugUIController.ContentSkin.GetStyle("SmallRightLabel"), new GUILayoutOption[0]);
		}

		GUILayout.EndVertical();
	}
}
