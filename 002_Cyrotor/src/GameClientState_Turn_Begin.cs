/*
 * Starts a client turn. Begin caches the Steam and event services, starts a coroutine, adds the
 * turn cursor key and updates Steam rich presence. The coroutine runs each empire's turn-begin
 * passes with a refresh after each. It then refreshes diplomatic pressure, calls the client
 * begin-turn hooks of the diplomacy, contextual diplomacy, victory, pirates, trading and minigame
 * services, and finally updates empire ranks and victory alerts. Run steps the coroutine once per
 * call. When it finishes, Run goes to GameClientState_Introduction if the introduction has not
 * been passed, otherwise to GameClientState_Turn_Main.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using UnityCoroutine = Cyrotor.Unity.UnityCoroutine;

public class GameClientState_Turn_Begin : GameClientState
{
	#region Fields
	
	private IEventService eventService;
	/// <summary>
	/// Held as a weak reference, so RefreshRichPresence checks both the reference and its Target
	/// before use.
	/// </summary>
	private Cyrotor.WeakReference<ISteamService> steamService;
	private Cyrotor.Coroutine coroutine;

	#endregion
	
	public GameClientState_Turn_Begin(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region Properties
	
	private IEventService EventService
	{
		get
		{
			return this.eventService;
		}

		set
		{
			this.eventService = value;
		}
	}

	#endregion

	#region GameClientState Members
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.steamService = Services.GetServiceWeakRef<ISteamService>();
		this.eventService = Services.GetService<IEventService>();

		this.coroutine = UnityCoroutine.StartCoroutine(this.RunAsync());
		
		this.AddMouseCursorKey("Turn_End");
		this.RefreshRichPresence();
	}

	public override void End(bool abort)
	{
		base.End(abort);

		// End drops the cached services, so they are only valid between Begin and End.
		this.steamService = null;

		this.eventService = null;

		this.RemoveMouseCursorKey("Turn_End");
	}

	public override void Run()
	{
		base.Run();

		// Begin always creates the coroutine, so no null check is needed before stepping it.
		this.coroutine.Run();

		if (this.coroutine.IsFinished)
		{
			// GameClientState_Introduction sets this flag in its Begin. Only turn starts before
			// that see it as false.
			if (this.GameClient.Game.IntroductionPassed == false)
			{
				this.GameClient.PostStateChange(typeof(GameClientState_Introduction));
			}
			else
			{
				this.GameClient.PostStateChange(typeof(GameClientState_Turn_Main));
			}
		}
	}

	#endregion

	private IEnumerator RunAsync()
	{
		int empireIndex = 0;
		while (empireIndex < this.GameClient.Game.Empires.Length)
		{
			Empire empire = this.GameClient.Game.Empires[empireIndex];
			// Each empire's passes complete before that empire is refreshed and the next one
			// starts.
			yield return empire.DoPasses("GameClientState_Turn_Begin");

			empire.Refresh(true);
			++empireIndex;
		}

		IDiplomaticPressureService diplomaticPressureService = Services.GetService<IDiplomaticPressureService>();
		Game.AssertNotNull(diplomaticPressureService);
		diplomaticPressureService.RefreshSystemsValues();

		IDiplomacyService diplomacyService = Services.GetService<IDiplomacyService>();
		// The begin-turn diplomacy hook runs only when the diplomacy service also implements
		// IDiplomacyControl.
		IDiplomacyControl diplomacyControl = diplomacyService as IDiplomacyControl;
		if (diplomacyControl != null)
		{
			diplomacyControl.OnClientBeginTurn();
		}

		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.ClientBeginTurn();

		IVictoryManagementService manager = Services.GetService<IVictoryManagementService>();
		Game.AssertNotNull(manager);
		manager.ClientBeginTurn();

		IPiratesManagementService piratesManager = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManager);
		piratesManager.ClientBeginTurn();

		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.ClientBeginTurn();

		IMinigamesManagementService minigamesManager = Services.GetService<IMinigamesManagementService>();
		Game.AssertNotNull(minigamesManager);
		minigamesManager.ClientBeginTurn();

		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		// Ranks and alerts are refreshed after every other begin-turn hook, and only if the
		// service is present.
		if (victoryManagementService != null)
		{
			victoryManagementService.ClientRefreshEmpireRanks();
			victoryManagementService.ClientCheckForAlerts();
		}
	}

	private void RefreshRichPresence()
	{
		// If Steam, its target or its friends interface is unavailable, a warning is logged and
		// presence is left unchanged.
		if (this.steamService == null || this.steamService.Target == null || this.steamService.Target.SteamFriends == null)
		{
			Runtime.LogWarning("SteamService is null. Cannot set rich presence.");
			return;
		}

		// The lobby turn counts from zero and is shown plus one. A missing turn defaults to 0,
		// which displays as 1.
		string value = Gui.Localize("%RichPresenceInGame", this.GameClient.Session.GetLobbyData(LobbyData.SessionName), this.GameClient.Session.GetLobbyData(LobbyData.Turn, 0) + 1);
		this.steamService.Target.SteamFriends.SetRichPresence("status", value);
	}
}
