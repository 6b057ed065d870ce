/*
 * Lists Steam multiplayer lobbies and lets the player join one. Showing the window asks the
 * matchmaking service for a lobby list and switches to the Refreshing state. The Steam callback
 * then fills two lists: every visible lobby, and the subset of those that refuse connections. It
 * then returns to Idle, drops a selection that is no longer listed, and marks the window dirty so
 * Refresh rebuilds the table and reselects the line. Both the state setter and the selection
 * setter call RefreshButtons, so Join, Refresh and Fix Mods always follow the current state and
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;
using Cyrotor.Unity.Steam;


public class JoinGameScreen : GuiWindow, IInputHandler
{
	/// <summary>
	/// Refreshing is set only after a lobby list request was accepted, and the request's callback
	/// sets Idle again.
	/// </summary>
	private enum State
	{
		Idle,
		Refreshing
	}

	public static readonly StaticString TableGuiElementID = "JoinGameSessionListTable";

	public GuiTable Table;

	public AgeTransform LineViewport;

	public AgeTransform TableBackground;

	public AgeTransform JoinButton;

	public AgeTransform RefreshButton;

	public AgePrimitiveImage StaticRefreshIcon;

	public AgeModifierSet RefreshAnimation;
	
	public AgeTransform FixModsButton;

	/// <summary>
	/// Filled on first access by the TableGuiElement property using TableGuiElementID.
	/// </summary>
	private TableGuiElement tableGuiElement;

	/// <summary>
	/// Weak references are assigned in Load and re-resolved by the matching properties whenever
	/// they are missing or dead.
	/// </summary>
	private Cyrotor.WeakReference<ISteamMatchMakingService> matchMakingService;

	private Cyrotor.WeakReference<IRuntimeService> runtimeService;

	private Cyrotor.WeakReference<ISessionService> sessionService;

	private GameObject gameLogo;

	private State state;

	/// <summary>
	/// Handle of the pending lobby list request; zero means no request, both when Steam refuses one
	/// and after the callback ran.
	/// </summary>
	private ulong steamAPICall;

	private LobbyInfo selectedLobby;

	/// <summary>
	/// Holds every visible lobby, including those that refuse connections; invalidLobbyInfo holds
	/// only the refusing ones and is passed to Table.Refresh as its second list.
	/// </summary>
	private List<object> validLobbyInfo = new List<object>();

	private List<object> invalidLobbyInfo = new List<object>();

	public TableGuiElement TableGuiElement
	{
		get
		{
			if (this.tableGuiElement == null)
			{
				this.tableGuiElement = (Gui.GetGuiElement(TableGuiElementID) as TableGuiElement);
				Gui.AssertNotNull(this.tableGuiElement);
			}
			return this.tableGuiElement;
		}
	}

	public LobbyInfo SelectedLobby
	{
		get
		{
			return this.selectedLobby;
		}
		// Setting the selection re-evaluates the buttons, so Join enablement and the Fix Mods
		// tooltip track the chosen lobby.
		private set
		{
			this.selectedLobby = value;
			this.RefreshButtons();
		}
	}

	private ISteamMatchMakingService MatchMakingService
	{
		get
		{
			// On failure the field is cleared and null is returned after a warning, so callers
			// must check for null before use.
			if (this.matchMakingService == null || !this.matchMakingService.IsAlive)
			{
				this.matchMakingService = Services.GetServiceWeakRef<ISteamMatchMakingService>();
				if (this.matchMakingService == null || !this.matchMakingService.IsAlive)
				{
					Game.LogWarning("Steam matchmaking is null; make sure your Steam client is running...");
					this.matchMakingService = null;
					return null;
				}
			}
			return this.matchMakingService.Target;
		}
	}

	private IRuntimeService RuntimeService
	{
		get
		{
			if (this.runtimeService == null || !this.runtimeService.IsAlive)
			{
				this.runtimeService = Services.GetServiceWeakRef<IRuntimeService>();
				if (this.runtimeService == null || !this.runtimeService.IsAlive)
				{
					Game.LogWarning("Failed to get the RuntimeService");
					this.runtimeService = null;
					return null;
				}
			}
			return this.runtimeService.Target;
		}
	}

	private ISessionService SessionService
	{
		get
		{
			if (this.sessionService == null || !this.sessionService.IsAlive)
			{
				this.sessionService = Services.GetServiceWeakRef<ISessionService>();
				if (this.sessionService == null || !this.sessionService.IsAlive)
				{
					Game.LogWarning("Failed to get the SessionService");
					this.sessionService = null;
					return null;
				}
			}
			return this.sessionService.Target;
		}
	}

	private GameObject GameLogo
	{
		get
		{
			if (this.gameLogo == null)
			{
				// Looked up by scene object name; a failed lookup is retried on the next access.
				this.gameLogo = GameObject.Find("MainMenuLogo");
			}
			return this.gameLogo;
		}
	}

	private State CurrentState
	{
		get
		{
			return this.state;
		}
		set
		{
			this.state = value;
			this.RefreshButtons();
		}
	}

	public bool HandleInput(StaticString inputAction)
	{
		// Right click or Exit returns to the main menu and consumes the input.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			MainMenuScreen window = Gui.GuiService.GetWindow<MainMenuScreen>(true);
			Gui.GuiService.ShowWindow(window, false);
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssignWeakRef<ISteamMatchMakingService>(delegate(Cyrotor.WeakReference<ISteamMatchMakingService> serviceWeakRef)
		{
			this.matchMakingService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IRuntimeService>(delegate(Cyrotor.WeakReference<IRuntimeService> serviceWeakRef)
		{
			this.runtimeService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<ISessionService>(delegate(Cyrotor.WeakReference<ISessionService> serviceWeakRef)
		{
			this.sessionService = serviceWeakRef;
		});
		// The table is bound only after all three services were awaited; setting Idle and a null
		// selection then initializes the buttons.
		this.Table.Bind(base.gameObject, this.TableGuiElement, true, true, false, false);
		this.CurrentState = State.Idle;
		this.SelectedLobby = null;
		yield break;
	}

	protected override void Unload()
	{
		this.Table.Unbind();
		// Detaching here keeps a late lobby list callback from reaching an unloaded window.
		if (this.matchMakingService != null && this.matchMakingService.IsAlive)
		{
			this.matchMakingService.Target.SteamMatchMakingRequestLobbyList -= this.SteamMatchMaking_CallbackRequestLobbyList;
		}
		this.runtimeService = null;
		this.matchMakingService = null;
		this.sessionService = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// With multiplayer disabled the window hides itself at once and requests nothing.
		if (!Application.Preferences.EnableMultiplayer)
		{
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		this.CurrentState = State.Idle;
		this.GameLogo.SetActive(false);
		GuiButtonAligner[] guiButtonAligners = base.GetComponentsInChildren<GuiButtonAligner>();
		for (int i = 0; i < guiButtonAligners.Length; i++)
		{
			guiButtonAligners[i].Align();
		}
		// Places Fix Mods left of Join: right margin 10 and width 120 give a margin of 10*2+120 =
		// 140.
		FixModsButton.PixelMarginRight = JoinButton.PixelMarginRight * 2 + JoinButton.Width;
		// A fresh lobby list is requested each time the window is shown.
		this.RequestLobbyList();
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		this.GameLogo.SetActive(true);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Clearing after the hide ends means the next show starts with no lobby selected.
		this.SelectedLobby = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.Table.Refresh(this.validLobbyInfo, this.invalidLobbyInfo, null);
		this.TableBackground.Height = this.Table.HeadersTable.Height + Mathf.Min(this.Table.LinesTable.Height, this.LineViewport.Height);
		if (this.SelectedLobby != null)
		{
			// The table was just rebuilt, so the selected lobby's line is found again by Steam ID,
			// but only if that lobby allows connections.
			for (int i = 0; i < this.Table.LinesTable.Children.Count; i++)
			{
				GuiTableLine component = this.Table.LinesTable.Children[i].GetComponent<GuiTableLine>();
				if (component != null)
				{
					GuiLobbyInfo guiLobbyInfo = component.Data as GuiLobbyInfo;
					if (guiLobbyInfo != null && guiLobbyInfo.LobbyInfo.IsConnexionAllowed && guiLobbyInfo.LobbyInfo.SteamIDLobby == this.SelectedLobby.SteamIDLobby)
					{
						this.Table.SelectedLine = component;
						break;
					}
				}
			}
		}
		this.RefreshButtons();
	}

	private void RefreshButtons()
	{
		switch (this.CurrentState)
		{
		case State.Idle:
		{
			// Stays null when joining is possible; otherwise holds the first failure found: Steam
			// not running, no selection, or mod configuration not Green.
			StaticString staticString = null;
            FixModsButton.Visible = false;
			ISteamService steamService = Services.GetService<ISteamService>();
			if (steamService.IsSteamRunning)
			{
				if (this.SelectedLobby == null)
				{
					staticString = FailureFlags.NoSelection;
				}
				else
				{
                    // Any state other than Green blocks joining; Yellow also shows Fix Mods with a
                    // tooltip listing the required mods.
                    RuntimeModuleConfigurationState configuration = GuiMod.GetModConfigurationState(this.SelectedLobby.RuntimeConfiguration);
                    if (configuration != RuntimeModuleConfigurationState.Green)
                    {
                        staticString = FailureFlags.ModConfigurationInvalid;
                    }
                    if (configuration == RuntimeModuleConfigurationState.Yellow)
                    {
                        FixModsButton.Visible = true;
                        string requiredMods = GuiMod.FormatRequiredMods(this.SelectedLobby.RuntimeConfiguration, true);
                        FixModsButton.AgeTooltip.Content = Gui.Localize("%ModdingFixModsButtonDescription", requiredMods);
                    }
				}
			}
			else
			{
				staticString = FailureFlags.SteamNotRunning;
			}
			this.JoinButton.Enable = (staticString == null);
			if (staticString != null)
			{
				this.JoinButton.AgeTooltip.Content = Gui.FormatFailure("%JoinGameJoinButtonDescription", staticString, null, null, null);
			}
			else
			{
				this.JoinButton.AgeTooltip.Content = Gui.Localize("%JoinGameJoinButtonDescription", new object[0]);
			}
			this.RefreshButton.Enable = true;
			this.StaticRefreshIcon.Visible = true;
			this.RefreshAnimation.ResetModifiers(true, false);
			break;
		}
		// While a request is pending, Join, Refresh and Fix Mods are unusable and the refresh
		// animation plays.
		case State.Refreshing:
			this.JoinButton.Enable = false;
			this.JoinButton.AgeTooltip.Content = Gui.Localize("%JoinGameJoinButtonDescription");
			this.RefreshButton.Enable = false;
			this.FixModsButton.Visible = false;
			this.RefreshAnimation.StartModifiers(true);
			break;
		}
		// This runs after both cases: the static icon shows only when Refresh is enabled, and the
		// animation shows otherwise.
		StaticRefreshIcon.Visible = RefreshButton.Enable;
		RefreshAnimation.AgeTransform.Visible = !this.StaticRefreshIcon.Visible;
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	private void OnClickBackCb(GameObject obj = null)
	{
		this.HandleInput(InputAction.Exit);
	}

	private void OnClickJoinCb(GameObject obj = null)
	{
		if (this.SelectedLobby != null)
		{
			this.OpenLobbyAndWatchSessionOpening(this.SelectedLobby);
		}
	}

	private void OnClickRefreshCb(GameObject obj = null)
	{
		this.RequestLobbyList();
	}

	/// <summary>
	/// Hides this window, then opens the modding screen preset with the selected lobby's
	/// configuration so the player can match it.
	/// </summary>
	private void OnFixModsCb(GameObject obh)
	{
		Gui.GuiService.HideWindow(this, false);
		if (this.SelectedLobby != null)
		{
			ModdingScreen window = Gui.GuiService.GetWindow<ModdingScreen>(true);
			window.AvailableModsPanel.CustomConfiguration = this.SelectedLobby.RuntimeConfiguration;
			Gui.GuiService.ShowWindow(window, true);
		}
	}

	private void OpenLobbyAndWatchSessionOpening(LobbyInfo lobbyInfo)
	{
		// Joining happens only with a Green mod configuration; otherwise, or without a runtime
		// service, the call does nothing.
		if (RuntimeService != null)
		{
            RuntimeModuleConfigurationState configuration = GuiMod.GetModConfigurationState(lobbyInfo.RuntimeConfiguration);
            if (configuration == RuntimeModuleConfigurationState.Green)
            {
                // Hands off to the runtime state machine with the lobby's Steam ID and false as
                // arguments for RuntimeState_Lobby.
                RuntimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), new object[] {
					lobbyInfo.SteamIDLobby,
					false
				});
			}
		}
	}

	private void RequestLobbyList()
	{
		// Lists are cleared first, so the table empties even when no request can be sent.
		this.validLobbyInfo.Clear();
		this.invalidLobbyInfo.Clear();
		ISteamService steamService = Services.GetService<ISteamService>();
		if (this.MatchMakingService != null && steamService.IsSteamRunning)
		{
			// The result count comes from the registry entry, defaulting to int.MaxValue, and the
			// search covers lobbies worldwide.
			this.MatchMakingService.SteamMatchMaking.AddRequestLobbyListResultCountFilter(Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Steam/LobbyListResultCount", int.MaxValue));
			this.MatchMakingService.SteamMatchMaking.AddRequestLobbyListDistanceFilter(Cyrotor.Interop.Steamworks.SteamMatchMaking.ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
			this.steamAPICall = this.MatchMakingService.SteamMatchMaking.RequestLobbyList();
			if (this.steamAPICall != 0UL)
			{
				// Removing before adding keeps repeated refreshes from subscribing the handler
				// twice.
				this.MatchMakingService.SteamMatchMakingRequestLobbyList -= this.SteamMatchMaking_CallbackRequestLobbyList;
				this.MatchMakingService.SteamMatchMakingRequestLobbyList += this.SteamMatchMaking_CallbackRequestLobbyList;
				this.MatchMakingService.RegisterRequestLobbyListCallback(this.steamAPICall);
				this.CurrentState = State.Refreshing;
			}
			else
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Steam, "Failed to request the list of lobbies.");
			}
			this.Dirty = true;
		}
	}

	private void SteamMatchMaking_CallbackRequestLobbyList(object sender, SteamMatchMakingRequestLobbyListEventArgs e)
	{
		Diagnostics.Log(Diagnostics.Flags.Steam, "Request Lobby List : " + e.Message.m_nLobbiesMatching + " result(s).");
		// Indexes run from zero to the matching count Steam reported; each lobby is read from the
		// matchmaking service by index.
		for (int i = 0; i < (long)((ulong)e.Message.m_nLobbiesMatching); i++)
		{
			Cyrotor.Interop.Steamworks.SteamID lobbyByIndex = this.MatchMakingService.SteamMatchMaking.GetLobbyByIndex(i);
			if (lobbyByIndex != null && lobbyByIndex.IsValid)
			{
				GuiLobbyInfo guiLobbyInfo = new GuiLobbyInfo(this.MatchMakingService, lobbyByIndex);
				// Visible lobbies all go into the main list; those refusing connections are also
				// added to the invalid list.
				if (guiLobbyInfo != null && guiLobbyInfo.LobbyInfo != null && guiLobbyInfo.LobbyInfo.IsVisible)
				{
					this.validLobbyInfo.Add(guiLobbyInfo);
					if (!guiLobbyInfo.LobbyInfo.IsConnexionAllowed)
					{
						this.invalidLobbyInfo.Add(guiLobbyInfo);
					}
				}
			}
		}
		// The handler detaches itself, so each request delivers at most one result set here.
		this.MatchMakingService.SteamMatchMakingRequestLobbyList -= this.SteamMatchMaking_CallbackRequestLobbyList;
		this.steamAPICall = 0UL;
		this.CurrentState = State.Idle;
		// A selected lobby missing from the new list is cleared through the setter, which also
		// disables Join.
		if (this.SelectedLobby != null)
		{
			bool isStillListed = false;
			for (int j = 0; j < this.validLobbyInfo.Count && !isStillListed; j++)
			{
				if (((GuiLobbyInfo)this.validLobbyInfo[j]).LobbyInfo.SteamIDLobby == this.SelectedLobby.SteamIDLobby)
				{
					isStillListed = true;
				}
			}
			if (!isStillListed)
			{
				this.SelectedLobby = null;
			}
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Only lines carrying GuiLobbyInfo data change the selection.
	/// </summary>
	private void OnLineSelection(GuiTableLine line)
	{
		GuiLobbyInfo guiLobbyInfo = line.Data as GuiLobbyInfo;
		if (guiLobbyInfo != null)
		{
			this.SelectedLobby = guiLobbyInfo.LobbyInfo;
		}
	}

	/// <summary>
	/// Double-clicking joins directly without changing SelectedLobby, using the same
	/// Green-configuration check as the Join button.
	/// </summary>
	private void OnLineDoubleClick(GuiTableLine line)
	{
		GuiLobbyInfo guiLobbyInfo = line.Data as GuiLobbyInfo;
		if (guiLobbyInfo != null)
		{
			this.OpenLobbyAndWatchSessionOpening(guiLobbyInfo.LobbyInfo);
		}
	}
}
