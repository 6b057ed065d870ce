/*
 * Implements the lobby state machine for a session. Each state subscribes to session events in
 * Begin, unsubscribes in End, and moves on by posting the next state type through
 * Session.PostStateChange. The base class sends the local player's ready toggle to OpenedAndReady
 * or Opened. It also stores countdowns as the Ready and ReadyTime lobby keys and raises a static
 * event that locks or unlocks the lobby GUI. In multiplayer the host writes these shared keys and
 * other members react to LobbyDataChange, going from Opened (through Synchronizing if time is not
 * synced) to Ready, Counting, Launching and Launched; single and local modes skip the countdown
 * through Run.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using UnityEngine;
using Coroutine = Cyrotor.Coroutine;

public class SessionState : FiniteState
{
	public delegate void LockLobbyGUIEventHandler(bool locked);

	public SessionState(Session session)
	{
		this.Session = session;
		// Subscribed when the state is constructed rather than in Begin, and dropped by
		// Session_SessionChange once the session reports Opened.
		this.Session.SessionChange += Session_SessionChange;
	}

	~SessionState()
	{
		this.Session = null;
	}

	public static event LockLobbyGUIEventHandler OnLockLobbyUI;

	protected Session Session { get; private set; }

	public override void Begin(params object[] parameters)
	{
		Session.Log("{0}.Begin()", GetType().Name);
		base.Begin(parameters);
		// While a state is active it reacts to the local ready toggle; End removes the handler
		// again, so only the current state responds.
		Session.OnLocalPlayerReady += Session_OnLocalPlayerReady;
	}

	public override void End(bool abort)
	{
		Session.Log("{0}.End()", GetType().Name);
		base.End(abort);
		Session.OnLocalPlayerReady -= Session_OnLocalPlayerReady;
	}

	protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		var action = e.Action;
		switch (action)
		{
			case SessionChangeAction.Opened:
				Session.SessionChange -= Session_SessionChange;
				break;
		}
	}

	/// <summary>
	/// Only human slots that are not ready make this false; non-human slots are ignored, and an
	/// empty slot list gives true.
	/// </summary>
	protected bool IsEveryoneReady()
	{
		var slotProvider = (ILobbySlotProvider)this.Session;
		foreach (LobbySlot slot in slotProvider)
		{
			if (!slot.IsReady && slot.IsHuman)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Skips the update when Ready is already set, unless restart is true; otherwise ReadyTime
	/// becomes Session.Time plus 10, e.g. 100 gives 110. StartLongCountdown is identical but adds
	/// 30.
	/// </summary>
	protected void StartCountdown(bool restart = false)
	{
		if (!this.Session.GetLobbyData<bool>(LobbyData.Ready, false) || restart)
		{
			// Unlocks the GUI so a restarted countdown does not keep a lock set during an earlier
			// countdown's final seconds.
			this.LockLobbyUI(false);
			this.Session.SetLobbyData(LobbyData.Ready, true);
			this.Session.SetLobbyData(LobbyData.ReadyTime, Session.Time + SessionState.CountdownDuration);
		}
	}

	protected void StartLongCountdown(bool restart = false)
	{
		if (!this.Session.GetLobbyData<bool>(LobbyData.Ready, false) || restart)
		{
			this.LockLobbyUI(false);
			this.Session.SetLobbyData(LobbyData.Ready, true);
			this.Session.SetLobbyData(LobbyData.ReadyTime, Session.Time + SessionState.LongCountdownDuration);
		}
	}

	/// <summary>
	/// Negative once ReadyTime has passed; if ReadyTime was never set the default 0 yields minus
	/// Session.Time.
	/// </summary>
	protected double GetRemainingCountdown()
	{
		var time = this.Session.GetLobbyData<float>(LobbyData.ReadyTime, 0f);
		return time - Session.Time;
	}

	protected void StopCountdown()
	{
		this.Session.SetLobbyData(LobbyData.Ready, false);
		this.LockLobbyUI(false);
	}

	/// <summary>
	/// Returns the requested value so callers can store the new lock state in the same assignment
	/// that raises the event.
	/// </summary>
	protected bool LockLobbyUI(bool locked)
	{
		if (SessionState.OnLockLobbyUI != null)
		{
			SessionState.OnLockLobbyUI(locked);
		}
		return locked;
	}

	private void Session_OnLocalPlayerReady(bool ready)
	{
		this.Session.PostStateChange(ready ? typeof(SessionState_OpenedAndReady) : typeof(SessionState_Opened));
	}

	protected const double LockUITime = 5.0;
	/// <summary>
	/// Seconds: the short countdown is used when every human is ready, the long one when some are
	/// not or membership changes.
	/// </summary>
	protected const double CountdownDuration = 10.0;
	protected const double LongCountdownDuration = 30.0;
}

/// <summary>
/// Holds a ready member while a launch is in progress: it clears local ready and locks the GUI,
/// then waits for GameInProgress (to OpenedAndReady, which goes on to launching) or an owner change
/// (back to Opened).
/// </summary>
public class SessionState_OpenAndWait : SessionState
{
	public SessionState_OpenAndWait(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Session.LobbyDataChange += Session_LobbyDataChange;
		Session.LobbyOwnerChange += Session_LobbyOwnerChange;
		Session.SetLocalMemberReady(false);
		LockLobbyUI(true);
		Session.LogWarning("[TODO] PleaseWaitPanel.Show()");
	}

	public override void End(bool abort)
	{
		base.End(abort);
		LockLobbyUI(false);
		Session.LogWarning("[TODO] PleaseWaitPanel.Hide()");
		if (Session != null)
		{
			Session.LobbyDataChange -= Session_LobbyDataChange;
			Session.LobbyOwnerChange -= Session_LobbyOwnerChange;
		}
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		// Convert.ToBoolean turns the raw e.Data into a bool; only a true GameInProgress causes
		// the move.
		if (e.Key == Cyrotor.Unity.Session.LobbyData.GameInProgress && Convert.ToBoolean(e.Data))
		{
			Session.PostStateChange(typeof(SessionState_OpenedAndReady));
		}
	}

	private void Session_LobbyOwnerChange(object sender, LobbyOwnerChangeEventArgs e)
	{
		Session.PostStateChange(typeof(SessionState_Opened));
	}
}

/// <summary>
/// State for a member who is not ready. Single and local sessions move on at once if the local
/// player is already ready; multiplayer sessions reset readiness and then decide whether to
/// synchronize or follow a countdown.
/// </summary>
public class SessionState_Opened : SessionState
{
	// Fields
	private ITimeSynchronizationService timeSyncService;

	public SessionState_Opened(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Session.LobbyDataChange += Session_LobbyDataChange;
		switch (Session.SessionMode)
		{
			case SessionMode.Single:
			case SessionMode.Local:
				this.BeginSingle();
				break;

			case SessionMode.Private:
			case SessionMode.Protected:
			case SessionMode.Public:
			case SessionMode.Friend:
				this.BeginMulti();
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
		Session.LobbyDataController.Reprocess();
	}

	public override void End(bool abort)
	{
		base.End(abort);
		Session.LobbyDataChange -= Session_LobbyDataChange;
	}

	private void BeginSingle()
	{
		if (Session.LocalPlayerReady)
		{
			Session.PostStateChange(typeof(SessionState_OpenedAndReady));
		}
	}

	private void BeginMulti()
	{
		Session.SetLocalMemberReady(false);
		LockLobbyUI(false);
		// The host clears Ready, Launching, GameInProgress and the server ID, so returning to Opened
		// cancels any countdown or launch shown in the lobby.
		if (Session.IsHosting)
		{
			StopCountdown();
			Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.Launching, false);
			Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.GameInProgress, false);
			Session.SetLobbyData(LobbyData.GameServerSteamID, 0u);
		}
		// Fetched on each Begin; AssertNotNull guards the property read that follows.
		timeSyncService = Services.GetService<ITimeSynchronizationService>();
		Session.AssertNotNull(timeSyncService);
		// Only non-hosts wait for synchronization, because the countdown they will show compares
		// ReadyTime with the synchronized clock.
		if (!Session.IsHosting && !timeSyncService.PartiallySynchronized)
		{
			Session.PostStateChange(typeof(SessionState_Synchronizing));
			return;
		}
		// Joins a countdown that is already running rather than waiting for the next Ready change.
		if (Session.GetLobbyData<bool>(LobbyData.Ready, false))
		{
			Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
		}
	}

	/// <summary>
	/// Only Ready turning true matters here; Ready turning false leaves the state unchanged.
	/// </summary>
	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (e.Key == LobbyData.Ready)
		{
			if (Session.GetLobbyData<bool>(LobbyData.Ready, false))
			{
				Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
			}
		}
	}
}

/// <summary>
/// Counts down to the shared ReadyTime. Once synchronized time passes it, the host sets Launching,
/// and a true Launching moves any member to OpenedAndLaunching. The host also resets the countdown
/// as slots or lobby membership change.
/// </summary>
public class SessionState_OpenedAndCounting : SessionState
{
	public SessionState_OpenedAndCounting(Session session)
		: base(session)
	{
		// Kept as the slot-provider view so its collection-change event can be added in Begin and
		// removed in End.
		this.lobbySlotProvider = session;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.notify = false;
		this.lobbyGUILocked = false;
		// Snapshot of ReadyTime; it changes only when the lobby reports a ReadyTime that differs
		// by more than 0.1 s.
		this.launchTime = Session.GetLobbyData<float>(LobbyData.ReadyTime, 0f);
		this.chatClientService = Services.GetService<IChatClientService>();
		this.timeSynchronizationService = Services.GetService<ITimeSynchronizationService>();
		// Run advances this coroutine while it is unfinished.
		this.countdownCoroutine = Coroutine.StartCoroutine(Countdown(), null);
		Session.LobbyDataChange += Session_LobbyDataChange;
		Session.LobbyChatUpdate += Session_LobbyChatUpdate;
		this.lobbySlotProvider.OnCollectionChange += ILobbySlotProvider_OnCollectionChange;
	}

	public override void Run()
	{
		base.Run();
		// Without a countdown, the first Run goes straight to launching.
		switch (Session.SessionMode)
		{
			case SessionMode.Single:
			case SessionMode.Local:
				Session.PostStateChange(typeof(SessionState_OpenedAndLaunching));
				break;

			case SessionMode.Private:
			case SessionMode.Protected:
			case SessionMode.Public:
			case SessionMode.Friend:
				// notify keeps the host from writing Launching more than once per entry into this
				// state.
				if ((Session.IsHosting) && (this.timeSynchronizationService.Time > this.launchTime) && (!this.notify))
				{
					Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.Launching, true);
					this.notify = true;
				}
				if (!this.countdownCoroutine.IsFinished)
				{
					this.countdownCoroutine.Run();
				}
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		LockLobbyUI(false);
		this.lobbySlotProvider.OnCollectionChange -= ILobbySlotProvider_OnCollectionChange;
		Session.LobbyDataChange -= Session_LobbyDataChange;
		Session.LobbyChatUpdate -= Session_LobbyChatUpdate;
		this.timeSynchronizationService = null;
		this.chatClientService = null;
	}

	/// <summary>
	/// Announces whole seconds in local system chat with a sound, once per value: every second
	/// below 10 and multiples of 5 above, never 0. Example: with 10.4 s left threshold is 10; at
	/// 9.99 s the rounded 10 is announced and threshold becomes round(8.99) = 9.
	/// </summary>
	private IEnumerator Countdown()
	{
		double remainingSeconds = this.launchTime - this.timeSynchronizationService.Time;
		// threshold is the next rounded second to consider; nothing is checked until the remaining
		// time falls to it.
		double threshold = Mathf.RoundToInt((float)remainingSeconds);


		while (remainingSeconds > 0.0)
		{
			remainingSeconds = this.launchTime - this.timeSynchronizationService.Time;
			if (threshold >= remainingSeconds)
			{
				int secondsLeft = Mathf.RoundToInt((float)remainingSeconds);
				// lastDisplayValue prevents repeats when rounding gives the same second on
				// consecutive steps.
				if (secondsLeft != this.lastDisplayValue && secondsLeft != 0 && (secondsLeft < 10 || secondsLeft % 5 == 0))
				{
					this.lastDisplayValue = secondsLeft;
					var chatMessage = new ChatMessage(Gui.Localize("%LobbyCountdownUpdate", secondsLeft.ToString()), ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
					this.chatClientService.PostMessage(chatMessage);
					IAudioService audioService = Services.GetService<IAudioService>();
					Gui.AssertNotNull(audioService);
					audioService.Post2DEvent(502788058u);
				}
				threshold = Mathf.RoundToInt((float)remainingSeconds - 1f);
			}

			// Locks the GUI within the last 5 seconds and unlocks it if a new ReadyTime pushes the
			// launch further away; lobbyGUILocked stops the event firing every step.
			if (remainingSeconds <= 5.0 && !this.lobbyGUILocked)
			{
				this.lobbyGUILocked = LockLobbyUI(true);
			}
			if (remainingSeconds > 5.0 && this.lobbyGUILocked)
			{
				this.lobbyGUILocked = LockLobbyUI(false);
			}

			yield return null;
		}
		yield break;
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (e.Key == Cyrotor.Unity.Session.LobbyData.Launching)
		{
			if (Session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.Launching, false))
			{
				Session.PostStateChange(typeof(SessionState_OpenedAndLaunching));
			}
		}
		else if (e.Key == LobbyData.Ready || e.Key == LobbyData.ReadyTime)
		{
			if (Session.GetLobbyData<bool>(LobbyData.Ready, false))
			{
				// The 0.1 s tolerance stops a rewritten but equal ReadyTime from restarting the
				// announcements.
				if (Math.Abs(this.launchTime - this.Session.GetLobbyData<float>(LobbyData.ReadyTime, 0f)) > 0.1)
				{
					this.launchTime = this.Session.GetLobbyData<float>(LobbyData.ReadyTime, 0f);
					this.countdownCoroutine = Coroutine.StartCoroutine(this.Countdown(), null);
				}
			}
			else
			{
				this.Session.PostStateChange(this.Session.LocalPlayerReady ? typeof(SessionState_OpenedAndReady) : typeof(SessionState_Opened));
			}
		}
	}

	/// <summary>
	/// Host only. When all humans are ready, the short countdown restarts; otherwise a changed slot
	/// that is not ready, with under 10 s left, gets the long one. Example: 4 s left and a slot
	/// turns unready, so ReadyTime becomes now plus 30.
	/// </summary>
	private void ILobbySlotProvider_OnCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (Session.IsHosting)
		{
			if (IsEveryoneReady())
			{
				// restart is true, so ReadyTime is reset even with Ready already set: with 3 s
				// left, the launch moves back to 10 s.
				StartCountdown(true);
				return;
			}
			var lobbySlot = e.Element as LobbySlot;
			if (lobbySlot != null && !lobbySlot.IsReady && GetRemainingCountdown() < SessionState.CountdownDuration)
			{
				StartLongCountdown(true);
			}
		}
	}

	/// <summary>
	/// Host only. Leave, disconnect, kick or ban picks the short or long countdown by whether the
	/// remaining humans are all ready; a member entering always gets the long one; any other value
	/// throws.
	/// </summary>
	private void Session_LobbyChatUpdate(object sender, LobbyChatUpdateEventArgs e)
	{
		if (Session.IsHosting)
		{
			switch (e.ChatMemberStateChange)
			{
				case LobbyChatUpdateStateChange.Left:
				case LobbyChatUpdateStateChange.Disconnected:
				case LobbyChatUpdateStateChange.Kicked:
				case LobbyChatUpdateStateChange.Banned:
				{
					if (IsEveryoneReady())
					{
						StartCountdown(true);
						return;
					}
					StartLongCountdown(true);
					return;
				}
				case LobbyChatUpdateStateChange.Entered:
					StartLongCountdown(true);
					return;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	// Fields
	private bool notify;
	private bool lobbyGUILocked;
	private int lastDisplayValue;
	private float launchTime;
	private Coroutine countdownCoroutine;
	private ILobbySlotProvider lobbySlotProvider;
	private IChatClientService chatClientService;
	private ITimeSynchronizationService timeSynchronizationService;
}

/// <summary>
/// Final lobby state: it clears system-type chat messages, which include the countdown and
/// synchronization notices posted by other states, and records GameLaunchedOnce in lobby data.
/// </summary>
public class SessionState_OpenedAndLaunched : SessionState
{
	// Fields
	private static Predicate<ChatMessage> dap;

	public SessionState_OpenedAndLaunched(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		var chatClientService = Services.GetService<IChatClientService>();
		// Bitwise test on Option; a message that carries TypeSystem together with other flags is
		// removed as well.
		chatClientService.RemoveMessages(
			m => (m.Option & ChatMessageOption.TypeSystem) == ChatMessageOption.TypeSystem);
		Session.SetLobbyData(LobbyData.GameLaunchedOnce, true);
	}
}

/// <summary>
/// Steps LaunchAsync once per Run call and moves to OpenedAndLaunched once it finishes;
/// Coroutine_Exception is passed as its exception callback and logs the error.
/// </summary>
public class SessionState_OpenedAndLaunching : SessionState
{
	// Fields
	private Coroutine coroutine;

	public SessionState_OpenedAndLaunching(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(LaunchAsync(), Coroutine_Exception);
		this.Session.SetLocalMemberReady(true);
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine != null)
		{
			this.coroutine.Run();
			if (this.coroutine.IsFinished)
			{
				this.coroutine = null;
				this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunched));
			}
		}
	}

	/// <summary>
	/// Shows the loading window, yields a step, lets the host prepare settings and launch the
	/// server, yields again, then launches the client on every member.
	/// </summary>
	private IEnumerator LaunchAsync()
	{
		Diagnostics.Log("LaunchAsync()");
		Diagnostics.MultiplayerProgress.Clear();
		Gui.GuiService.HideAllWindows(false);
		LoadingWindow loadingScreen = Gui.GuiService.GetWindow<LoadingWindow>(true);
		Gui.GuiService.ShowWindow(loadingScreen, false);
		yield return null;
		if (this.Session.IsHosting)
		{
			IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
			// Runs on the host only, just before the server launch.
			gameSettingService.UnrandomizedSettings();
			((IGameServerLauncher)(this.Session)).Launch();
		}
		yield return null;
		((IGameClientLauncher)(this.Session)).Launch();
		yield break;
	}

	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Diagnostics.LogError("Exception raised: {0}\n{1}", e.Exception.Message, e.Exception.StackTrace);
	}
}

/// <summary>
/// State for a ready local player. It marks the member ready, then checks lobby data in order: a
/// game in progress, a launch in progress (non-host), then a countdown.
/// </summary>
public class SessionState_OpenedAndReady : SessionState
{
	public SessionState_OpenedAndReady(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.Session.LobbyDataChange += Session_LobbyDataChange;
		this.Session.SetLocalMemberReady(true);
		bool flag = this.Session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.GameInProgress, false);
		if (flag)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching));
			return;
		}
		flag = this.Session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.Launching, false);
		// The host skips this case, so it never waits for its own launch.
		if (flag && !this.Session.IsHosting)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenAndWait));
			return;
		}
		if (this.Session.SessionMode != SessionMode.Single && this.Session.SessionMode != SessionMode.Local)
		{
			if (this.Session.IsHosting)
			{
				if (IsEveryoneReady())
				{
					StartCountdown(false);
				}
				else
				{
					StartLongCountdown(false);
				}
			}
			else
			{
				if (this.Session.GetLobbyData<bool>(LobbyData.Ready, false))
				{
					this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
				}
			}
		}
	}

	/// <summary>
	/// Single and local modes reach Counting on the first Run, and Counting goes on to launching;
	/// multiplayer falls back to Opened if local readiness is lost.
	/// </summary>
	public override void Run()
	{
		base.Run();
		switch (this.Session.SessionMode)
		{
			case SessionMode.Single:
			case SessionMode.Local:
				Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
				break;

			case SessionMode.Private:
			case SessionMode.Protected:
			case SessionMode.Public:
			case SessionMode.Friend:
				if (!this.Session.LocalPlayerReady)
				{
					this.Session.PostStateChange(typeof(SessionState_Opened));
				}
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.Session.LobbyDataChange -= Session_LobbyDataChange;
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (e.Key == LobbyData.Ready)
		{
			if (this.Session.GetLobbyData<bool>(LobbyData.Ready, false))
			{
				this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
			}
		}
	}
}

/// <summary>
/// Entry state while the session opens; it only logs.
/// </summary>
public class SessionState_Opening : SessionState
{
	public SessionState_Opening(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Session.Log("The session is being opened...");
	}
}

/// <summary>
/// Waiting state for a non-host whose time is not partially synchronized: it posts a local system
/// message on entry and exit and polls the service on each Run.
/// </summary>
public class SessionState_Synchronizing : SessionState
{
	// Fields
	private ITimeSynchronizationService timeSyncService;

	private IChatClientService chatClientService;

	public SessionState_Synchronizing(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.timeSyncService = Services.GetService<ITimeSynchronizationService>();
		Session.AssertNotNull(this.timeSyncService);
		this.chatClientService = Services.GetService<IChatClientService>();
		Session.AssertNotNull(this.chatClientService);
		var chatMessage = new ChatMessage(Gui.Localize("%LobbyChatSynchronizing"), ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
		this.chatClientService.PostMessage(chatMessage);
	}

	public override void End(bool abort)
	{
		base.End(abort);
		var chatMessage = new ChatMessage(Gui.Localize("%LobbyChatSynchronized"), ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
		this.chatClientService.PostMessage(chatMessage);
	}

	public override void Run()
	{
		// Once partially synchronized, the member joins a running countdown or returns to Opened.
		if (this.timeSyncService.PartiallySynchronized)
		{
			if (this.Session.GetLobbyData<bool>(LobbyData.Ready, false))
			{
				this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting));
			}
			else
			{
				this.Session.PostStateChange(typeof(SessionState_Opened));
			}
		}
	}
}
