/*
 * Shows the lobby's other competitors as a table of CompetitorSlot items and offers a Steam invite
 * button to the host. When shown, the panel takes the current Session and subscribes to its
 * change, chat and slot-collection events. Those handlers either refresh a single bound slot in
 * place or set Dirty. Refresh then unbinds every row, rebuilds otherLobbySlots from the provider,
 * and binds one row per slot. Hiding reverses this by unbinding rows and clearing the Session.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class NewGameCompetitorSlotsPanel : GuiPanel, INewGameCustomPanel
{
	public Transform CompetitorSlotPrefab;

	public AgeTransform OtherCompetitorSlotsTable;

	public AgeControlButton InviteButton;

	/// <summary>
	/// The same count is passed as a literal to ReserveChildren in Load.
	/// </summary>
	private const int ReservedCompetitorsSlots = 7;

	private NewGameScreen newGameScreen;

	/// <summary>
	/// Set only through the Session property, so event subscriptions follow the referenced session.
	/// </summary>
	private Cyrotor.WeakReference<Session> privateSessionWeakRef;

	/// <summary>
	/// Rebuilt by DiscriminatePlayerSlotFromTheOthers. It drives both the table rows and the
	/// name-uniqueness check in CompetitorSlotRenamingValidator.
	/// </summary>
	private List<LobbySlot> otherLobbySlots = new List<LobbySlot>();

	private Session Session
	{
		get
		{
			if (this.privateSessionWeakRef == null)
			{
				return null;
			}
			return this.privateSessionWeakRef.Target;
		}
		set
		{
			// Detach from the previous session first, so a replaced or cleared session no longer
			// calls into this panel.
			if (this.privateSessionWeakRef != null && this.privateSessionWeakRef.Target != null)
			{
				this.privateSessionWeakRef.Target.SessionChange -= this.Session_SessionChange;
				this.privateSessionWeakRef.Target.LobbyChatMessage -= this.Session_LobbyChatMessage;
				((ILobbySlotProvider)this.privateSessionWeakRef.Target).OnCollectionChange -= this.ILobbySlotProvider_OnCollectionChange;
			}
			this.privateSessionWeakRef = null;
			if (value != null)
			{
				this.privateSessionWeakRef = new Cyrotor.WeakReference<Session>(value);
			}
			if (this.privateSessionWeakRef != null && this.privateSessionWeakRef.Target != null)
			{
				this.privateSessionWeakRef.Target.SessionChange += this.Session_SessionChange;
				this.privateSessionWeakRef.Target.LobbyChatMessage += this.Session_LobbyChatMessage;
				((ILobbySlotProvider)this.privateSessionWeakRef.Target).OnCollectionChange += this.ILobbySlotProvider_OnCollectionChange;
			}
		}
	}

	private ILobbySlotProvider LobbySlotProvider
	{
		get
		{
			return this.Session;
		}
	}

	public void Load(NewGameScreen newGameScreen)
	{
		base.Load();
		// Pre-creates seven rows and preloads each one, so the table has items before any lobby
		// data arrives.
		this.OtherCompetitorSlotsTable.ReserveChildren(7, this.CompetitorSlotPrefab, "CompetitorSlot");
		for (int i = 0; i < 7; i++)
		{
			CompetitorSlot component = this.OtherCompetitorSlotsTable.Children[i].GetComponent<CompetitorSlot>();
			component.Preload();
		}

		this.newGameScreen = newGameScreen;
	}

	public override void Unload()
	{
		this.newGameScreen = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		ISessionService sessionService = Services.GetService<ISessionService>();
		// Session becomes null if the service holds no Session of this concrete type, and the
		// panel then hides itself.
		this.Session = (sessionService.Session as Session);
		if (this.Session == null)
		{
			Gui.LogWarning("Trying to show a NewGameCompetitorSlotsPanel with no Session");
			base.Hide(true);
			return;
		}
		// SessionState.OnLockLobbyUI is static, so the handler must be removed in OnEndHide.
		// Removing a new delegate built from the same target and method works because delegates
		// compare equal on both.
		SessionState.OnLockLobbyUI += new SessionState.LockLobbyGUIEventHandler(this.SessionState_OnLockLobbyUI);
		base.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		SessionState.OnLockLobbyUI -= new SessionState.LockLobbyGUIEventHandler(this.SessionState_OnLockLobbyUI);
		foreach (CompetitorSlot competitorSlot in this.OtherCompetitorSlotsTable.GetChildren<CompetitorSlot>(true))
		{
			competitorSlot.Unbind();
		}
		this.Session = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The invite button is shown only to the host of a non-single session. It is disabled
		// while the new-game screen is GUI-locked.
		this.InviteButton.Visible = (this.Session.SessionMode != SessionMode.Single && this.Session.IsHosting);
		this.InviteButton.Enable = !this.newGameScreen.GuiLocked;
		// With fewer than two lobby slots the table keeps its current bindings.
		if (this.LobbySlotProvider.Count < 2)
		{
			return;
		}
		// Rows are unbound before rebinding because the slot list may have changed size or order.
		foreach (CompetitorSlot competitorSlot in this.OtherCompetitorSlotsTable.GetChildren<CompetitorSlot>(true))
		{
			competitorSlot.Unbind();
		}
		this.DiscriminatePlayerSlotFromTheOthers();
		this.OtherCompetitorSlotsTable.ReserveChildren(this.otherLobbySlots.Count, this.CompetitorSlotPrefab, "CompetitorSlot");
		this.OtherCompetitorSlotsTable.RefreshChildrenIList(this.otherLobbySlots, new AgeTransform.RefreshTableItem<LobbySlot>(this.RefreshCompetitorSlot));
	}

	private void DiscriminatePlayerSlotFromTheOthers()
	{
		this.otherLobbySlots.Clear();
		ISteamService steamService = Services.GetService<ISteamService>();
		// With Steam running, every slot except the local user's is listed, AI included. Without
		// Steam only non-human slots are kept. Example: local human, remote human and one AI give
		// two entries with Steam and one without.
		if (steamService != null && steamService.IsSteamRunning)
		{
			foreach (LobbySlot lobbySlot in this.LobbySlotProvider)
			{
				if (lobbySlot.SteamIDMember != this.Session.SteamIDUser)
				{
					this.otherLobbySlots.Add(lobbySlot);
				}
			}
		}
		else
		{
			foreach (LobbySlot slot in this.LobbySlotProvider)
			{
				if (!slot.IsHuman)
				{
					this.otherLobbySlots.Add(slot);
				}
			}
		}
		Gui.Assert(this.otherLobbySlots.Count > 0);
	}

	private void RefreshCompetitorSlot(AgeTransform tableItem, LobbySlot lobbySlot, int index)
	{
		CompetitorSlot component = tableItem.GetComponent<CompetitorSlot>();
		if (component != null)
		{
			component.Bind(this.Session, lobbySlot, this.newGameScreen, new CompetitorSlot.PlayerNameValidator(this.CompetitorSlotRenamingValidator), true);
		}
	}

	private bool CompetitorSlotRenamingValidator(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		if (Gui.IsLocalizationKey(name))
		{
			return false;
		}
		// Names are compared to otherLobbySlots as built by the last
		// DiscriminatePlayerSlotFromTheOthers call, with exact, case-sensitive string equality.
		for (int i = 0; i < this.otherLobbySlots.Count; i++)
		{
			if (this.otherLobbySlots[i].Username == name)
			{
				return false;
			}
		}
		return true;
	}

	private void OnInviteCb()
	{
		ISteamService steamService = Services.GetService<ISteamService>();
		Gui.AssertNotNull(steamService);
		// Both a null lobby ID and SteamID.Zero stop the call before the Steam overlay invite
		// dialog opens.
		if (this.Session.SteamIDLobby == null)
		{
			Gui.LogWarning("Steam Lobby ID is null");
			return;
		}
		if (this.Session.SteamIDLobby == Cyrotor.Interop.Steamworks.SteamID.Zero)
		{
			Gui.LogWarning("Steam Lobby ID is invalid");
			return;
		}
		steamService.SteamFriends.ActivateGameOverlayInviteDialog(this.Session.SteamIDLobby);
	}

	private void SessionState_OnLockLobbyUI(bool locked)
	{
		base.Dirty = true;
	}

	private void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
		base.Dirty = true;
	}

	private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
	{
		// Only chat messages starting with the "r:/" prefix set Dirty; all others are ignored.
		if (e.Message.StartsWith("r:/"))
		{
			base.Dirty = true;
		}
	}

	private void ILobbySlotProvider_OnCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// A Refresh action carries one changed slot. Any other collection action rebuilds the
		// list, and sets Dirty only if at least two slots remain.
		if (e.Action == CollectionChangeAction.Refresh)
		{
			LobbySlot lobbySlot = e.Element as LobbySlot;
			if (lobbySlot == null)
			{
				Gui.LogWarning("Notified of a LobbySlot changed but no LobbySlot is provided.");
				return;
			}
			// Another competitor's change refreshes only the row bound to that exact slot object,
			// with no full rebuild. A change to the local user's slot rebuilds the list instead.
			if (lobbySlot.SteamIDMember != this.Session.SteamIDUser)
			{
				foreach (CompetitorSlot competitorSlot in this.OtherCompetitorSlotsTable.GetChildren<CompetitorSlot>(true))
				{
					if (competitorSlot.LobbySlot == lobbySlot)
					{
						competitorSlot.Refresh();
					}
				}
			}
			else
			{
				this.DiscriminatePlayerSlotFromTheOthers();
				base.Dirty = true;
			}
		}
		else
		{
			this.DiscriminatePlayerSlotFromTheOthers();
			if (this.LobbySlotProvider.Count >= 2)
			{
				base.Dirty = true;
			}
		}
	}
}
