/*
 * Ends turns automatically for a chosen number of turns, from a debug window whose settings are
 * kept in PlayerPrefs. Initialize, reached through BuildContext, subscribes to the game service.
 * Through GameChange it then picks up the end-turn control, the session's game server outside
 * single sessions, and the synchronization service. RenderWindowBody edits the settings and sets
 * isAutoTurnActivate, which Update polls each frame to end turns while the client is in its main
 * turn state. The log and desync handlers only raise needToStop, which Update acts on in its next
 * frame. Releasing the game calls Unload, so the next BuildContext initializes again.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

public class DebugUIWindow_AutoTurn : DebugUIWindow_Draggable
{
	/// <summary>
	/// Target turn count for a run. It is 10 unless a saved preference or the text field replaces
	/// it.
	/// </summary>
	private int numberOfTurn;

	/// <summary>
	/// Seconds each main turn must last before it is ended. A value of 0 or less ends turns as soon
	/// as possible.
	/// </summary>
	private float minimalDelay;

	private bool blockOnError;

	private bool blockOnDesync;

	/// <summary>
	/// Turns ended in the current run. The Start button resets it, and Update compares it with
	/// numberOfTurn.
	/// </summary>
	private int turnCounter;

	private float timer;

	private bool isAutoTurnActivate;

	/// <summary>
	/// Raised by the error and desync handlers. Update stops the run and clears the flag.
	/// </summary>
	private bool needToStop;

	private IEndTurnControl endturnControl;

	private Session session;

	private GameServer gameServer;

	private IGameService gameService;

	/// <summary>
	/// Time of the previous delay step. DateTime.MaxValue means the delay clock has not started for
	/// the current turn.
	/// </summary>
	private DateTime lastUpdate;

	private Game game;

	private Cyrotor.WeakReference<ISynchronizationService> synchronizationService;

	private bool initialized;

	private bool IsEnabled
	{
		get
		{
			return this.game != null;
		}
	}

	public DebugUIWindow_AutoTurn()
	{
		this.numberOfTurn = 10;
	}

	/// <summary>
	/// Initializes only once. If Initialize fails, the window reports no context and tries again on
	/// the next call.
	/// </summary>
	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		if (!this.initialized)
		{
			this.initialized = this.Initialize();
			if (!this.initialized)
			{
				return false;
			}
		}
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(200f, 140f);
		Diagnostics.MessageLogged += this.Diagnostics_MessageLogged;
		// When a preference is missing, the window falls back to 10 turns, no delay and both
		// blocking options off.
		this.numberOfTurn = PlayerPrefs.GetInt(this.GetPlayerPrefKey("NumberOfTurns"), 10);
		this.minimalDelay = PlayerPrefs.GetFloat(this.GetPlayerPrefKey("MinimalDelay"), 0f);
		this.blockOnError = PlayerPrefs.GetInt(this.GetPlayerPrefKey("BlockOnError"), 0) != 0;
		this.blockOnDesync = PlayerPrefs.GetInt(this.GetPlayerPrefKey("BlockOnDesync"), 0) != 0;
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		// The settings are locked during a run, so the turn count and delay cannot change mid-run.
		GUI.enabled = (this.IsEnabled && !this.isAutoTurnActivate);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("Number of turns", new GUILayoutOption[0]);
		string enteredText = GUILayout.TextField(this.numberOfTurn.ToString(), new GUILayoutOption[]
		{
			GUILayout.Width(50f)
		});
		// Saves only when the text changed. A failed int.TryParse stores 0, so clearing the field
		// saves 0 turns.
		if (enteredText != this.numberOfTurn.ToString())
		{
			int.TryParse(enteredText, out this.numberOfTurn);
			PlayerPrefs.SetInt(this.GetPlayerPrefKey("NumberOfTurns"), this.numberOfTurn);
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("Minimal turn duration", new GUILayoutOption[0]);
		// The "R" format makes the shown text match the stored float exactly, so the comparison
		// below catches only real edits.
		enteredText = GUILayout.TextField(this.minimalDelay.ToString("R"), new GUILayoutOption[]
		{
			GUILayout.Width(50f)
		});
		if (enteredText != this.minimalDelay.ToString("R"))
		{
			float.TryParse(enteredText, out this.minimalDelay);
			PlayerPrefs.SetFloat(this.GetPlayerPrefKey("MinimalDelay"), this.minimalDelay);
		}
		GUILayout.EndHorizontal();
		GUI.skin = null;
		bool blockOnErrorToggle = GUILayout.Toggle(this.blockOnError, "Block on error", new GUILayoutOption[0]);
		bool blockOnDesyncToggle = GUILayout.Toggle(this.blockOnDesync, "Block on desync", new GUILayoutOption[0]);
		GUI.skin = DebugUIController.ContentSkin;
		if (blockOnErrorToggle != this.blockOnError)
		{
			this.blockOnError = blockOnErrorToggle;
			PlayerPrefs.SetInt(this.GetPlayerPrefKey("BlockOnError"), (!this.blockOnError) ? 0 : 1);
		}
		if (blockOnDesyncToggle != this.blockOnDesync)
		{
			this.blockOnDesync = blockOnDesyncToggle;
			PlayerPrefs.SetInt(this.GetPlayerPrefKey("BlockOnDesync"), (!this.blockOnDesync) ? 0 : 1);
		}
		GUI.enabled = this.IsEnabled;
		if (this.isAutoTurnActivate)
		{
			// The label shows the turns left: with 10 turns and 3 done it reads "Stop (7)".
			if (GUILayout.Button("Stop (" + (this.numberOfTurn - this.turnCounter) + ")", new GUILayoutOption[0]))
			{
				this.isAutoTurnActivate = false;
			}
		}
		else if (GUILayout.Button("Start auto turn", new GUILayoutOption[0]))
		{
			// Clears the counter, the timer and any stop request left over from an earlier run.
			this.needToStop = false;
			this.isAutoTurnActivate = true;
			this.timer = 0f;
			this.turnCounter = 0;
		}
		GUILayout.EndVertical();
		GUILayout.Space(8f);
		GUI.enabled = true;
		GUI.skin = null;
	}

	private void Update()
	{
		if (!this.IsEnabled && !this.isAutoTurnActivate)
		{
			return;
		}
		if (this.isAutoTurnActivate && this.endturnControl != null)
		{
			// The stop conditions are checked first, so a stop request takes effect before another
			// turn ends.
			if (this.turnCounter >= this.numberOfTurn || this.needToStop)
			{
				this.isAutoTurnActivate = false;
				this.needToStop = false;
				return;
			}
			// A checksum mismatch stops the run even when blockOnDesync is off. gameServer is only
			// set outside single sessions.
			if (this.gameServer != null && this.gameServer.SyncState == SynchronizationState.ChecksumMismatch)
			{
				this.isAutoTurnActivate = false;
				return;
			}
			if (this.endturnControl.LastGameClientState is GameClientState_Turn_Main)
			{
				// The first frame of a new main turn only records the time, so the delay is
				// counted from here.
				if (this.lastUpdate == DateTime.MaxValue)
				{
					this.lastUpdate = DateTime.Now;
					return;
				}
				// Adds up real elapsed time. With minimalDelay 2 and frames 0.5 s apart, four
				// frames bring timer to 2.0, and the next frame ends the turn.
				if (this.minimalDelay > 0f && this.timer < this.minimalDelay)
				{
					DateTime now = DateTime.Now;
					TimeSpan timeSpan = now - this.lastUpdate;
					this.timer += (float)timeSpan.TotalSeconds;
					this.lastUpdate = now;
					return;
				}
				// If EndTurn returns false, nothing is reset and the call is tried again next
				// frame.
				if (this.endturnControl.EndTurn())
				{
					this.timer = 0f;
					this.turnCounter++;
					this.lastUpdate = DateTime.MaxValue;
				}
			}
		}
	}

	/// <summary>
	/// Returns false without subscribing when no game service exists yet. A game that already
	/// exists is handled at once, because its Create event has already passed.
	/// </summary>
	private bool Initialize()
	{
		this.gameService = Services.GetService<IGameService>();
		if (this.gameService == null)
		{
			return false;
		}
		this.gameService.GameChange += this.GameService_GameChange;
		if (this.gameService.Game != null)
		{
			this.GameChange(this.gameService.Game);
		}
		return true;
	}

	private void GameChange(IGame game)
	{
		if (game != null)
		{
			this.game = (game as Game);
			if (this.game == null)
			{
				return;
			}
			this.endturnControl = (Services.GetService<IEndTurnService>() as IEndTurnControl);
			IService service = Services.GetService<ISessionService>();
			ISessionService sessionService = service as ISessionService;
			this.session = (sessionService.Session as Session);
			if (this.session.GameServer != null && this.session.SessionMode != SessionMode.Single)
			{
				this.gameServer = (this.session.GameServer as GameServer);
			}
			this.synchronizationService = Services.GetServiceWeakRef<ISynchronizationService>();
			if (this.synchronizationService != null && this.synchronizationService.Target != null)
			{
				this.synchronizationService.Target.SynchronizationStateChanged += this.ISynchronizationService_SynchronizationStateChanged;
			}
		}
		else
		{
			this.Unload();
		}
	}

	/// <summary>
	/// Any action other than Create counts as the game going away and leads to Unload.
	/// </summary>
	private void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		if (e.Action == GameChangeAction.Create)
		{
			this.GameChange(e.Game);
		}
		else
		{
			this.GameChange(null);
		}
	}

	private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		if (!this.blockOnDesync)
		{
			return;
		}
		if (e.SyncState == SynchronizationState.ChecksumMismatch)
		{
			this.needToStop = true;
		}
	}

	/// <summary>
	/// When blockOnError is on, errors, exceptions and asserts request a stop. Warnings and plain
	/// logs are ignored, and any other log type throws ArgumentOutOfRangeException.
	/// </summary>
	private void Diagnostics_MessageLogged(Diagnostics.LogMessage message)
	{
		if (!this.blockOnError)
		{
			return;
		}
		LogType logType = message.LogType;
		switch (logType)
		{
		case LogType.Error:
		case LogType.Exception:
		case LogType.Assert:
			this.needToStop = true;
			break;
		case LogType.Warning:
		case LogType.Log:
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Clears initialized, so the next BuildContext subscribes again and waits for a new game. Any
	/// active run is stopped.
	/// </summary>
	private void Unload()
	{
		if (this.synchronizationService != null && this.synchronizationService.Target != null)
		{
			this.synchronizationService.Target.SynchronizationStateChanged -= this.ISynchronizationService_SynchronizationStateChanged;
			this.synchronizationService = null;
		}
		if (this.gameService != null)
		{
			this.gameService.GameChange -= this.GameService_GameChange;
		}
		this.gameService = null;
		this.initialized = false;
		this.game = null;
		this.isAutoTurnActivate = false;
		this.endturnControl = null;
		this.session = null;
		this.gameServer = null;
	}
}
