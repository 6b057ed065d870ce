/*
 * Drives one lobby row of the new-game screen: join, kick and lock controls, ready and eliminated
 * markers, host icon, player name, and faction and colour drop lists. Bind stores the session,
 * slot, screen and name validator, fills the colour list, builds the faction list, pushes a stored
 * custom username for the local player, subscribes to lobby-data and faction-refresh events, then
 * calls Refresh. User edits do not change the row directly: they send requests through
 * SessionHelper and save the choice in the registry under a per-slot path, and Refresh later
 * mirrors whatever LobbySlot holds. Unbind must run before rebinding, or the event handlers stay
 * attached twice.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;
using Cyrotor.Game;

public class CompetitorSlot : GuiBehaviour
{
	/// <summary>
	/// Normal name colour; NameErrorTintColor replaces it while the validator rejects the typed
	/// name.
	/// </summary>
	public static readonly Color NameTintColor = new Color(219f / 255f, 219f / 255f, 219f / 255f);
	public static readonly Color NameErrorTintColor = new Color(192f / 255f, 64f / 255f, 64f / 255f);

	//Table
	public AgeTransform NameAndStatesTable;
	public AgeTransform StatesTable;
	public AgeControlButton JoinButton;
	public AgeControlButton KickButton;
	public AgeTransform ReadyIconGroup;
	public AgeControlToggle LockToggle;
	public AgeTransform EliminatedGroup;
	public AgeTransform NameAndHostTable;
	public AgePrimitiveImage HostIcon;
	public AgeControlTextField PlayerNameTextField;
	public AgePrimitiveLabel PlayerNameLabel;
	public AgeControlDropList FactionDropList;
	public GuiReadOnlyModifier FactionDropListReadOnlyModifier;
	public AgeControlDropList EmpireColorDropList;
	public GuiReadOnlyModifier EmpireColorDropListReadOnlyModifier;

	protected Session session;
	protected NewGameScreen newGameScreen;

	/// <summary>
	/// Preallocation counts used by Preload for the faction and colour drop lists.
	/// </summary>
	private const int ReservedFactionsSlots = 10;
	private const int ReservedColorSlots = 12;
	private const int MaxDropListFactions = 5;

	/// <summary>
	/// Optional; when null, CheckCustomUsername accepts any name.
	/// </summary>
	private CompetitorSlot.PlayerNameValidator playerNameValidator;
	/// <summary>
	/// Holds exactly the factions shown in FactionDropList, in the same order, so a drop-list index
	/// maps straight into this list.
	/// </summary>
	private List<GuiFaction> filteredGuiFactions = new List<GuiFaction>();
	private CompetitorSlot.CompetitorSlotGuiFactionComparer competitorSlotGuiFactionComparer = new CompetitorSlot.CompetitorSlotGuiFactionComparer();

	public delegate bool PlayerNameValidator(string newName);

	public LobbySlot LobbySlot { get; private set; }

	public GuiFaction GuiFaction { get; private set; }

	/// <summary>
	/// False when unbound or locked. The local player's slot follows the screen's own-settings
	/// permission, an AI slot follows the AI-settings permission, and any other human's slot is
	/// never editable.
	/// </summary>
	protected bool CanModifySlot
	{
		get
		{
			if (this.LobbySlot == null || this.session == null || this.LobbySlot.IsLocked)
			{
				return false;
			}
			if (this.IsSlotOfLocalPlayer)
			{
				return this.newGameScreen.CanModifyOwnEmpireSettings;
			}
			return this.LobbySlot.IsAI && this.newGameScreen.CanModifyAIEmpireSettings;
		}
	}

	/// <summary>
	/// Matches the slot's member ID against the session's user ID.
	/// </summary>
	protected bool IsSlotOfLocalPlayer
	{
		get
		{
			return this.LobbySlot != null && !(this.session == null) && this.LobbySlot.SteamIDMember == this.session.SteamIDUser;
		}
	}

	/// <summary>
	/// In single-player mode any human slot counts as the host; otherwise the slot decides. Needs
	/// both session and LobbySlot to be set.
	/// </summary>
	private bool IsSlotOfHost
	{
		get
		{
			return (this.session.SessionMode == SessionMode.Single && this.LobbySlot.IsHuman) || this.LobbySlot.IsHost(this.session);
		}
	}

	public void Preload()
	{
		this.FactionDropList.ReserveItems(CompetitorSlot.ReservedFactionsSlots);
		this.EmpireColorDropList.ReserveItems(CompetitorSlot.ReservedColorSlots);
	}

	/// <summary>
	/// A null lobbySlot only logs and returns, so the previous binding, if any, stays in place.
	/// </summary>
	public virtual void Bind(Session session, LobbySlot lobbySlot, NewGameScreen newGameScreen, CompetitorSlot.PlayerNameValidator nameValidator, bool refreshPortrait = true)
	{
		if (lobbySlot == null)
		{
			Gui.LogError("The lobbySlot is null");
			return;
		}
			
		this.session = session;
		this.LobbySlot = lobbySlot;
		this.newGameScreen = newGameScreen;
		this.playerNameValidator = nameValidator;

		this.EmpireColorDropList.SetColors(Gui.GuiService.EmpireColors);
		this.EmpireColorDropList.SelectedItem = lobbySlot.ColorIndex;

		// Needs session to be set already, since the list depends on the AllowCustomFactions lobby
		// setting, and on the slot's colour for the symbols.
		this.RefreshFactionDroplist();
	
		if (this.IsSlotOfLocalPlayer)
		{
			// The saved name is only sent when it differs from the slot's current custom username,
			// so an unchanged name makes no request.
			string valueStr = Application.Registry.GetValue<string>(LobbySlot.RegistryPathPrefix + LobbySlot.CustomUsernameSuffix, string.Empty);
			if (!string.IsNullOrEmpty(valueStr) && this.LobbySlot.CustomUsername != valueStr)
			{
				valueStr = valueStr.RemoveSeparators(true);
				// Passed by ref, so the request may rewrite valueStr.
				SessionHelper.RequestChangeName(this.session, this.LobbySlot.Index, ref valueStr);
			}
		}
		// Both handlers are removed in Unbind; calling Bind twice without Unbind would make each
		// event fire its handler twice.
		this.session.LobbyDataChange += this.Session_LobbyDataChanged;
		Gui.GuiWrapperProviderService.OnGuiFactionsRefreshed += GuiWrapperProvider_FactionRefreshed;
		this.Refresh();
	}

	public virtual void Unbind()
	{
		if (this.session != null)
		{
			this.session.LobbyDataChange -= this.Session_LobbyDataChanged;
			this.session = null;
		}
		Gui.GuiWrapperProviderService.OnGuiFactionsRefreshed -= GuiWrapperProvider_FactionRefreshed;
		this.LobbySlot = null;
		this.playerNameValidator = null;
	}

	/// <summary>
	/// Order matters: RefreshStates picks GuiFaction from filteredGuiFactions before
	/// RefreshFactionDroplist rebuilds that list, so it reads the list left by the previous build.
	/// </summary>
	public virtual void Refresh()
	{
		if (this.session == null)
		{
			Gui.LogWarning("Trying to refresh a CompetitorSlot with a null session");
			return;
		}

		this.RefreshStates();
		this.RefreshPlayerNameAndHostIcon();
		this.RefreshFactionDroplist();
			
		this.EmpireColorDropList.SelectedItem = this.LobbySlot.ColorIndex;
	
		// Both drop lists become read-only whenever CanModifySlot is false, for example on a
		// locked slot.
		this.FactionDropListReadOnlyModifier.SetReadOnly(!this.CanModifySlot);
		this.EmpireColorDropListReadOnlyModifier.SetReadOnly(!this.CanModifySlot);
	}

	/// <summary>
	/// Sends the colour request and saves it under "&lt;prefix&gt;&lt;slot index&gt;/Color"; the
	/// row itself updates later, when Refresh reads LobbySlot.ColorIndex.
	/// </summary>
	protected virtual void OnEmpireColorDropListSelectionCb(GameObject obj = null)
	{
		int value = this.EmpireColorDropList.SelectedItem;
		SessionHelper.RequestChangeColor(this.session, this.LobbySlot.Index, value);
		Application.Registry.SetValue(GameSettingManager.CompetitorSlotRegistryPathPrefix + this.LobbySlot.Index + "/Color", value);
	}

	private void RefreshFactionDroplist()
	{
		// The modulo wraps the colour index into the table; for example, index 14 with 12 colours
		// uses colour 2.
		this.RebuildFactionDropList(this.EmpireColorDropList.ColorTable[this.LobbySlot.ColorIndex % this.EmpireColorDropList.ColorTable.Count]);
			
		int factionIndex = this.filteredGuiFactions.FindIndex(guiFaction => guiFaction.Name == this.LobbySlot.FactionName);
		// Faction not in the list: an editable slot falls back to the first entry, while a
		// read-only slot tries to add a custom faction from the slot's description and rebuilds
		// with custom factions forced on and the loose validity check.
		if (factionIndex == -1)
		{
			if (this.CanModifySlot)
			{
				factionIndex = 0;
			}
			else if (SessionHelper.TryAddCustomFactionIfNeeded(this.LobbySlot, false))
			{
				this.RebuildFactionDropList(this.EmpireColorDropList.ColorTable[this.LobbySlot.ColorIndex], true, false);
				factionIndex = this.filteredGuiFactions.FindIndex(guiFaction => guiFaction.Name == this.LobbySlot.FactionName);
			}
				
			Game.Assert(factionIndex >= 0,
				"[CompetitorSlot{0}]{1} is not known and could not be decoded from {2} (Pop={3})",
				new object[]{ this.LobbySlot.Index, this.LobbySlot.FactionName, this.LobbySlot.FactionDescription, this.LobbySlot.PopulationDescription });
		}

		// The range guard leaves the current selection untouched when no index was found (-1).
		if (0 <= factionIndex && factionIndex < this.FactionDropList.ItemsCount)
		{
			this.FactionDropList.SelectedItem = factionIndex;
		}
	}

	private void RefreshStates()
	{
		// Join shows only for a free slot in multiplayer while the GUI is not locked, and a locked
		// slot shows it disabled.
		this.JoinButton.Visible = (this.LobbySlot.IsFree && this.session.SessionMode != SessionMode.Single && !this.newGameScreen.GuiLocked);
		this.JoinButton.Enable = !this.LobbySlot.IsLocked;

		// Kick is offered only to the hosting session, in multiplayer, for human slots other than
		// the host's.
		this.KickButton.Visible = (this.session.SessionMode != SessionMode.Single && this.session.IsHosting && this.LobbySlot.IsHuman && !this.IsSlotOfHost);

		this.ReadyIconGroup.Visible = (this.LobbySlot.IsHuman && this.LobbySlot.IsReady);
		this.EliminatedGroup.Visible = this.LobbySlot.IsEliminated;
		// Lock shows only for free, not-ready, non-eliminated multiplayer slots while the GUI is
		// unlocked, and only the host can flip it.
		this.LockToggle.Visible = !this.LobbySlot.IsEliminated && this.session.SessionMode != SessionMode.Single && (this.LobbySlot.IsFree && !this.ReadyIconGroup.Visible && !this.newGameScreen.GuiLocked);
		if (this.LockToggle.Visible)
		{
			this.LockToggle.Enable = this.session.IsHosting;
			this.LockToggle.State = this.LobbySlot.IsLocked;
		}
		GuiFaction masterFaction = filteredGuiFactions.Find((GuiFaction f) => f.Name == LobbySlot.FactionName);
		// Falls back to the first listed faction when the slot's faction is not in the filtered
		// list.
		GuiFaction = masterFaction != null ? masterFaction : filteredGuiFactions[0];

		// Re-lays out both tables after the visibility changes above.
		this.StatesTable.ArrangeChildren(false);
		this.NameAndStatesTable.ArrangeChildren(false);
	}

	private void RefreshPlayerNameAndHostIcon()
	{
		this.HostIcon.Visible = this.IsSlotOfHost;
		// For example, with an upscale factor of 2 the left margin is 4 pixels when the host icon
		// shows and 12 when it does not.
		this.NameAndHostTable.PixelMarginLeft = (this.IsSlotOfHost ? 2 : 6) * AgeUtils.CurrentUpscaleFactor();
		this.NameAndHostTable.ArrangeChildren(false);

		// Only the local player's name field is editable; the label always shows the slot's
		// username.
		this.PlayerNameTextField.AgeTransform.Enable = this.IsSlotOfLocalPlayer;
		this.PlayerNameTextField.Label.TintColor = CompetitorSlot.NameTintColor;
		this.PlayerNameLabel.Text = this.LobbySlot.Username;
	}
	
	/// <summary>
	/// Keeps major, non-hidden factions; custom ones are kept only when allowed (by the lobby
	/// setting or forceAllowCustom) and valid, then the list is sorted and each entry gets a
	/// colour-tinted symbol, a title, a tooltip and an enabled flag.
	/// </summary>
	private void RebuildFactionDropList(Color color, bool forceAllowCustom = false, bool fullValidityCheck = true)
	{
		bool allowCustonFactions = forceAllowCustom || session.GetLobbyData<bool>(LobbyData.GameSettings.AllowCustomFactions, false);

		filteredGuiFactions.Clear();
		for (int i = 0; i < Gui.GuiWrapperProviderService.GuiFactions.Count; i++)
		{
			GuiFaction guiFaction = Gui.GuiWrapperProviderService.GuiFactions[i];
			Faction candidateFaction = guiFaction.Faction;

			bool isCustomAndValid = false;
			if (guiFaction.IsCustom && allowCustonFactions)
			{
				int count;
				int index;
				if (candidateFaction.IsValidCustomFaction(out count, out index, false))
				{
					// With fullValidityCheck off, any faction that passes IsValidCustomFaction is
					// kept even if count or index is negative.
					isCustomAndValid = (!fullValidityCheck || (0 <= count && 0 <= index));
				}
			}

			if (guiFaction.IsMajor && !candidateFaction.IsHidden && ((!guiFaction.IsCustom || isCustomAndValid)))
			{
				this.filteredGuiFactions.Add(guiFaction);
			}
		}
			
		var factionNames = new List<string>();
		var factionDescriptions = new List<string>();
		List<bool> enables = new List<bool>();
		this.filteredGuiFactions.Sort(this.competitorSlotGuiFactionComparer);
		for (int i = 0; i < this.filteredGuiFactions.Count; i++)
		{
			GuiFaction guiFaction = this.filteredGuiFactions[i];
			FailureInfo failureInfo;
			if (guiFaction.IsCustom)
			{
				// Entries that fail the content checks stay in the list, marked disabled, and the
				// failure is folded into their tooltip.
				enables.Add(guiFaction.Faction.CheckCustomFactionDlcConstraints(out failureInfo));
			}			
			else
			{
				enables.Add(guiFaction.Faction.IsIncludedInDownloadableContent(out failureInfo));
			}
			string symbolString = Gui.GetCenteredSymbolString(guiFaction.SymbolString);
			factionNames.Add(Gui.ColorizeText(symbolString, color) + " " + guiFaction.Title);
			string factionDescription = Gui.FormatFailureInfo(guiFaction.Faction.LocalizedDescription, failureInfo);
			factionDescriptions.Add((!string.IsNullOrEmpty(factionDescription)) ? factionDescription : string.Empty);
		}
		this.FactionDropList.SetLabels(factionNames);
		this.FactionDropList.SetTooltips(factionDescriptions);
		this.FactionDropList.SetEnables(enables, true);
	}

	private bool CheckCustomUsername(ref string newName)
	{
		return this.playerNameValidator == null || this.playerNameValidator(newName);
	}
	
	/// <summary>
	/// On losing focus, the separator-stripped name is saved and requested only if it differs from
	/// the registry value and passes validation; otherwise Refresh resets the label from the slot.
	/// </summary>
	private void OnRenamingUnfocusedCb(GameObject obj = null)
	{
		if (base.AgeTransform.Visible && this.session != null)
		{
			string playerName = this.PlayerNameLabel.Text.RemoveSeparators(true);
			string storedName = Application.Registry.GetValue(LobbySlot.RegistryPathPrefix + LobbySlot.CustomUsernameSuffix);
			if (this.session != null && playerName != storedName && this.CheckCustomUsername(ref playerName))
			{
				Application.Registry.SetValue(LobbySlot.RegistryPathPrefix + LobbySlot.CustomUsernameSuffix, playerName);
				SessionHelper.RequestChangeName(this.session, this.LobbySlot.Index, ref playerName);
			}
			else
			{
				this.Refresh();
			}
		}
	}
	
	private void OnRenamingChangedCb(GameObject obj = null)
	{
		string playerName = this.PlayerNameLabel.Text;
		// Gives live feedback while typing by tinting the text red when the validator rejects it.
		this.PlayerNameTextField.Label.TintColor = (this.CheckCustomUsername(ref playerName) ? CompetitorSlot.NameTintColor : CompetitorSlot.NameErrorTintColor);
	}
	
	private void OnRenamingValidatedCb(GameObject obj = null)
	{
		// Validation sends nothing itself; it only clears the focused control.
		AgeManager.Instance.FocusedControl = null;
	}
	
	private void OnFactionDropListSelectionCb(GameObject obj = null)
	{
		Gui.Assert(this.FactionDropList.SelectedItem < this.filteredGuiFactions.Count);
		Gui.AssertNotNull(this.newGameScreen);

		// Relies on filteredGuiFactions matching the drop list's order.
		this.GuiFaction = this.filteredGuiFactions[this.FactionDropList.SelectedItem];
		SessionHelper.RequestChangeFaction(this.session, this.LobbySlot.Index, this.GuiFaction.Faction as MajorFaction);
		// Saves the faction name under "<prefix><slot index>/Faction", next to the colour key.
		Application.Registry.SetValue(GameSettingManager.CompetitorSlotRegistryPathPrefix + this.LobbySlot.Index + "/Faction", this.GuiFaction.Name);
	}
	
	private void OnJoinCb(GameObject obj = null)
	{
		Gui.AssertNotNull(this.session);
		Gui.Assert(this.LobbySlot.IsFree || this.LobbySlot.IsAI);

		SessionHelper.RequestJoinSlot(this.session, this.LobbySlot.Index);
	}
	
	private void OnKickCb(GameObject obj = null)
	{
		Gui.AssertNotNull(this.session);
		Gui.Assert(this.session.IsHosting);
		Gui.Assert(this.LobbySlot.IsHuman);

		SessionHelper.KickUser(this.session, this.LobbySlot.SteamIDMember, "%KickReasonByHost");
	}
	
	private void OnToggleLockCb(GameObject obj = null)
	{
		Gui.AssertNotNull(this.session);
		Gui.Assert(this.session.IsHosting);
		Gui.Assert(!this.LobbySlot.IsHuman);

		// Requests the opposite of the slot's current lock state.
		SessionHelper.RequestLockSlot(this.session, this.LobbySlot.Index, !this.LobbySlot.IsLocked);
	}
	
	private void GuiWrapperProvider_FactionRefreshed()
	{
		// Rebuilds the entries with the lobby setting and the full validity check, but does not
		// change the selected index.
		this.RebuildFactionDropList(this.EmpireColorDropList.ColorTable[this.LobbySlot.ColorIndex], false);
	}	

	private void Session_LobbyDataChanged(object sender, LobbyDataChangeEventArgs args)
	{
		// When the custom-faction setting changes, rebuild, reselect the slot's faction (Max turns
		// a missing -1 into the first entry), sync the popup, then resend it through the selection
		// callback so the session and the registry follow.
		if (args.Key == LobbyData.GameSettings.AllowCustomFactions)
		{
			this.RebuildFactionDropList(this.EmpireColorDropList.ColorTable[this.LobbySlot.ColorIndex]);
			int index = Mathf.Max(0, filteredGuiFactions.FindIndex(f => f.Faction.Name == LobbySlot.FactionName));
			this.FactionDropList.SelectedItem = index;
			this.FactionDropList.PopupMenu.SetSelection(index);
			this.OnFactionDropListSelectionCb(null);
		}
	}

	/// <summary>
	/// Orders by SortOrder, then by faction Priority, both ascending; for example, SortOrder 0
	/// comes before any SortOrder 1, and among SortOrder 1, Priority 5 comes before 7.
	/// </summary>
	private class CompetitorSlotGuiFactionComparer : IComparer<GuiFaction>
	{
		public int Compare(GuiFaction x, GuiFaction y)
		{
			if (x.SortOrder == y.SortOrder)
			{
				return x.Faction.Priority.CompareTo(y.Faction.Priority);
			}
			return x.SortOrder.CompareTo(y.SortOrder);
		}
	}
}
