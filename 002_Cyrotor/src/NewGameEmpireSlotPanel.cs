/*
 * Shows the local player's own lobby slot in a single PlayerCompetitorSlot and keeps it bound to
 * the current Session. Like the competitor table, it takes the Session when shown and listens to
 * chat and slot-collection events. Those events refresh the bound slot directly or set Dirty.
 * Refresh then rebinds the player's slot and enables the panel unless the new-game screen is
 * GUI-locked.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System;
using System.ComponentModel;
using UnityEngine;

public class NewGameEmpireSlotPanel : GuiPanel, INewGameCustomPanel
{
	public PlayerCompetitorSlot PlayerCompetitorSlot;

	private LobbySlot playerLobbySlot;

	private NewGameScreen newGameScreen;

	private Cyrotor.WeakReference<Session> privateSessionWeakRef;

	/// <summary>
	/// Holds the faction bound on the last Refresh, so the portrait animates only when the faction
	/// changes. It is cleared on hide, so the next show animates again.
	/// </summary>
	private StaticString previousFactionNameOfAnimatedPortrait;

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
			if (this.privateSessionWeakRef != null && this.privateSessionWeakRef.Target != null)
			{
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
		this.newGameScreen = newGameScreen;
		this.PlayerCompetitorSlot.Preload();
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
		// Session stays null if the service holds no Session of this concrete type, and the panel
		// then hides itself.
		this.Session = (sessionService.Session as Session);
		if (this.Session == null)
		{
			Gui.LogWarning("Trying to show a NewGameEmpireSlotPanel with no Session");
			base.Hide(true);
			return;
		}
		SessionState.OnLockLobbyUI += new SessionState.LockLobbyGUIEventHandler(this.SessionState_OnLockLobbyUI);
		base.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Unsubscribes from the static lock event and unbinds both the slot and its portrait
		// before clearing Session, which also detaches the session handlers.
		SessionState.OnLockLobbyUI -= new SessionState.LockLobbyGUIEventHandler(this.SessionState_OnLockLobbyUI);
		this.PlayerCompetitorSlot.Unbind();
		this.PlayerCompetitorSlot.UnbindPortrait();
		this.previousFactionNameOfAnimatedPortrait = null;
		this.Session = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// With fewer than two lobby slots the current binding is left as it is.
		if (this.LobbySlotProvider.Count < 2)
		{
			return;
		}
		this.PlayerCompetitorSlot.Unbind();
		// If Gui.GetPlayerLobbySlot finds no slot for the player, the slot is hidden instead of
		// bound.
		this.playerLobbySlot = Gui.GetPlayerLobbySlot(this.Session);
		if (this.playerLobbySlot != null)
		{
			this.PlayerCompetitorSlot.AgeTransform.Visible = true;
			bool enableAnimated = true;
			// Example: binding faction A twice passes false the second time. A switch to faction B
			// passes true.
			if (this.previousFactionNameOfAnimatedPortrait == this.playerLobbySlot.FactionName)
			{
				enableAnimated = false;
			}
			this.previousFactionNameOfAnimatedPortrait = this.playerLobbySlot.FactionName;
			this.PlayerCompetitorSlot.Bind(this.Session, this.playerLobbySlot, this.newGameScreen, new CompetitorSlot.PlayerNameValidator(this.CompetitorSlotRenamingValidator), enableAnimated);
		}
		else
		{
			this.PlayerCompetitorSlot.AgeTransform.Visible = false;
		}
		base.AgeTransform.Enable = !this.newGameScreen.GuiLocked;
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
		Cyrotor.Unity.Steam.ISteamService steamService = Services.GetService<Cyrotor.Unity.Steam.ISteamService>();
		// Renaming here requires Steam, unlike the competitor table's validator, which has no such
		// check.
		if (steamService == null || !steamService.IsSteamRunning)
		{
			Gui.LogWarning("Not connected to Steam, no player renaming allowed.");
			return false;
		}
		// Iterates the live provider and skips the local user's slot, so keeping the player's
		// current name is not treated as a clash.
		foreach (LobbySlot lobbySlot in this.LobbySlotProvider)
		{
			if (lobbySlot.SteamIDMember != this.Session.SteamIDUser)
			{
				if (lobbySlot.Username == name)
				{
					return false;
				}
			}
		}
		return true;
	}

	private void SessionState_OnLockLobbyUI(bool locked)
	{
		base.Dirty = true;
	}

	private void Session_LobbyChatMessage(object sender, LobbyChatMessageEventArgs e)
	{
		if (e.Message.StartsWith("r:/"))
		{
			base.Dirty = true;
		}
	}

	private void ILobbySlotProvider_OnCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action == CollectionChangeAction.Refresh)
		{
			LobbySlot lobbySlot = e.Element as LobbySlot;
			if (lobbySlot == null)
			{
				Gui.LogWarning("Notified of a LobbySlot changed but no LobbySlot is provided.");
				return;
			}
			// Only Refresh actions for the local user's slot are handled; every other collection
			// action is ignored. If the bound slot object is the one that changed, it is refreshed
			// in place. Otherwise the player's slot is fetched again and Dirty is set so it is
			// rebound.
			if (lobbySlot.SteamIDMember == this.Session.SteamIDUser)
			{
				if (this.PlayerCompetitorSlot.LobbySlot == lobbySlot)
				{
					this.PlayerCompetitorSlot.Refresh();
				}
				else
				{
					this.playerLobbySlot = Gui.GetPlayerLobbySlot(this.Session);
					base.Dirty = true;
				}
			}
		}
	}
}
