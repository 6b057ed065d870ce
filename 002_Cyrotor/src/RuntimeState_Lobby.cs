/*
 * Runs the game lobby while the runtime is in this state. Begin reads its parameters, resets the
 * session service and asks it for a new session. SessionService_SessionChange then routes the
 * create, open and rejoin actions to OnSessionCreated, OnSessionOpened and OnSessionReopened.
 * Assigning the Session property wires six lobby events, through which player arrivals,
 * departures, lobby data changes and chat queries reach this class. Only the host handles chat
 * queries prefixed 'q:/': it applies them through the Try* methods, replicates changed slots and
 * answers refusals with an 'r:/' message. Shared downloadable content is tracked as bitfields, per
 * member under "sbc" and lobby-wide under "sbs".
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using System.Linq;

public class RuntimeState_Lobby : RuntimeState
{
	/// <summary>
	/// The setter is the single place where lobby event handlers are attached and detached. A new
	/// value first unhooks all six handlers from the old session, so a replaced session can no
	/// longer call in. Assigning null, as End and the Remove action do, leaves no handlers
	/// attached. The same object is also stored as the slot controller, so slot lookups always
	/// target the current session.
	/// </summary>
	private Session Session
	{
		get
		{
			return this.session;
		}
		set
		{
			if (this.session != value)
			{
				if (this.session != null)
				{
					// Uses the property getter, which still returns the old session here because
					// the field is only replaced further down.
					this.Session.LobbyChatMessage -= this.Session_LobbyChatMessage;
					this.Session.LobbyChatUpdate -= this.Session_LobbyChatUpdate;
					this.Session.LobbyDataChange -= this.Session_LobbyDataChange;
					this.Session.LobbyEnter -= this.Session_LobbyEnter;
					this.Session.LobbyMemberDataChange -= this.Session_LobbyMemberDataChange;
					this.Session.LobbyOwnerChange -= this.Session_LobbyOwnerChange;
				}
				this.session = value;
				// The session itself acts as the slot controller. Every slot read and write in
				// this class goes through this field, so it is null whenever Session is null.
				this.lobbySlotController = value;
				if (this.session != null)
				{
					this.Session.LobbyChatMessage += this.Session_LobbyChatMessage;
					this.Session.LobbyChatUpdate += this.Session_LobbyChatUpdate;
					this.Session.LobbyDataChange += this.Session_LobbyDataChange;
					this.Session.LobbyEnter += this.Session_LobbyEnter;
					this.Session.LobbyMemberDataChange += this.Session_LobbyMemberDataChange;
					this.Session.LobbyOwnerChange += this.Session_LobbyOwnerChange;
				}
			}
		}
	}

	/// <summary>
	/// Begin fills this from the service registry. It is only read when not null, because End
	/// clears it.
	/// </summary>
	[Service]
	private IDownloadableContentService DownloadableContentService { get; set; }

	/// <summary>
	/// Kept as a weak reference. Begin uses the target only when IsAlive is true.
	/// </summary>
	private Cyrotor.WeakReference<ISessionService> SessionService { get; set; }

	private object[] Parameters { get; set; }

	/// <summary>
	/// Set when Begin receives a SteamID parameter. OnSessionCreated then joins that lobby instead
	/// of opening a new one.
	/// </summary>
	private SteamID SteamIDLobbyToJoin { get; set; }

	/// <summary>
	/// Set when Begin receives a save descriptor. It decides whether the lobby is rebuilt from a
	/// saved game, and it drives the turn, slots and shared-content choices the host publishes.
	/// </summary>
	private GameSaveDescriptor GameSaveDescriptor { get; set; }

	/// <summary>
	/// Parameters are matched by runtime type and not by position, so the caller can pass them in
	/// any order. When two parameters share a type, the later one wins.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.Parameters = parameters;
		this.GameSaveDescriptor = null;
		this.SteamIDLobbyToJoin = null;
        // The save descriptor, the lobby to join and autoStart are reset on every Begin.
        // sessionMode is not reset, so it keeps its earlier value when no SessionMode parameter is
        // passed.
        this.autoStart = false;
        if (parameters != null)
		{
            for (int i = 0; i < parameters.Length; i++)
			{
                if (parameters[i] is GameSaveDescriptor)
				{
                    this.GameSaveDescriptor = (GameSaveDescriptor)parameters[i];
				}
                else if (parameters[i] is SteamID)
				{
                    this.SteamIDLobbyToJoin = (SteamID)parameters[i];
				}
                else if (parameters[i] is SessionMode)
                {
                    this.sessionMode = (SessionMode)parameters[i];
                }
                else if (parameters[i] is Boolean)
                {
                    this.autoStart = (Boolean)parameters[i];
                }
			}
		}
		// Hands the save (or null for a new game) to the serialization service before the session
		// exists, so a fresh lobby does not inherit an earlier save.
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService != null)
		{
			gameSerializationService.GameSaveDescriptor = this.GameSaveDescriptor;
		}
		this.DownloadableContentService = Services.GetService<IDownloadableContentService>();
		// The SessionChange handler is attached before ReleaseSession and CreateSession are
		// called. A change raised by either call therefore reaches SessionService_SessionChange,
		// which is how OnSessionCreated gets to run.
		this.SessionService = Services.GetServiceWeakRef<ISessionService>();
		if (this.SessionService.IsAlive)
		{
			this.SessionService.Target.SessionChange += this.SessionService_SessionChange;
			this.SessionService.Target.ReleaseSession();
			this.SessionService.Target.CreateSession();
		}
        // Cleanup fixed size arrays
        Array.Clear(this.customFactionCache, 0, this.customFactionCache.Length);
        Array.Clear(this.customFactionDescCache, 0, this.customFactionDescCache.Length);
        Array.Clear(this.customPopCache, 0, this.customPopCache.Length);
	}

	/// <summary>
	/// Ends the state in the reverse order of Begin. Clearing Session detaches the six lobby
	/// handlers, then the session-change handler is removed and the session released.
	/// </summary>
	public override void End(bool abort)
	{
		base.End(abort);
		if (this.Session != null)
		{
			// Goes through the property setter, not the field, so the old session's handlers are
			// unsubscribed.
			this.Session = null;
		}
		if (this.SessionService != null)
		{
			this.SessionService.Target.SessionChange -= this.SessionService_SessionChange;
			this.SessionService.Target.ReleaseSession();
			this.SessionService = null;
		}
		if (this.DownloadableContentService != null)
		{
			this.DownloadableContentService = null;
		}
		// Cleanup fixed size arrays
		Array.Clear(this.customFactionCache, 0, this.customFactionCache.Length);
		Array.Clear(this.customFactionDescCache, 0, this.customFactionDescCache.Length);
		Array.Clear(this.customPopCache, 0, this.customPopCache.Length);
	}

	/// <summary>
	/// Handles a Steam request to join a friend's lobby. It asks the player to confirm, then leaves
	/// the current session by one of two routes, depending on whether a game client is connected.
	/// </summary>
	protected override void OnGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
		base.OnGameLobbyJoinRequested(sender, e);
		// The friend's name can only be looked up while Steam runs. Otherwise the placeholder
		// stays in the confirmation text.
		string str = "unknown";
		if (SteamAPI.IsSteamRunning)
		{
			str = LobbySlot.FindUsername(this.lobbySlotController, new SteamID(e.Message.m_steamIDFriend));
		}
		Gui.GuiService.ShowMessage(Gui.Localize("%ConfirmLobbyJoinRequestDescription", new object[]
		{
			str
		}), MessageBoxType.INFORMATIVE, delegate(object o, MessageBoxResultEventArgs args)
		{
			// Cancel or any non-Ok result leaves the lobby untouched.
			if (args.Result != MessageBoxResult.Ok)
			{
				return;
			}
			// While a game client is connected, the lobby ID is handed to Disconnect with the
			// ClientJoinGame reason, and that disconnection takes over. The session is not closed
			// here.
			if (Session.GameClient != null)
			{
				SteamID lobbyToJoin = new SteamID(e.Message.m_steamIDLobby);
                ((GameClient)this.Session.GameClient).Disconnect(GameDisconnectionReason.ClientJoinGame, 0, null, lobbyToJoin);
                return;
			}
			// With no client connected, the session is closed and the runtime moves out of game.
			// The target lobby ID is passed as a state parameter.
			this.Session.Close();
            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            if (runtimeService != null)
            {
                runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[] { e.Message.m_steamIDLobby });
            }
		}, "%ConfirmLobbyJoinRequestTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	/// <summary>
	/// Applies the lobby-wide "sbs" bitfield to local content flags. Each content item checks the
	/// bit at its Number. For example, "sbs" = 10 (binary 1010) marks items 1 and 3 as Shared and
	/// clears Shared on every other item.
	/// </summary>
	private void OnDownlodableContentSharingChanged()
	{
		if (this.DownloadableContentService != null)
		{
            uint owned = this.Session.GetLobbyData<uint>("sbs", 0);
			foreach (DownloadableContent downloadableContent in this.DownloadableContentService)
			{
                // Shifting a uint by an int uses only the low five bits of the count, so Numbers
                // 32 and above wrap onto lower bits.
                uint bit = 1u << (int)downloadableContent.Number;
				bool sharedByServer = (owned & bit) != 0u;
                if (sharedByServer)
				{
                    downloadableContent.Accessibility |= DownloadableContentAccessibility.Shared;
				}
				else
				{
					downloadableContent.Accessibility &= ~DownloadableContentAccessibility.Shared;
				}
			}
		}
	}

	/// <summary>
	/// Opens the session just created. It either joins a lobby passed to Begin, or opens a new
	/// lobby in the mode taken from the save or from Begin's sessionMode. A host then publishes its
	/// runtime identity and its server-shared content.
	/// </summary>
	private void OnSessionCreated()
	{
		// A lobby to join takes priority over any save or mode passed to Begin.
		if (this.SteamIDLobbyToJoin != null)
		{
			Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "The session has been created; opening the session in 'Public' mode");
            this.Session.Open(this.SteamIDLobbyToJoin);
		}
		else
		{
			Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "The session has been created; opening the session in 'Single' mode (default)...");
			if (this.GameSaveDescriptor != null)
			{
                // Multiplayer saves switch the view to the new-game screen before the lobby opens.
                // Single-mode saves do not.
                switch (this.GameSaveDescriptor.GameSaveSessionDescriptor.SessionMode)
                {
                    case SessionMode.Private:
                    case SessionMode.Friend:
                    case SessionMode.Public:
                        IViewService view = Services.GetService<IViewService>();
                        if (view != null)
                        {
                            view.PostViewChange(typeof(OutGameView), new object[]{typeof(NewGameScreen)});
                        }
                        break;
                }
                // The second argument, 16, is passed in both open paths.
                this.Session.Open(this.GameSaveDescriptor.GameSaveSessionDescriptor.SessionMode, 16);
			}
			else
			{
                this.Session.Open(this.sessionMode, 16);
			}
		}
		// A lobby that this machine cannot open or join (its mode needs Steam, which is not running) ends as a refused join does: the
		// player is told, and goes back out of game.
		if (!this.Session.IsOpened)
		{
			Gui.GuiService.ShowMessage("%CannotJoinSession", MessageBoxType.IMPORTANT, null, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", string.Empty, null);
			Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
			return;
		}
		// As host, the runtime hash and the gameplay-affecting module names go into lobby data.
		// The module names are joined with ';', for example "ModA;ModB". Joining clients can
		// compare these against their own runtime.
		if (this.Session.IsHosting)
		{
            IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
            Runtime.AssertNotNull(runtimeService);
            Runtime.AssertNotNull(runtimeService.Runtime);
            if (!string.IsNullOrEmpty(runtimeService.Runtime.HashKey))
            {
                this.Session.SetLobbyData(LobbyData.RuntimeHash, runtimeService.Runtime.HashKey);
            }
            if (runtimeService != null && runtimeService.Runtime != null)
            {
                string[] runtimeConfiguration = runtimeService.Runtime.GetGameplayAffectingRuntimeModulesName(runtimeService.VanillaModuleName);
                this.Session.SetLobbyData(LobbyData.RuntimeConfiguration, string.Join(";", runtimeConfiguration));
            }
		}
		// CreateSession is the only action for which RefreshDownlodableContentSharing rebuilds a
		// new game's server bits from local content instead of from lobby data.
		if (this.Session.IsHosting)
		{
            this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.CreateSession);
		}
	}

	/// <summary>
	/// Runs once the lobby is open. It publishes this member's client-shared content. As host it
	/// also seeds lobby data and slots, either from the save or from the current game settings.
	/// Finally it starts the game automatically or shows the new-game screen.
	/// </summary>
	private void OnSessionOpened()
	{
		Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "The session has been opened.");
		// Every member, host included, publishes its own "sbc" bits first. That way the host's
		// server refresh below already sees them when it ORs members together.
		this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByClient, SessionChangeAction.OpenSession);
        IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
		if (this.Session.IsHosting)
		{
            this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.OpenSession);
			// The turn comes from the save, or is 0 for a new game.
			session.SetLobbyData(LobbyData.Turn, (this.GameSaveDescriptor != null) ? this.GameSaveDescriptor.Turn : 0);
            if (this.GameSaveDescriptor != null)
			{
				SessionSaveDescriptor gameSaveSessionDescriptor = this.GameSaveDescriptor.GameSaveSessionDescriptor;
				// Every lobby data key stored in the save is copied back. The owner, version and
				// saved-game markers set afterwards therefore override saved values with the same
				// keys.
				IEnumerable<string> lobbyDataKeys = gameSaveSessionDescriptor.GetLobbyDataKeys();
				foreach (string lobbyDataKey in lobbyDataKeys)
				{
					this.Session.SetLobbyData(lobbyDataKey, gameSaveSessionDescriptor.GetLobbyData<string>(lobbyDataKey, null));
				}
                this.Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.Owner, (ulong)this.Session.LobbyOwnerSteamID);
                this.Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.Version, Cyrotor.Unity.Framework.Application.Version.ToLong());
                session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.VersionLabel, Cyrotor.Unity.Framework.Application.Version.Label);
                this.Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.IsSavedGame, true);
                // Reprocess runs after all saved keys are restored, so anything derived from lobby
                // data uses the complete restored set.
                this.Session.LobbyDataController.Reprocess();
                // The slot count comes from the save, and each saved slot descriptor is applied in
                // index order onto the resized controller.
                lobbySlotController.RefreshLobbySlotCount(this.GameSaveDescriptor.GameSaveSessionDescriptor.GetLobbySlotCount());
                for (int i = 0; i < lobbySlotController.Count; i++)
				{
                    this.GameSaveDescriptor.GameSaveSessionDescriptor.GetLobbySlotDescriptor(i).ApplyOn(lobbySlotController[i]);
				}
                // The host needs a slot of its own. A reserved slot matching its ID is preferred;
                // otherwise the first free unlocked slot is used.
                bool slotAttributed = this.AttributeSlotToUser(this.Session.SteamIDUser);
				Runtime.Assert(slotAttributed, "Could not find a slot for host.");
                // A single-mode save readies the local player immediately, and the check at the
                // end of the method skips the new-game screen for it.
                if (this.GameSaveDescriptor.GameSaveSessionDescriptor.SessionMode == SessionMode.Single)
				{
                    this.Session.LocalPlayerReady = true;
				}
			}
			else
			{
				session.SetLobbyData(LobbyData.Turn, 0);
                // Only settings with a non-empty value are written. Settings left unset do not
                // appear in lobby data.
                foreach (GameSettingDefinition gameSetting in Cyrotor.Unity.Framework.Databases.GetDatabase<GameSettingDefinition>())
				{
					string settingValue = gameSettingService.GetSettingValue(gameSetting, false);
					if (!string.IsNullOrEmpty(settingValue))
					{
						this.Session.SetLobbyData(gameSetting.LobbyDataName, settingValue);
					}
				}
                // The slot count is read back from lobby data under CompetitorCount, which the
                // settings loop above may have just written. It is 0 when that key is absent.
                lobbySlotController.RefreshLobbySlotCount(this.Session.GetLobbyData<int>(LobbyData.CompetitorCount, 0));
				bool slotAttributed = this.AttributeSlotToUser(this.Session.SteamIDUser);
				Runtime.Assert(slotAttributed, "Could not find a slot for host.");
			}
		}
		// && binds tighter than ||. So this runs for every multiplayer mode, and for Single only
		// when there is no save. A single-mode saved game skips it, because it was already readied
		// above.
		if (this.Session.SessionMode == SessionMode.Single && this.GameSaveDescriptor == null || this.Session.SessionMode != SessionMode.Single)
		{
            if (this.autoStart)
            {
                this.Session.LocalPlayerReady = true;
            }
            else
            {
                Gui.GuiService.ShowWindow<NewGameScreen>(false);
            }
		}
	}

	/// <summary>
	/// Handles the JoinSession action. In Single mode every slot not held by the local user becomes
	/// an AI slot and all slots are replicated. Other known modes leave the slots alone. Both cases
	/// then refresh shared content.
	/// </summary>
	private void OnSessionReopened()
	{
		Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "The session has been reopened.");
        switch (this.Session.SessionMode)
		{
            case SessionMode.Single:
			{
				// Only the local user's slot stays human. Every other slot is reassigned to AI and
				// its member ID set to Zero; reserved IDs are left in place.
				for (int i = 0; i < lobbySlotController.Count; i++)
				{
                    if (lobbySlotController[i].SteamIDMember == this.Session.SteamIDUser)
					{
						continue;
					}
					lobbySlotController[i].Assignation = LobbySlot.AssignationType.AI;
					lobbySlotController[i].SteamIDMember = SteamID.Zero;
				}


				// Replication runs in a second pass, after every slot has changed, so that no slot
				// is sent in a half-updated state.
				for (int j = 0; j < lobbySlotController.Count; j++)
				{
                    this.Session.ReplicateLobbySlot(lobbySlotController[j]);
				}
				break;
			}
            case SessionMode.Private:
            case SessionMode.Friend:
			{
				break;
			}
            case SessionMode.Public:
			{
				break;
			}
			default:
				// A session mode outside the four known values throws instead of skipping the
				// content refresh.
				throw new ArgumentOutOfRangeException ();
		}
        this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByClient, SessionChangeAction.JoinSession);
		if (this.Session.IsHosting)
		{
            this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.JoinSession);
		}
	}

	/// <summary>
	/// Resizes the slot list to count. A client only mirrors the host's count. Growing on the host
	/// keeps every occupant. When the host shrinks the list, players in removed slots are moved
	/// into remaining slots or kicked.
	/// </summary>
	private void OnNumberOfSlotsChanged(int count)
	{
		if (!this.Session.IsHosting)
		{
            lobbySlotController.RefreshLobbySlotCount(count);
			return;
		}
        // Growing, or keeping the same size, cannot displace anyone, so every slot is simply
        // replicated.
        if (count >= lobbySlotController.Count)
		{
            lobbySlotController.RefreshLobbySlotCount(count);
            foreach (LobbySlot lobbySlot in lobbySlotController)
			{
                this.Session.ReplicateLobbySlot(lobbySlot);
			}
			return;
		}
		// The occupants must be collected before RefreshLobbySlotCount drops their slots. For
		// example, shrinking from 6 to 4 with slots 4 and 5 held collects both players, then tries
		// to place each in slots 0 to 3.
		List<LobbySlot> occupiedSlots = new List<LobbySlot>();
        for (int i = count; i < lobbySlotController.Count; i++)
		{
            if (!lobbySlotController[i].IsFree)
			{
                occupiedSlots.Add(lobbySlotController[i]);
			}
		}
        lobbySlotController.RefreshLobbySlotCount(count);
		foreach (LobbySlot occupiedSlot in occupiedSlots)
		{
			// AttributeSlotToUser prefers a free slot reserved for that user, then takes the first
			// free unlocked slot.
			if (this.AttributeSlotToUser(occupiedSlot.SteamIDMember))
			{
				Runtime.Log("User {0} relocated.", new object[]
				{
					occupiedSlot.SteamIDMember
				});
			}
			else
			{
				Runtime.LogWarning("Couldn't relocate user {0}. Kicking them.", new object[]
				{
					occupiedSlot.SteamIDMember
				});
				// The kick is sent as a lobby chat message in the form "k:/<member id>/<reason
				// key>".
				string kickMessage = string.Format("k:/{0}/{1}", occupiedSlot.SteamIDMember, "%KickReasonCouldNotRelocate");
				this.Session.SendLobbyChatMessage(kickMessage);
			}
		}
        // Every remaining slot is replicated after relocation, including those filled by relocated
        // players.
        foreach (LobbySlot lobbySlot in lobbySlotController)
		{
            this.Session.ReplicateLobbySlot(lobbySlot);
		}
	}

	/// <summary>
	/// Rebuilds one side of content sharing. SharedByClient publishes this member's own available
	/// client-shared items as "sbc". SharedByServer (host only) rebuilds the lobby-wide "sbs" from
	/// a base value plus every member's client bits. Both OR bits computed as 1 shifted by the
	/// content Number; for example Numbers 0 and 2 give 5.
	/// </summary>
	private void RefreshDownlodableContentSharing(DownloadableContentSharing sharing, SessionChangeAction action)
	{
        switch (sharing)
		{
            case DownloadableContentSharing.SharedByClient:
                if (this.DownloadableContentService != null)
                {
                    // Only items that are both SharedByClient and Available count.
                    List<DownloadableContent> list = DownloadableContentService.Where((DownloadableContent downloadableContent) => downloadableContent.Sharing == DownloadableContentSharing.SharedByClient && (downloadableContent.Accessibility & DownloadableContentAccessibility.Available) == DownloadableContentAccessibility.Available).ToList();
                    uint num = 0u;
                    foreach (DownloadableContent current in list)
                {
                        num |= 1u << (int)current.Number;
                    }
                    this.Session.SetLobbyMemberData("sbc", num);
                    Cyrotor.Diagnostics.Log("[DownloadableContent] DownloadableContentSharing.SharedByClient, bitfield = " + num.ToString());
                }
				break;
            // Clients fall through without changing anything. Only the host writes "sbs".
            case DownloadableContentSharing.SharedByServer:
                if (this.Session == null || !this.Session.IsHosting)
				{
					break;
				}
                if (this.DownloadableContentService != null)
                {
                    // Shared is cleared on every item first. OnDownlodableContentSharingChanged at
                    // the end sets it again from the rebuilt bitfield.
                    foreach (DownloadableContent current2 in this.DownloadableContentService)
                    {
                        current2.Accessibility &= ~DownloadableContentAccessibility.Shared;
                    }
                    uint num2 = 0u;
                    // The value read here is only used to log when "sbs" is absent. The base value
                    // is computed separately below.
                    object lobbyData = this.Session.GetLobbyData("sbs");
                    if (object.Equals(lobbyData, null))
                    {
                        Cyrotor.Diagnostics.Log("[DownloadableContent] DownloadableContentSharing.SharedByServer is null.");
                    }
                    // For a saved game, the save's "rdcol" flag chooses the base. When false, the
                    // save's stored "sbs" is reused as is. When true, the base is rebuilt from the
                    // host's available server-shared items.
                    if (this.GameSaveDescriptor != null)
                    {
                        bool lobbyData2 = this.GameSaveDescriptor.GameSaveSessionDescriptor.GetLobbyData<bool>("rdcol", false);
                        if (!lobbyData2)
                        {
                            uint lobbyData3 = this.GameSaveDescriptor.GameSaveSessionDescriptor.GetLobbyData<uint>("sbs", 0u);
                            num2 = lobbyData3;
                            Cyrotor.Diagnostics.Log("[DownloadableContent] DownloadableContentSharing.SharedByServer, bitfield = {0} (GameSaveDescriptor).", new object[]
                            {
                                num2.ToString()
                            });
                        }
                        else
                        {
                            List<DownloadableContent> list2 = DownloadableContentService.Where((DownloadableContent downloadableContent) => downloadableContent.Sharing == DownloadableContentSharing.SharedByServer && (downloadableContent.Accessibility & DownloadableContentAccessibility.Available) == DownloadableContentAccessibility.Available).ToList();
                            foreach (DownloadableContent current3 in list2)
                            {
                                num2 |= 1u << (int)current3.Number;
                            }
                        }
                    }
                    else
				{
                        // A brand-new session starts from the host's own available server-shared
                        // items.
                        if (action == SessionChangeAction.CreateSession)
                        {
                            List<DownloadableContent> list3 = DownloadableContentService.Where((DownloadableContent downloadableContent) => downloadableContent.Sharing == DownloadableContentSharing.SharedByServer && (downloadableContent.Accessibility & DownloadableContentAccessibility.Available) == DownloadableContentAccessibility.Available).ToList();
                            foreach (DownloadableContent current4 in list3)
                            {
                                num2 |= 1u << (int)current4.Number;
                            }
                        }
                        else
                        {
                            // Later refreshes start from the current lobby "sbs" with every
                            // SharedByClient bit removed, so members' client bits are recomputed
                            // instead of accumulating. For example, 6 (items 1 and 2) with item 2
                            // client-shared gives 2 before the members are ORed back in.
                            num2 = this.Session.GetLobbyData<uint>("sbs", 0u);
                            List<DownloadableContent> list4 = DownloadableContentService.Where((DownloadableContent downloadableContent) => downloadableContent.Sharing == DownloadableContentSharing.SharedByClient).ToList();
                            foreach (DownloadableContent current5 in list4)
                            {
                                num2 &= ~(1u << (int)current5.Number);
                            }
                        }
                        Cyrotor.Diagnostics.Log("[DownloadableContent] DownloadableContentSharing.SharedByServer, bitfield = {0} (on action '{1}').", new object[]
                        {
                            num2.ToString(),
                            action.ToString()
                        });
                    }
                    // Multiplayer modes OR in every current member's "sbc" once the lobby ID is
                    // valid. A member who left no longer contributes. Single mode ORs in the
                    // host's own available client-shared items instead.
                    switch (this.Session.SessionMode)
                    {
                        case SessionMode.Private:
                        case SessionMode.Friend:
                        case SessionMode.Public:
                            if (this.Session.SteamIDLobby != null && this.Session.SteamIDLobby.IsValid)
                            {
                                SteamID[] lobbyMembers = this.Session.GetLobbyMembers();
                                for (int i = 0; i < lobbyMembers.Length; i++)
                                {
                                    uint lobbyMemberData = this.Session.GetLobbyMemberData<uint>(lobbyMembers[i], "sbc", 0u);
                                    num2 |= lobbyMemberData;
                                }
                            }
                            break;
                        case SessionMode.Single:
                        {
                            List<DownloadableContent> list5 = DownloadableContentService.Where((DownloadableContent downloadableContent) => downloadableContent.Sharing == DownloadableContentSharing.SharedByClient && (downloadableContent.Accessibility & DownloadableContentAccessibility.Available) == DownloadableContentAccessibility.Available).ToList();
                            uint num3 = 0u;
                            foreach (DownloadableContent current6 in list5)
                            {
                                num3 |= 1u << (int)current6.Number;
                            }
                            num2 |= num3;
                            break;
                        }
                    }
                    Cyrotor.Diagnostics.Log("[DownloadableContent] DownloadableContentSharing.SharedByServer, bitfield = {0} (clients).", new object[]
                    {
                        num2.ToString()
                    });
                    // Published as lobby data. Clients pick the change up in
                    // Session_LobbyDataChange, while the host re-applies it locally just below.
                    this.Session.SetLobbyData("sbs", num2);
                    // The local Shared flags are re-applied for every action.
                    switch (action)
                    {
                        case SessionChangeAction.OpenSession:
                        case SessionChangeAction.JoinSession:
                            this.OnDownlodableContentSharingChanged();
						break;
					default:
                            this.OnDownlodableContentSharingChanged();
						break;
				}
				}
				break;
        }
    }

	/// <summary>
	/// Reacts to members entering, leaving, disconnecting or being kicked. The host rebuilds "sbs"
	/// after each change. On entry the player is placed first and then sharing refreshed; on
	/// leaving, sharing is refreshed before the slot is released.
	/// </summary>
	private void Session_LobbyChatUpdate(object sender, LobbyChatUpdateEventArgs e)
	{
        string username = LobbySlot.FindUsername(lobbySlotController, e.SteamIDUserChanged);
		switch (e.ChatMemberStateChange)
		{
            case LobbyChatUpdateStateChange.EnteredChat:
                this.OnPlayerEntered(e.SteamIDUserChanged);
                if (this.Session != null && this.Session.IsHosting)
                {
                    this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.ApplyOn);
                }
				break;
            // On LeftChat the host refreshes "sbs" before OnPlayerLeft clears the slot.
            case LobbyChatUpdateStateChange.LeftChat:
                if (this.Session != null && this.Session.IsHosting)
                {
                    this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.ApplyOn);
                }
                this.OnPlayerLeft(e.SteamIDUserChanged);
				break;
            // Disconnected and Kicked only log and refresh sharing. Unlike LeftChat, the slot is
            // not released here.
            case LobbyChatUpdateStateChange.Disconnected:
                Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] player '{0}' has disconnected from the lobby", new object[]
				{
					username
				});
                if (this.Session != null && this.Session.IsHosting)
                {
                    this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.ApplyOn);
                }
				break;
            case LobbyChatUpdateStateChange.Kicked:
                Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] player '{0}' has been kicked from the lobby", new object[]
				{
					username
				});
                if (this.Session != null && this.Session.IsHosting)
                {
                    this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.ApplyOn);
                }
				break;
			default:
				// Do nothing
                break;
		}
	}

	/// <summary>
	/// Handles lobby chat traffic. Only the host processes 'q:/' queries, of the form
	/// "q:/&lt;verb&gt;/&lt;slot&gt;/&lt;value&gt;". Each verb maps to a Try* method, and its
	/// result decides whether the sender gets a rejection.
	/// </summary>
	private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
	{
        if (this.Session == null)
		{
			return;
		}
        // A null sender is only logged. The query handling below still runs.
        if (e.SteamIDUser != null)
        {
            Runtime.Log("[ChatMessage] RECV: {0} (from 0x{1:x}).", new object[]
            {
                e.Message.EscapeCurlyBrackets(),
                e.SteamIDUser.AccountID
            });
        }
        else
        {
            Runtime.LogError("Session_LobbyChatMessage e.SteamIDUser is null.");
        }
		if (e.Message.StartsWith("q:/"))
		{
            // Clients ignore queries. Only the host applies them.
            if (!this.Session.IsHosting)
			{
				return;
			}
			// Starts false, so an unknown verb, a handler returning false, or a thrown exception
			// all lead to the rejection sent in finally.
			bool xACK = false;
			try
			{
				// Drops the 3-character "q:/" prefix before splitting on '/'. For example
				// "q:/color/2/5" gives ["color", "2", "5"].
				string queryText = e.Message.Substring(3);
				string[] queryParts = queryText.Split(new char[]
				{
					'/'
				});
                // Verbs are compared ordinally, so case matters: "factionSkin" and "heroSkin" must
                // match exactly.
                if (string.CompareOrdinal(queryParts[0], "join") == 0)
				{
					Runtime.Assert(queryParts.Length == 2);
					int wantedSlotIndex;
					bool parsed = int.TryParse(queryParts[1], out wantedSlotIndex);
					Runtime.Assert(parsed);
                    xACK = this.TryChangeSlot(e.SteamIDUser, wantedSlotIndex);
                }
                else if (string.CompareOrdinal(queryParts[0], "name") == 0)
				{
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					Runtime.Assert(parsed);
                    xACK = this.TryChangeName(slotIndex, ref queryParts[2]);
                }
                else if (string.CompareOrdinal(queryParts[0], "faction") == 0)
				{
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					Runtime.Assert(parsed);
					string factionDescription = null;
					string factionLocDescription = null;
					string populationDescription = null;
                    // The "faction" query consumes whatever custom faction text was cached for
                    // this slot by earlier "customfaction", "customfactiondesc" and "custompop"
                    // queries. The cache entries are cleared, so each cached description is used
                    // for one faction change only.
                    if (slotIndex < customFactionCache.Length && slotIndex < this.customPopCache.Length && slotIndex < this.customFactionDescCache.Length)
					{
                        factionDescription = this.customFactionCache[slotIndex];
                        factionLocDescription = this.customFactionDescCache[slotIndex];
                        populationDescription = this.customPopCache[slotIndex];
                        this.customFactionCache[slotIndex] = null;
                        this.customFactionDescCache[slotIndex] = null;
                        this.customPopCache[slotIndex] = null;
					}
                    // Without cached text the three descriptions stay null, and TryChangeFaction
                    // treats the faction as a database faction.
                    xACK = this.TryChangeFaction(slotIndex, queryParts[2], factionDescription, factionLocDescription, populationDescription);
                }
                else if (string.CompareOrdinal(queryParts[0], "customfaction") == 0)
                {
                    // Caches the custom faction text by slot index until a "faction" query for the
                    // same slot applies it. The reply is always an acknowledgement.
                    Runtime.Assert(queryParts.Length == 3);
                    int slotIndex;
                    bool parsed = int.TryParse(queryParts[1], out slotIndex);
                    Runtime.Assert(parsed);
                    // An index at or past the cache length doubles the array once, keeping
                    // existing entries.
                    if (this.customFactionCache.Length <= slotIndex)
                    {
                        Runtime.LogWarning("More than 12 LobbySlot?", new object[0]);
                        string[] destinationArray = new string[this.customFactionCache.Length * 2];
                        Array.Copy(this.customFactionCache, destinationArray, this.customFactionCache.Length);
                        this.customFactionCache = destinationArray;
                    }
                    this.customFactionCache[slotIndex] = queryParts[2];
                    xACK = true;
                }
                else if (string.CompareOrdinal(queryParts[0], "customfactiondesc") == 0)
                {
                    // The description may itself contain '/', so every part after the slot index
                    // is joined back together. For example "q:/customfactiondesc/2/a/b" caches
                    // "a/b" for slot 2.
                    Runtime.Assert(queryParts.Length >= 3);
                    int slotIndex;
                    bool parsed = int.TryParse(queryParts[1], out slotIndex);
                    Runtime.Assert(parsed);
                    string[] descriptionParts = new string[queryParts.Length - 2];
                    Array.Copy(queryParts, 2, descriptionParts, 0, descriptionParts.Length);
                    string value = string.Join("/", descriptionParts);
                    if (this.customFactionDescCache.Length <= slotIndex)
                    {
                        Runtime.LogWarning("More than 12 LobbySlot?", new object[0]);
                        string[] destinationArray = new string[this.customFactionDescCache.Length * 2];
                        Array.Copy(this.customFactionDescCache, destinationArray, this.customFactionDescCache.Length);
                        this.customFactionDescCache = destinationArray;
                    }
                    this.customFactionDescCache[slotIndex] = value;
                    xACK = true;
                }
                else if (string.CompareOrdinal(queryParts[0], "custompop") == 0)
                {
                    // Unlike the description, only the third part is cached, so any text after a
                    // further '/' is dropped.
                    Runtime.Assert(queryParts.Length > 2);
                    int slotIndex;
                    bool parsed = int.TryParse(queryParts[1], out slotIndex);
                    Runtime.Assert(parsed);
                    if (this.customPopCache.Length <= slotIndex)
                    {
                        Runtime.LogWarning("More than 12 LobbySlot?", new object[0]);
                        string[] destinationArray = new string[this.customPopCache.Length * 2];
                        Array.Copy(this.customPopCache, destinationArray, this.customPopCache.Length);
                        this.customPopCache = destinationArray;
                    }
                    this.customPopCache[slotIndex] = queryParts[2];
                    xACK = true;
                }
                else if (string.CompareOrdinal(queryParts[0], "color") == 0)
				{
					// Both the slot and the color index must parse as integers. The &= keeps
					// parsed false if either parse fails.
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					int colorIndex;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					parsed &= int.TryParse(queryParts[2], out colorIndex);
					Runtime.Assert(parsed);
                    xACK = this.TryChangeColor(slotIndex, colorIndex);
                }
                else if (string.CompareOrdinal(queryParts[0], "lock") == 0)
				{
					// "lock" and "ready" take "true" or "false", parsed by bool.TryParse, which
					// ignores case.
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					bool isLocked;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					parsed &= bool.TryParse(queryParts[2], out isLocked);
					Runtime.Assert(parsed);
                    xACK = this.TryLockSlot(slotIndex, isLocked);
                }
                else if (string.CompareOrdinal(queryParts[0], "ready") == 0)
				{
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					bool isReady;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					parsed &= bool.TryParse(queryParts[2], out isReady);
					Runtime.Assert(parsed);
                    xACK = this.TryReadySlot(slotIndex, isReady);
                }
                else if (string.CompareOrdinal(queryParts[0], "factionSkin") == 0)
				{
					// The skin name is taken as is, with no parsing, and handed on unchecked.
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					string factionCustomSkin;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					factionCustomSkin = queryParts[2];
					Runtime.Assert(parsed);
                    xACK = this.TryChangeFactionShipsCustomSkin(slotIndex, factionCustomSkin);
                }
                else if (string.CompareOrdinal(queryParts[0], "heroSkin") == 0)
				{
					Runtime.Assert(queryParts.Length == 3);
					int slotIndex;
					string heroesCustomSkin;
					bool parsed = int.TryParse(queryParts[1], out slotIndex);
					heroesCustomSkin = queryParts[2];
					Runtime.Assert(parsed);
                    xACK = this.TryChangeHeroShipsCustomSkin(slotIndex, heroesCustomSkin);
                }
			}
			catch (Exception ex)
			{
				// The warning is logged and the exception rethrown. The finally block still runs
				// first, so the sender receives a rejection.
				Runtime.LogWarning("Failed to treat query message '{0}' ({1}).", new object[]
				{
					e.Message,
					ex.GetType()
				});
				throw;
			}
			finally
			{
				if (!xACK)
				{
					// The rejection echoes the sender ID and the full original query:
					// "r:/<sender>/<query>".
					string rejectMessage = string.Format("r:/{0}/{1}", e.SteamIDUser, e.Message);
                    this.Session.SendLobbyChatMessage(rejectMessage);
				}
			}
        }
        else if (e.Message.StartsWith("r:/"))
		{
        }
    }

	/// <summary>
	/// Reacts to two lobby data keys. A CompetitorCount change resizes the slots, and an "sbs"
	/// change re-applies Shared flags on this machine; this is how clients follow the host's
	/// bitfield.
	/// </summary>
	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (this.Session == null)
		{
			return;
		}
		if (e.Key == LobbyData.CompetitorCount)
		{
            // The count is read back from the session instead of the event, so it defaults to 0
            // when the key is absent.
            this.OnNumberOfSlotsChanged(this.Session.GetLobbyData<int>(e.Key, 0));
		}
		if (e.Key == "sbs")
		{
            this.OnDownlodableContentSharingChanged();
		}
	}

	/// <summary>
	/// On entering a lobby, a client validates it before staying. An invalid or inaccessible lobby
	/// closes the session and returns out of game. A valid one applies the host's "sbs" bits. The
	/// host skips all of this.
	/// </summary>
	private void Session_LobbyEnter(object sender, LobbyEnterEventArgs e)
	{
        if (!this.Session.IsHosting)
		{
			SteamID steamIDLobby = new SteamID((ulong)e.SteamIDLobby);
			ISteamMatchMakingService steamMatchMakingService = Services.GetService<ISteamMatchMakingService>();
			Runtime.AssertNotNull(steamMatchMakingService);
			LobbyInfo lobbyInfo = new LobbyInfo(steamMatchMakingService, steamIDLobby);
			if (!lobbyInfo.IsValidAndAccessible)
			{
				Runtime.LogWarning("[LobbyInfo] Not allowed to join. Closing session...", new object[0]);
				// Only one reason is reported, checked in this order: version, runtime
				// configuration, then mods. For example, flags holding both a version and a mod
				// mismatch report only the version.
				LobbyInfo.LobbyFlag lobbyFlag = LobbyInfo.LobbyFlag.Null;
				if ((lobbyInfo.Flags & LobbyInfo.LobbyFlag.VersionMismatch) == LobbyInfo.LobbyFlag.VersionMismatch)
				{
					lobbyFlag = LobbyInfo.LobbyFlag.VersionMismatch;
				}
				else if ((lobbyInfo.Flags & LobbyInfo.LobbyFlag.RuntimeConfigurationMismatch) == LobbyInfo.LobbyFlag.RuntimeConfigurationMismatch)
				{
					lobbyFlag = LobbyInfo.LobbyFlag.RuntimeConfigurationMismatch;
				}
				else if ((lobbyInfo.Flags & LobbyInfo.LobbyFlag.ModMismatch) == LobbyInfo.LobbyFlag.ModMismatch)
				{
					lobbyFlag = LobbyInfo.LobbyFlag.ModMismatch;
				}
				IGuiService guiService = Gui.GuiService;
				// The reason's enum name is appended to the message key, for example
				// "%CannotJoinSessionVersionMismatch". It stays plain "%CannotJoinSession" when no
				// reason matched.
				string message = Gui.Localize("%CannotJoinSession" + ((lobbyFlag != LobbyInfo.LobbyFlag.Null) ? lobbyFlag.ToString() : string.Empty), new object[0]);
                MessageBoxType type = MessageBoxType.IMPORTANT;
				MessageBoxResultEventArgs.EventHandler handler = null;
				string defaultResult = string.Empty;
				guiService.ShowMessage(message, type, handler, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", defaultResult, null);
				this.Session.Close();
				IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
				Runtime.AssertNotNull(runtimeService);
                runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
				return;
			}
            // The client applies the host's current "sbs" immediately. Later changes arrive
            // through Session_LobbyDataChange.
            this.OnDownlodableContentSharingChanged();
		}
	}

	/// <summary>
	/// A member's data changing can mean a new "sbc" bitfield, so the host rebuilds "sbs" from all
	/// members.
	/// </summary>
	private void Session_LobbyMemberDataChange(object sender, LobbyMemberDataChangeEventArgs e)
	{
		if (this.Session != null && this.Session.IsHosting)
		{
            this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.LocalPlayerChange);
		}
	}

	/// <summary>
	/// Acts only when the local user is the new owner, after host migration for example. The new
	/// host then rebuilds "sbs" itself.
	/// </summary>
	private void Session_LobbyOwnerChange(object sender, LobbyOwnerChangeEventArgs e)
	{
        if (this.Session.SteamIDUser != e.SteamIDLobbyOwner)
		{
			return;
		}
		if (this.Session != null && this.Session.IsHosting)
		{
            this.RefreshDownlodableContentSharing(DownloadableContentSharing.SharedByServer, SessionChangeAction.OwnerChange);
		}
	}

	/// <summary>
	/// Routes session service actions. CreateSession must assign Session before OnSessionCreated,
	/// which reads it; None and Remove clear Session and so detach every lobby handler.
	/// </summary>
	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
		{
		    case SessionChangeAction.CreateSession:
                this.Session = (e.Session as Session);
                this.OnSessionCreated();
			    break;
		    case SessionChangeAction.OpenSession:
                this.OnSessionOpened();
			    break;
            case SessionChangeAction.JoinSession:
			    this.OnSessionReopened();
			    break;
            case SessionChangeAction.None:
            case SessionChangeAction.Remove:
			    this.Session = null;
			    break;
        }
	}

	/// <summary>
	/// Always succeeds and replicates the slot. A rename is announced in global chat only when the
	/// slot already had a non-empty custom name and the new name differs. For example "Ann" to "Bo"
	/// posts the localized message with $OldName and $NewName replaced.
	/// </summary>
	private bool TryChangeName(int slotIndex, ref string name)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		Runtime.AssertNotNull(lobbySlot);
        string customUsername = lobbySlot.CustomUsername;
		lobbySlot.CustomUsername = name;
		if (!string.IsNullOrEmpty(customUsername) && customUsername != lobbySlot.CustomUsername)
		{
			IChatClientService chatClientService = Services.GetService<IChatClientService>();
			string renamedFormat = Gui.Localize("%LobbyChatRenamed", new object[0]);
			string renamedMessage = renamedFormat.Replace("$OldName", customUsername).Replace("$NewName", lobbySlot.CustomUsername);
			chatClientService.PostMessage(new ChatMessage(renamedMessage, ChatMessageOption.RecipientGlobal | ChatMessageOption.TypeSystem));
		}
        this.Session.ReplicateLobbySlot(lobbySlot);
		return true;
	}

	/// <summary>
	/// Validates and applies a faction change. Custom text counts only when both the faction and
	/// population descriptions are non-empty; the localized description is optional. The change is
	/// refused if registering the custom faction fails, the faction or its major population cannot
	/// be found, or the stored name differs from the one requested.
	/// </summary>
	private bool TryChangeFaction(int slotIndex, StaticString factionName, string factionDescription = null, string factionLocDescription = null, string populationDescription = null)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		Runtime.AssertNotNull(lobbySlot);
		MajorFaction majorFaction = null;
		PopulationDefinition populationDefinition = null;
		bool hasCustomDescriptions = !string.IsNullOrEmpty(factionDescription) && !string.IsNullOrEmpty(populationDescription);
		// The custom faction is registered before the database lookup, so a faction sent only as
		// text can be found by name just below.
		if (hasCustomDescriptions && !SessionHelper.TryAddCustomFactionIfNeeded(factionName, factionDescription, factionLocDescription, populationDescription, true))
		{
			return false;
		}
		IDatabase<MajorFaction> database = Databases.GetDatabase<MajorFaction>(true);
		if (!database.TryGetValue(factionName, out majorFaction) || majorFaction == null)
		{
			return false;
		}
        populationDefinition = majorFaction.FindMajorPopulation();
		if (populationDefinition == null)
		{
			return false;
		}
        if (majorFaction.Name != factionName)
		{
			return false;
		}
		// A custom faction requested without text gets its descriptions encoded from the database
		// entry. The slot then still carries full descriptions when replicated.
		if (majorFaction.IsCustom && !hasCustomDescriptions)
		{
			Runtime.LogWarning("{0} tried to change faction to custom but did not pass its description?", new object[]
			{
				slotIndex
			});
            factionDescription = Faction.Encode(majorFaction);
            factionLocDescription = majorFaction.LocalizedDescription;
            populationDescription = PopulationDefinition.Encode(populationDefinition);
        }
        if (majorFaction != null && populationDefinition != null)
        {
            lobbySlot.FactionName = factionName;
            lobbySlot.FactionDescription = factionDescription;
            lobbySlot.FactionLocalizedDescription = factionLocDescription;
            lobbySlot.PopulationDescription = populationDescription;
            this.Session.ReplicateLobbySlot(lobbySlot);
            // Other slots already using the same custom faction name receive the new descriptions
            // too, so every slot describes that faction the same way.
            if (majorFaction.IsCustom)
            {
                for (int i = 0; i < lobbySlotController.Count; i++)
                {
                    LobbySlot otherSlot = lobbySlotController[i];
                    if (i != slotIndex && otherSlot.FactionName == factionName)
                    {
                        otherSlot.FactionDescription = factionDescription;
                        otherSlot.FactionLocalizedDescription = factionLocDescription;
                        otherSlot.PopulationDescription = populationDescription;
                        this.Session.ReplicateLobbySlot(otherSlot);
                    }
                }
            }
            return true;
        }
        return false;
	}

	/// <summary>
	/// Swaps colors when the wanted one is taken. For example, slot A (color 2) asking for 5 while
	/// slot B holds 5 leaves B with 2 and A with 5, and both are replicated. The swap is refused
	/// when both slots are human and B is occupied. Asking for the current color returns false,
	/// which triggers a rejection.
	/// </summary>
	private bool TryChangeColor(int slotIndex, int colorIndex)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		Runtime.AssertNotNull(lobbySlot);
        if (lobbySlot.ColorIndex == colorIndex)
		{
			return false;
		}
		LobbySlot slotWithColor = null;
        for (int i = 0; i < lobbySlotController.Count; i++)
		{
            if (lobbySlotController[i].ColorIndex == colorIndex)
			{
                slotWithColor = lobbySlotController[i];
				break;
			}
		}
		// Only the first slot holding the color is considered.
		if (slotWithColor != null)
		{
			if (!slotWithColor.IsFree && slotWithColor.IsHuman && lobbySlot.IsHuman)
			{
				return false;
			}
			slotWithColor.ColorIndex = lobbySlot.ColorIndex;
			lobbySlot.ColorIndex = colorIndex;
            this.Session.ReplicateLobbySlot(lobbySlot);
            this.Session.ReplicateLobbySlot(slotWithColor);
			return true;
		}
		lobbySlot.ColorIndex = colorIndex;
        this.Session.ReplicateLobbySlot(lobbySlot);
		return true;
	}

	/// <summary>
	/// Moves a user to a free, unlocked slot. Their previous slot reverts to AI with its member and
	/// reservation set to Zero, and the custom username moves with them. Asking for the slot
	/// already held returns false.
	/// </summary>
	private bool TryChangeSlot(SteamID steamIDUser, int wantedSlotIndex)
	{
        LobbySlot lobbySlot = lobbySlotController[wantedSlotIndex];
		Runtime.AssertNotNull(wantedSlotIndex);
		if (!lobbySlot.IsFree)
		{
			return false;
		}
		if (lobbySlot.IsLocked)
		{
			return false;
		}
        // The free and locked checks above run before this lookup, so a user asking for their own
        // occupied slot is already refused there.
        LobbySlot bySteamID = lobbySlotController.GetBySteamID(steamIDUser);
		if (bySteamID != null)
		{
            if (bySteamID == lobbySlot)
			{
				return false;
			}
			bySteamID.Assignation = LobbySlot.AssignationType.AI;
			bySteamID.SteamIDMember = SteamID.Zero;
			bySteamID.ReservedSteamIDMember = SteamID.Zero;
		}
		lobbySlot.Assignation = LobbySlot.AssignationType.Human;
		lobbySlot.SteamIDMember = steamIDUser;
		lobbySlot.ReservedSteamIDMember = steamIDUser;
		// The username moves after the assignment, and the old slot's name is set to empty so it
		// does not linger on the now-AI slot.
		if (bySteamID != null)
		{
			lobbySlot.CustomUsername = bySteamID.CustomUsername;
			bySteamID.CustomUsername = string.Empty;
		}
		this.Session.ReplicateLobbySlot(lobbySlot);
		if (bySteamID != null)
		{
			this.Session.ReplicateLobbySlot(bySteamID);
		}
		return true;
	}

	/// <summary>
	/// Lock state changes only on free slots and only when it actually differs. Otherwise the query
	/// is rejected.
	/// </summary>
	private bool TryLockSlot(int slotIndex, bool isLocked)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		Runtime.AssertNotNull(lobbySlot);
		if (lobbySlot.IsLocked == isLocked)
		{
			return false;
		}
		if (!lobbySlot.IsFree)
		{
			return false;
		}
		lobbySlot.IsLocked = isLocked;
        this.Session.ReplicateLobbySlot(lobbySlot);
		return true;
	}

	/// <summary>
	/// Returns false when the slot is missing or already in the requested state. A repeated ready
	/// query therefore gets a rejection instead of a replication.
	/// </summary>
	private bool TryReadySlot(int slotIndex, bool isReady)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		if (lobbySlot == null)
		{
			return false;
		}
		if (lobbySlot.IsReady == isReady)
		{
			return false;
		}
		lobbySlot.IsReady = isReady;
        this.Session.ReplicateLobbySlot(lobbySlot);
		return true;
	}

	/// <summary>
	/// Like the ready toggle, an unchanged skin returns false and so triggers a rejection.
	/// </summary>
	private bool TryChangeFactionShipsCustomSkin(int slotIndex, string factionCustomSkin)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		if (lobbySlot == null)
		{
			return false;
		}
		if (lobbySlot.FactionShipsCustomSkin == factionCustomSkin)
		{
			return false;
		}
		lobbySlot.FactionShipsCustomSkin = factionCustomSkin;
        this.Session.ReplicateLobbySlot(lobbySlot);
		return true;
	}

	/// <summary>
	/// Same rules as the faction skin, applied to the hero ship skin.
	/// </summary>
	private bool TryChangeHeroShipsCustomSkin(int slotIndex, string heroesCustomSkin)
	{
        LobbySlot lobbySlot = lobbySlotController[slotIndex];
		if (lobbySlot == null)
		{
			return false;
		}
		if (lobbySlot.HeroShipsCustomSkin == heroesCustomSkin)
		{
			return false;
		}
		lobbySlot.HeroShipsCustomSkin = heroesCustomSkin;
        this.Session.ReplicateLobbySlot(lobbySlot);
		return true;
	}

	/// <summary>
	/// Handles a member entering. Anyone not allowed by the session mode is sent a kick message. As
	/// host, a newcomer without a slot is placed and all slots are replicated; when no slot is
	/// free, a lobby-full kick is sent. A member who already holds a slot is left alone.
	/// </summary>
	private void OnPlayerEntered(SteamID steamID)
	{
        string username = LobbySlot.FindUsername(lobbySlotController, steamID);
		Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] player '{0}' has joined the lobby", new object[]
		{
			username
		});
		if (!this.IsUserAllowedToJoin(steamID))
		{
			// The session mode name is appended to the reason key, for example
			// "%KickReasonNotAllowedFriend". Sending the kick does not return, so the host code
			// below still runs.
			string kickMessage = string.Format("k:/{0}/{1}{2}", steamID, "%KickReasonNotAllowed", this.Session.SessionMode);
			this.Session.SendLobbyChatMessage(kickMessage);
		}
		if (this.Session.IsHosting)
		{
            if (lobbySlotController.GetBySteamID(steamID) != null)
			{
				Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] Ignoring update; player '{0}' has already entered the lobby.", new object[]
				{
					username
				});
				return;
			}
            // Lobby data is reprocessed before a slot is picked, so the choice sees current lobby
            // data.
            this.Session.LobbyDataController.Reprocess();
            if (this.AttributeSlotToUser(steamID))
            {
				Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] Player '{0}' has been affected to a slot.", new object[]
				{
					username
				});
				Gui.PlaySound(2151087825u);
                // Every slot is replicated, not just the new one, so the newcomer receives the
                // full slot list.
                using (IEnumerator<LobbySlot> slotEnumerator = lobbySlotController.GetEnumerator())
                {
                    while (slotEnumerator.MoveNext())
                    {
                        LobbySlot lobbySlot = slotEnumerator.Current;
                        this.Session.ReplicateLobbySlot(lobbySlot);
                    }
                    return;
                }
            }
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] Cannot find an free slot for player '{0}'.", new object[]
			{
				username
			});
			string kickMessage = string.Format("k:/{0}/{1}", steamID, "%KickReasonLobbyFull");
            this.Session.SendLobbyChatMessage(kickMessage);
		}
	}

	/// <summary>
	/// Handles a member leaving. On the host, their slot becomes AI and its member ID Zero, while
	/// its reservation is kept, so AttributeSlotToUser can give the same slot back if they return.
	/// </summary>
	private void OnPlayerLeft(SteamID steamID)
	{
        string username = LobbySlot.FindUsername(lobbySlotController, steamID);
		Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] Player '{0}' has left the lobby.", new object[]
		{
			username
		});
        if (this.Session.IsHosting)
		{
			bool removedFromSlot = false;
            LobbySlot bySteamID = lobbySlotController.GetBySteamID(steamID);
			if (bySteamID != null)
			{
				bySteamID.Assignation = LobbySlot.AssignationType.AI;
				bySteamID.SteamIDMember = SteamID.Zero;
                this.Session.ReplicateLobbySlot(bySteamID);
				removedFromSlot = true;
			}
			if (removedFromSlot)
			{
				Cyrotor.Diagnostics.Log(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] Player '{0}' has been removed from slot '{1}'.", new object[]
				{
					username,
					bySteamID.Index
				});
				Gui.PlaySound(281587010u);
			}
			else
			{
				Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Lobby, "[Lobby] Player '{0}' wasn't affected to any empire.", new object[]
				{
					username
				});
			}
		}
	}

	/// <summary>
	/// Decides from the session mode alone. Single and Public accept everyone, Friend accepts only
	/// users whose Steam relationship is Friend, and Private accepts everyone after logging a
	/// warning. Unknown modes or relationships throw.
	/// </summary>
	private bool IsUserAllowedToJoin(SteamID steamIDUser)
	{
        switch (this.Session.SessionMode)
		{
            case SessionMode.Single:
            case SessionMode.Public:
                return true;
            case SessionMode.Friend:
                // Pending requests, suggestions, ignored and blocked users are all refused. Only
                // an established friendship passes.
                switch (SteamAPI.SteamFriends.GetFriendRelationship(steamIDUser))
				{
					case EFriendRelationship.k_EFriendRelationshipFriend:
                        return true;
					case EFriendRelationship.k_EFriendRelationshipNone:
					case EFriendRelationship.k_EFriendRelationshipBlocked:
					case EFriendRelationship.k_EFriendRelationshipRequestRecipient:
					case EFriendRelationship.k_EFriendRelationshipRequestInitiator:
					case EFriendRelationship.k_EFriendRelationshipIgnored:
					case EFriendRelationship.k_EFriendRelationshipIgnoredFriend:
					case EFriendRelationship.k_EFriendRelationshipSuggested:
						return false;
                    default:
                        throw new ArgumentOutOfRangeException ();
				}
            case SessionMode.Private:
				Runtime.LogWarning("[Lobby] IsUserAllowedToJoin is not implemented yet. Return true by default for private mode.", new object[0]);
				return true;
            default:
                throw new ArgumentOutOfRangeException ();
		}
	}

	/// <summary>
	/// Gives a user a slot and returns whether they hold one. A user who already has a slot returns
	/// true with no changes or replication. Otherwise a free, unlocked slot reserved for them is
	/// preferred; failing that, the first free unlocked slot in index order is taken. False means
	/// every slot is locked or taken.
	/// </summary>
	private bool AttributeSlotToUser(SteamID steamIDUserChanged)
	{
		LobbySlot lobbySlot = null;
        LobbySlot bySteamID = lobbySlotController.GetBySteamID(steamIDUserChanged);
		if (bySteamID != null)
		{
			Runtime.LogWarning("[Slot] User 0x{0:x8} already has a slot ({1}).", new object[]
			{
				steamIDUserChanged.AccountID,
				bySteamID.Index
			});
			return true;
		}
        // The first pass only matches reservations. A free slot reserved for someone else is
        // skipped here but can still be taken in the second pass.
        foreach (LobbySlot reservedCandidate in lobbySlotController)
		{
			if (reservedCandidate.IsLocked)
			{
				continue;
			}
			if (!reservedCandidate.IsFree)
			{
				continue;
			}
			if (reservedCandidate.ReservedSteamIDMember != null && reservedCandidate.ReservedSteamIDMember.IsValid && reservedCandidate.ReservedSteamIDMember == steamIDUserChanged)
			{
				reservedCandidate.Assignation = LobbySlot.AssignationType.Human;
				reservedCandidate.SteamIDMember = steamIDUserChanged;
				reservedCandidate.ReservedSteamIDMember = steamIDUserChanged;
				lobbySlot = reservedCandidate;
				break;
			}
		}
        if (lobbySlot == null)
        {
            foreach (LobbySlot slot in lobbySlotController)
			{
				if (slot.IsLocked)
				{
					continue;
				}
				if (slot.IsFree)
				{
					slot.Assignation = LobbySlot.AssignationType.Human;
					slot.SteamIDMember = steamIDUserChanged;
					slot.ReservedSteamIDMember = steamIDUserChanged;
					lobbySlot = slot;
					break;
				}
			}
		}
		// Only a newly assigned slot is replicated. Callers that need the full list replicate it
		// themselves.
		if (lobbySlot != null)
		{
            this.Session.ReplicateLobbySlot(lobbySlot);
		}
        return lobbySlot != null;
	}

	/// <summary>
	/// Custom faction text cached per slot index by the "customfaction", "customfactiondesc" and
	/// "custompop" queries, each array starting with 12 entries. A "faction" query for the slot
	/// consumes and clears the entries, and Begin and End clear them all.
	/// </summary>
	private string[] customFactionCache = new string[12];
	private string[] customFactionDescCache = new string[12];
	private string[] customPopCache = new string[12];
	private Session session;
    /// <summary>
    /// Mode for a new session when there is no save and no lobby to join. It is set only from
    /// Begin's parameters.
    /// </summary>
    private SessionMode sessionMode;
    /// <summary>
    /// Always the same object as Session, so it is null whenever no session is attached.
    /// </summary>
    private ILobbySlotController lobbySlotController;
    /// <summary>
    /// Set from a Boolean parameter to Begin. When true, OnSessionOpened readies the local player
    /// instead of showing the new-game screen.
    /// </summary>
    private bool autoStart;
}
