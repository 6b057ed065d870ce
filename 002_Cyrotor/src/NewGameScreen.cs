/*
 * Runs the lobby screen where players set up a new game before it launches. Each time the screen
 * is shown it takes the current session from the session service and subscribes to that session's
 * change, chat, lobby data and slot events. It also writes a generation seed into lobby data.
 * Player edits reach lobby data through OnSettingModified, OnEditableSettingModified or
 * ModifySetting, and the affected setting items are then refreshed. Incoming lobby events either
 * mark the screen dirty or refresh setting items directly. Load must finish before the screen is
 * shown, because it builds the category panels and the lobby-data-to-item map that every handler
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// Category panels report setting edits to this class as the setting observer. It also handles the
/// back and exit input for the whole screen.
/// </summary>
public class NewGameScreen : GuiWindow, Cyrotor.Unity.Input.IInputHandler, ISettingObserver
{
	public const int MinimumEmpiresCount = 2;
	public const int MaximumEmpiresCount = 12;
	
	public Transform CategoryPanelPrefab;
	public AgeTransform CategoryPanelsContainer;

	public AgeControlButton StartButton;
	public AgeControlButton StopButton;
	public AgeControlButton ReadyButton;
	public AgeControlButton UnreadyButton;
	public GuiPanel AfterJoinLoadingPanel;
	public Transform[] StandardSettingItemPrefabs;
	public Transform[] CompactSettingItemPrefabs;

	private IDatabase<GameSettingRestrictionDefinition> settingRestrictionDefinitionDatabase;
	/// <summary>
	/// Keyed by each setting's lobby data name so a lobby data change can find its item directly.
	/// It is filled only by BuildSettingItemsByLobbyData.
	/// </summary>
	private Dictionary<StaticString, SettingItem> settingItemsByLobbyData = new Dictionary<StaticString, SettingItem>();
	private AdvancedSettingsModalWindow advancedSettingsModalWindow;
	/// <summary>
	/// Child handlers are asked first, in the order they registered, before the screen reacts to
	/// input itself.
	/// </summary>
	private List<Cyrotor.Unity.Input.IInputHandler> childInputHandlers = new List<Cyrotor.Unity.Input.IInputHandler>();
	private GameObject gameLogo;

	/// <summary>
	/// Both references are weak, so this window does not keep a closed session or service alive.
	/// Their getters return null once the target is gone.
	/// </summary>
	Cyrotor.WeakReference<Session> privateSessionWeakRef;
	Cyrotor.WeakReference<ISessionService> privateSessionServiceWeakRef;
    GuiBlurBackground[] blurComponents;

	public NewGameScreen()
	{
	}
	
	/// <summary>
	/// Set only by the lobby lock event. While it is true, HandleInput still works, but every edit
	/// permission below returns false.
	/// </summary>
	public bool GuiLocked { get; private set; }

	/// <summary>
	/// Any player may edit their own empire, not only the host, until the lobby is locked or the
	/// game has launched once.
	/// </summary>
	public bool CanModifyOwnEmpireSettings
	{
		get
		{
			if (Session == null)
			{
				return false;
			}
			
			return (!GuiLocked && !HasGameBeenLaunchedOnce);
		}
	}

	public bool CanModifyAIEmpireSettings
	{
		get
		{
			if (Session == null)
			{
				return false;
			}
			
			return (Session.IsHosting && !GuiLocked && !HasGameBeenLaunchedOnce);
		}
	}
	
	public NewGameScreenGuiElement NewGameScreenGuiElement { get; private set; }
	
	public Session Session
	{
		get
		{
		    return privateSessionWeakRef == null ? null : privateSessionWeakRef.Target;
		}
		// Handlers are detached from the old session before the reference is replaced, so a
		// previous session can no longer refresh this screen. Assigning null only detaches.
		private set
		{
			if (privateSessionWeakRef != null && privateSessionWeakRef.Target != null)
			{
				privateSessionWeakRef.Target.SessionChange -= Session_SessionChange;
				privateSessionWeakRef.Target.LobbyChatMessage -= Session_LobbyChatMessage;
				privateSessionWeakRef.Target.LobbyDataChange -= Session_LobbyDataChange;
				((ILobbySlotProvider)privateSessionWeakRef.Target).OnCollectionChange -= ILobbySlotProvider_OnCollectionChange;
			}

			privateSessionWeakRef = null;
			if (value != null)
			{
				privateSessionWeakRef = new Cyrotor.WeakReference<Session>(value);
			}

			if (privateSessionWeakRef != null && privateSessionWeakRef.Target != null)
			{
				privateSessionWeakRef.Target.SessionChange += Session_SessionChange;
				privateSessionWeakRef.Target.LobbyChatMessage += Session_LobbyChatMessage;
				privateSessionWeakRef.Target.LobbyDataChange += Session_LobbyDataChange;
				((ILobbySlotProvider)privateSessionWeakRef.Target).OnCollectionChange += ILobbySlotProvider_OnCollectionChange;
			}
		}
	}

	private ISessionService SessionService
	{
		get
		{
		    return privateSessionServiceWeakRef == null ? null : privateSessionServiceWeakRef.Target;
		}
		// A null value is still wrapped in a weak reference, and the getter then returns null.
		// Handlers are moved from the old service to the new one.
		set
		{
			if (privateSessionServiceWeakRef != null && privateSessionServiceWeakRef.Target != null)
			{
				privateSessionServiceWeakRef.Target.SessionChange -= SessionService_SessionChange;
			}
			
			privateSessionServiceWeakRef = new Cyrotor.WeakReference<ISessionService>(value);
			
			if (privateSessionServiceWeakRef != null && privateSessionServiceWeakRef.Target != null)
			{
				privateSessionServiceWeakRef.Target.SessionChange += SessionService_SessionChange;
			}
		}
	}

	/// <summary>
	/// Fetched from the GUI service on first use and cached for later calls.
	/// </summary>
	private AdvancedSettingsModalWindow AdvancedSettingsModalWindow
	{
		get
		{
			if (this.advancedSettingsModalWindow == null)
			{
				this.advancedSettingsModalWindow = Gui.GuiService.GetWindow<AdvancedSettingsModalWindow>(true) ;
			}
			
			return this.advancedSettingsModalWindow;
		}
	}

	private bool IsGameInProgress
	{
		get
		{
			if (Session == null)
			{
				return false;
			}
			
			return (Session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.GameInProgress, false) || Session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.Launching, false));
		}
	}

	private bool IsMultiplayerSave
	{
		get
		{
			if (Session == null)
			{
				return false;
			}
			
			return (Session.GetLobbyData<bool>(Cyrotor.Unity.Session.LobbyData.IsSavedGame, false));
		}
	}

	/// <summary>
	/// Read from lobby data. Once this flag is true, empire settings and settings that are not
	/// session-specific can no longer be changed.
	/// </summary>
	private bool HasGameBeenLaunchedOnce
	{
		get
		{
			if (this.Session == null)
			{
				return false;
			}
			
			return Session.GetLobbyData<bool>(LobbyData.GameLaunchedOnce, false);
		}
	}

	/// <summary>
	/// Returns true for right click and exit even when a confirmation box is still open, so no
	/// other handler receives that input.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		for (int i = 0; i < this.childInputHandlers.Count; i++)
		{
			if (this.childInputHandlers[i].HandleInput(inputAction))
			{
				return true;
			}
		}
		
		if (inputAction != InputAction.RightClick && inputAction != InputAction.Exit)
		{
			return false;
		}
		
		// The confirmation is asked only when a multiplayer host would leave other humans behind.
		// In every other case the screen exits at once.
		if (Session.SessionMode != SessionMode.Single && Session.IsHosting && IsThereAnotherHumanPlayer())
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%NewGameScreenExitWhileHostingConfirmation"), MessageBoxType.IMPORTANT, ExitWhileHostingConfirmationCb, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
		else
		{
			this.ExitScreen();
		}

		return true;
	}

	public void RegisterChildInputHandler(Cyrotor.Unity.Input.IInputHandler childInputHandler)
	{
		this.childInputHandlers.Add(childInputHandler);
	}

	/// <summary>
	/// Session-specific settings stay editable for the host after a first launch; all other
	/// settings freeze. For example, an unlocked host after one launch gets true for a
	/// session-specific setting and false for any other.
	/// </summary>
	public bool CanModifyGameSettings(GameSettingDefinition setting)
	{
		if (this.Session == null)
		{
			return false;
		}
		
		if (setting.SessionSpecific)
		{
			return (this.Session.IsHosting && !this.GuiLocked);
		}
		
		return (this.Session.IsHosting && !this.GuiLocked && !this.HasGameBeenLaunchedOnce);
	}

	public void OnSettingModified(GameSettingDefinition modifiedSetting, GameSettingDefinition.ItemDefinition selectedSettingItem)
	{
		Gui.AssertNotNull(modifiedSetting);
		Gui.AssertNotNull(selectedSettingItem);
		if (this.Session == null)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because the session is null.", new object[]
			{
				modifiedSetting.Name, 
				selectedSettingItem.Name
			});
			return;
		}
		
		if (!this.Session.IsHosting)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because we are not hosting the session.", new object[]
			{
				modifiedSetting.Name,
				selectedSettingItem.Name
			});
			return;
		}
		
		// This path handles only fixed-choice settings. Free-text settings go through
		// OnEditableSettingModified, which is why an editable setting is rejected here.
		if (modifiedSetting.IsEditable)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because the setting is editable.", new object[]
			{
				modifiedSetting.Name,
				selectedSettingItem.Name
			});
			return;
		}
		
		this.ModifySetting(modifiedSetting.LobbyDataName, selectedSettingItem.Name);
	}

	/// <summary>
	/// Writes the value, refreshes the setting's own item, then reapplies restrictions on every
	/// item that a restriction definition says this setting restricts.
	/// </summary>
	public void ModifySetting(StaticString lobbyDataName, StaticString lobbyDataValue)
	{
		this.Session.SetLobbyData(lobbyDataName, lobbyDataValue);
		SettingItem settingItem;
		if (this.settingItemsByLobbyData.TryGetValue(lobbyDataName, out settingItem))
		{
			settingItem.Refresh();
		}
		
		foreach (GameSettingRestrictionDefinition restrictionDefinition in this.settingRestrictionDefinitionDatabase)
		{
			// The double negation means the restricting setting's lobby data name equals
			// lobbyDataName.
			if (!(restrictionDefinition.RestrictingSetting.LobbyDataName != lobbyDataName))
			{
				SettingItem restrictedSettingItem;
				if (this.settingItemsByLobbyData.TryGetValue(restrictionDefinition.RestrictedSetting.LobbyDataName, out restrictedSettingItem))
				{
					restrictedSettingItem.ApplyRestrictions();
				}
			}
		}
		
		// Changing the session mode reopens the session in the mode read back from lobby data,
		// falling back to Single when none is stored.
		if (lobbyDataName == Cyrotor.Unity.Session.LobbyData.SessionMode)
		{
			this.Session.Reopen(this.Session.GetLobbyData<SessionMode>(Cyrotor.Unity.Session.LobbyData.SessionMode, SessionMode.Single), 16);
		}
	}

	public void OnEditableSettingModified(GameSettingDefinition modifiedSetting, string editedValue)
	{
		Gui.AssertNotNull(modifiedSetting);
		Gui.Assert(!string.IsNullOrEmpty(editedValue));
		if (this.Session == null)
		{
			return;
		}
		
		if (!this.Session.IsHosting)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because we are not hosting the session.", new object[]
			{
				modifiedSetting.Name,
				editedValue
			});
			return;
		}
		
		if (!modifiedSetting.IsEditable)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because the setting is not editable.", new object[]
			{
				modifiedSetting.Name,
				editedValue
			});
			return;
		}
		
		// The value is written only when it differs from the stored one, so an unchanged edit
		// raises no lobby data change.
		if (editedValue != this.Session.GetLobbyData<string>(modifiedSetting.LobbyDataName, null))
		{
			this.Session.SetLobbyData(modifiedSetting.LobbyDataName, editedValue);
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Load waits for the session service before doing anything else, so SessionService is
		// already assigned when OnBeginShow reads it.
		yield return Gui.WaitForServiceThenAssign<ISessionService>(delegate(ISessionService sessionService)
		{
			this.SessionService = sessionService;
		});
		
		Gui.StartProfiling("NewGameScreen.Load()", true);
        settingRestrictionDefinitionDatabase = Databases.GetDatabase<GameSettingRestrictionDefinition>(true);
		NewGameScreenGuiElement = Gui.GetGuiElement((StaticString)"NewGameScreen") as NewGameScreenGuiElement;
		Gui.AssertNotNull(NewGameScreenGuiElement);
		InstantiateCategoryPanels();
		// This must come after InstantiateCategoryPanels, because the map is built by scanning the
		// SettingItem children that the panels create.
		BuildSettingItemsByLobbyData();
        blurComponents = GetComponentsInChildren<GuiBlurBackground>();
		Gui.StopProfiling("NewGameScreen.Load()");
	}

	/// <summary>
	/// Clears both lists and unbinds the panels before base.Unload, so none of them keeps a
	/// reference to this screen.
	/// </summary>
	protected override void Unload()
	{
		childInputHandlers.Clear();
		settingItemsByLobbyData.Clear();
		
		foreach (NewGameCategoryPanel categoryPanel in CategoryPanelsContainer.GetChildren<NewGameCategoryPanel>(false))
		{
			categoryPanel.Unload();
			categoryPanel.Unbind();
		}
		
		NewGameScreenGuiElement = null;
		settingRestrictionDefinitionDatabase = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Gui.GuiService.HideWindow<BlackCurtainWindow>(false);
		ShowOrHideGameLogo(false);
		// The session is read again on every show. If there is none, the screen hides itself
		// immediately and skips all subscriptions.
		this.Session = this.SessionService.Session as Session;
		if (this.Session == null)
		{
			Gui.LogWarning("Trying to show the NewGameScreen with no Session");
			Gui.GuiService.HideWindow(this, true);
			return;
		}
		
		if (!this.Session.IsHosting)
		{
			// A player who is not hosting sees a loading panel until the first slot Refresh event
			// hides it in ILobbySlotProvider_OnCollectionChange.
			this.AfterJoinLoadingPanel.Show(true);
		}
		
		// OnBeginHide removes this handler again with an equal delegate, so the subscription is
		// made once per show.
		SessionState.OnLockLobbyUI += new SessionState.LockLobbyGUIEventHandler(this.SessionState_OnLockLobbyUI);

		IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
		if (gameSettingService != null)
		{
			gameSettingService.ClearUnrandomizedSettings();
		}
		
		// The seed comes from the command line arguments and overwrites whatever value the lobby
		// held before.
		this.Session.SetLobbyData(LobbyData.WorldSettings.GalaxyGenerationSeed, EndlessSpace2Application.CommandLineArguments.GalaxyGenerationSeed);

		foreach (NewGameCategoryPanel categoryPanel in CategoryPanelsContainer.GetChildren<NewGameCategoryPanel>(false))
		{
			categoryPanel.Show();
		}
		
		// Dirty makes the base window call Refresh, which updates every setting item and button.
		Dirty = true;
		if (TutorialManager.IsPlayingForTheFirstTime() && this.Session.SessionMode == SessionMode.Single)
		{
			Gui.GuiService.ShowWindow<TutorialSelectionModalWindow>(false);
		}
        // On an animated show the blur backgrounds are hidden first, then made visible by
        // DefferedDisplayBlur after 0.1 seconds.
        if (!instant)
        {
            for (int i = 0; i < blurComponents.Length; i++)
            {
                AgeTransform trans = blurComponents[i].GetComponent<AgeTransform>();
                trans.Visible = false;
            }
            StartCoroutine(DefferedDisplayBlur(0.1f));
        }
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		if (AfterJoinLoadingPanel.Shown)
		{
			AfterJoinLoadingPanel.Hide();
		}
		
		ShowOrHideGameLogo(true);
		foreach (NewGameCategoryPanel categoryPanel in CategoryPanelsContainer.GetChildren<NewGameCategoryPanel>(true))
		{
			categoryPanel.Hide(instant);
		}
		
		SessionState.OnLockLobbyUI -= new SessionState.LockLobbyGUIEventHandler(this.SessionState_OnLockLobbyUI);
	}

	protected override void Refresh()
	{
		if (this.Session == null)
		{
			Gui.LogWarning("Trying to refresh the NewGameScreen with a null session");
			return;
		}
		
		base.Refresh();
		// Restrictions are applied before each item refreshes, so every item draws with its
		// current allowed values.
		foreach (SettingItem settingItem in this.settingItemsByLobbyData.Values)
		{
			settingItem.ApplyRestrictions();
			settingItem.Refresh();
		}
		
		this.RefreshButtons();
	}

    private IEnumerator DefferedDisplayBlur(float duration)
    {
        yield return new WaitForSeconds(duration);
        for (int i = 0; i < blurComponents.Length; i++)
        {
            AgeTransform trans = blurComponents[i].GetComponent<AgeTransform>();
            trans.Visible = true;
        }
    }

	/// <summary>
	/// Exactly one of the four buttons is visible. Single mode shows Start. In multiplayer, an
	/// unready host sees Start and a ready host sees Stop. An unready client sees Ready and a ready
	/// client sees Unready.
	/// </summary>
	private void RefreshButtons()
	{
	    if (this.Session == null)
	        return;

	    StartButton.Visible    = (this.Session.SessionMode == SessionMode.Single || (this.Session.IsHosting && !this.Session.LocalPlayerReady));
	    StopButton.Visible     = (this.Session.SessionMode != SessionMode.Single && (this.Session.IsHosting && this.Session.LocalPlayerReady));
	    ReadyButton.Visible    = (this.Session.SessionMode != SessionMode.Single && (!this.Session.IsHosting && !this.Session.LocalPlayerReady));
	    UnreadyButton.Visible  = (this.Session.SessionMode != SessionMode.Single && (!this.Session.IsHosting && this.Session.LocalPlayerReady));
	}

	/// <summary>
	/// One child is reserved per category and bound through BindCategoryPanel. Each panel is then
	/// loaded, which fills the SettingItems that BuildSettingItemsByLobbyData later scans.
	/// </summary>
	private void InstantiateCategoryPanels()
	{
		CategoryPanelsContainer.ReserveChildren(NewGameScreenGuiElement.Categories.Length, CategoryPanelPrefab, "Item");
		CategoryPanelsContainer.RefreshChildrenArray<NewGameScreenGuiElement.Category>(NewGameScreenGuiElement.Categories, BindCategoryPanel);
		
		for (int i = 0; i < CategoryPanelsContainer.Children.Count; i++)
		{
			NewGameCategoryPanel component = CategoryPanelsContainer.Children[i].GetComponent<NewGameCategoryPanel>();
			if (component != null)
			{
				component.Load();
			}
		}
	}

	/// <summary>
	/// The map is rebuilt from scratch. When two items share a lobby data name, the first one found
	/// is kept and the second is only logged.
	/// </summary>
	private void BuildSettingItemsByLobbyData()
	{
		this.settingItemsByLobbyData.Clear();

	    SettingItem[] allSettingItems = this.GetComponentsInChildren<SettingItem>();
		for (int i = 0; i < allSettingItems.Length; i++)
		{
			string name = allSettingItems[i].SettingDefinition.LobbyDataName;
			if (!this.settingItemsByLobbyData.ContainsKey(name))
			{
				this.settingItemsByLobbyData.Add(allSettingItems[i].SettingDefinition.LobbyDataName, allSettingItems[i]);
			}
			else
			{
				Gui.LogError("Found a second SettingItem with LobbyDataName '{0}'", new object[]
				{
					name
				});
			}
		}
	}

	private void BindCategoryPanel(AgeTransform tableItem, NewGameScreenGuiElement.Category category, int index)
	{
		NewGameCategoryPanel component = tableItem.GetComponent<NewGameCategoryPanel>();
		if (component != null)
		{
			component.Bind(category, this);
		}
	}

	/// <summary>
	/// The logo is looked up by name once and cached. If it is not found, the lookup is repeated on
	/// the next call, and nothing happens in the meantime.
	/// </summary>
	private void ShowOrHideGameLogo(bool show)
	{
		if (this.gameLogo == null)
		{
			this.gameLogo = GameObject.Find("MainMenuLogo");
		}
		
		if (this.gameLogo != null)
		{
			this.gameLogo.SetActive(show);
		}
	}

	/// <summary>
	/// Returns true as soon as a slot is both human and owned by a member other than the local
	/// user.
	/// </summary>
	private bool IsThereAnotherHumanPlayer()
	{
	    foreach (LobbySlot lobbySlot in (ILobbySlotProvider)this.Session) 
            if (lobbySlot.SteamIDMember != this.Session.SteamIDUser && lobbySlot.IsHuman)
                return true;

	    return false;
	}

	/// <summary>
	/// Leaves the screen by posting a change to the out-of-game runtime state. When the lighting
	/// SDK is available, it also resets the default lighting color.
	/// </summary>
	private void ExitScreen()
	{
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		Gui.Assert(runtimeService != null);
		runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
		if (Gui.ChromaService != null && Gui.ChromaService.SdkAvailable)
		{
			Gui.ChromaService.UpdateDefaultChromaColor(Gui.ChromaColors.EndlessSpaceBlue, true);
		}
	}

	private void ExitWhileHostingConfirmationCb(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			this.ExitScreen();
		}
	}

	/// <summary>
	/// Start, Stop, Ready and Unready all call this and flip the local ready flag. RefreshButtons
	/// then swaps which button is visible.
	/// </summary>
	private void OnClickStartCb(GameObject obj = null)
	{
		this.Session.LocalPlayerReady = !this.Session.LocalPlayerReady;
	}

	private void OnClickBackCb(GameObject obj = null)
	{
		this.HandleInput(InputAction.Exit);
	}

	private void OnAdvancedCb(GameObject obj = null)
	{
		// The category is taken from the clicked button's activate data object, so each category's
		// advanced button opens that category.
		this.AdvancedSettingsModalWindow.CurrentCategory = (obj.GetComponent<AgeControlButton>().OnActivateDataObject as NewGameScreenGuiElement.Category);
		this.AdvancedSettingsModalWindow.Session = this.Session;
		Gui.GuiService.ShowWindow(this.AdvancedSettingsModalWindow, false);
	}

	/// <summary>
	/// Marking the screen dirty re-runs Refresh, which re-evaluates every permission that depends
	/// on GuiLocked.
	/// </summary>
	private void SessionState_OnLockLobbyUI(bool locked)
	{
		this.GuiLocked = locked;
		Dirty = true;
	}

	private void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		Dirty = true;
		// If this client is summoned as host while it is still waiting on the after-join loading
		// panel, it closes the session and leaves the screen.
		if (e.Action == SessionChangeAction.Summoned && e.Session.IsHosting && this.AfterJoinLoadingPanel.Shown)
		{
			this.Session.Close();
			ExitScreen();
		}
	}

	private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
	{
		// A kick message is the prefix followed by the target user ID and a localization key,
		// split by the extended separators. It is acted on only when the lobby owner sent it and
		// the ID matches the local user.
		if (e.Message.StartsWith("k:/"))
		{
			string[] messageParts = e.Message.Substring(3).Split(Cyrotor.String.ExtendedSeparators);
			Gui.Assert(messageParts.Length == 2);
			if (e.SteamIDUser == this.Session.LobbyOwnerSteamID && string.CompareOrdinal(this.Session.SteamIDUser.ToString(), messageParts[0]) == 0)
			{
				string kickDescription;
				if (!Gui.TryLocalize(messageParts[1], out kickDescription))
				{
					// An unknown key falls back to the default kick description.
					kickDescription = "%KickedFromLobbyDescription";
				}
				
				Gui.GuiService.ShowMessage(kickDescription, MessageBoxType.INFORMATIVE, null, "%KickedFromLobbyTitle", "%MessageBoxOkTitle", string.Empty);
				IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
				Gui.AssertNotNull(runtimeService);
				runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
			}
		}
		else if (e.Message.StartsWith("r:/"))
		{
			Dirty = true;
		}
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		SettingItem settingItem;
		// Only keys that map to a setting item trigger an update. All items then reapply
		// restrictions, since any of them may depend on the changed value.
		if (this.settingItemsByLobbyData.TryGetValue(e.Key, out settingItem))
		{
			settingItem.Refresh();
			foreach (SettingItem item in this.settingItemsByLobbyData.Values)
			{
				item.ApplyRestrictions();
				item.Refresh();
			}
		}
	}

	private void ILobbySlotProvider_OnCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// The first slot refresh means lobby data has arrived, so the after-join loading panel is
		// hidden.
		if (e.Action == CollectionChangeAction.Refresh && this.AfterJoinLoadingPanel.Shown)
		{
			this.AfterJoinLoadingPanel.Hide();
		}
		
		if (e.Action == CollectionChangeAction.Add || e.Action == CollectionChangeAction.Remove)
		{
			Dirty = true;
		}
		else if (e.Action == CollectionChangeAction.Refresh)
		{
			LobbySlot lobbySlot = e.Element as LobbySlot;
			if (lobbySlot == null)
			{
				Gui.LogWarning("Notified of a LobbySlot changed but no LobbySlot is provided.");
				return;
			}
			
			// A refresh of the local player's own slot updates only the buttons, because their
			// visibility depends on that slot's ready state.
			if (lobbySlot.SteamIDMember == this.Session.SteamIDUser)
			{
				this.RefreshButtons();
			}
		}
	}

	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		// If the service reports a different session while this screen is shown, the screen hides
		// instead of rebinding to the new session.
		if (base.Shown && this.Session != null && this.Session != e.Session)
		{
			Gui.LogWarning("The session reference has changed, aren't we supposed to modify the existing one only?");
			Gui.GuiService.HideWindow(this, true);
		}
	}
}
