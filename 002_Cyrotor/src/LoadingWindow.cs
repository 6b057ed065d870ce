/*
 * Runs the loading screen. On show it picks a background image and caption for the local player's
 * lobby slot and rotates a loading tip stored in the application registry. It listens to Progress
 * events to reset the bar, and in multiplayer to MultiplayerProgress events to redraw the
 * per-player status table. Every frame SpecificUpdate moves the bar toward Progress.Current at a
 * fixed rate and keeps a short list of recent progress messages. Load must run before show,
 * because LoadImageAndCaption needs the LoadingWindowGuiElement that Load fetches. OnEndHide
 * removes both event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Extensions;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Utilities;
using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;
using Time = UnityEngine.Time;
using Random = Cyrotor.Utilities.Random;

public class LoadingWindow : GuiWindow
{
	// Constants
	private const int MaxProgressItems = 5;
	/// <summary>
	/// Bar fill rate in progress units per second. At 60 fps each frame adds about 0.033, so going
	/// from 0 to 0.5 takes a quarter of a second.
	/// </summary>
	private const float Speed = 2f;

	// Methods
	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The GUI element is looked up by this window's own type name.
		this.loadingGuiElement = Gui.GetGuiElement<LoadingWindowGuiElement>(base.GetType().ToString());
		Gui.Assert(this.loadingGuiElement != null);
		yield break;
	}


	protected override void Unload()
	{
		this.loadingGuiElement = null;
		base.Unload();
	}


	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.SessionService = Services.GetService<ISessionService>();
		// This cast assumes the session also implements ILobbySlotController, which
		// UpdatePlayerLoadStatusItem uses to look up user names.
		this.SlotController = (ILobbySlotController)this.SessionService.Session;
		this.LoadImageAndCaption();
		// Clearing both the list and previousItem makes the first message of this load always
		// appear, even if it matches the last message of the previous load.
		this.progressStrings.Clear();
		this.previousItem = string.Empty;
		Progress.ProgressChange += this.Progress_ProgressChange;
		this.UpdateProgressBar();
		// Tips are numbered from 1. The registry holds the number to show next, which gives a
		// rotation across loads.
		int intValue = Application.Registry.GetValue<int>(EndlessSpace2Application.Registers.NextLoadingTipNumber, 1);
		GuiElement guiElement = Gui.GetGuiElement("LoadingTip" + intValue);
		// When tip n does not exist, it wraps back to tip 1, unless DontDisplayAnyLoadingTip is
		// set. For example, a stored 7 with no LoadingTip7 shows LoadingTip1 and stores 2.
		if (!this.DontDisplayAnyLoadingTip && guiElement == null && intValue != 1)
		{
			intValue = 1;
			guiElement = Gui.GetGuiElement("LoadingTip1");
		}
		if (guiElement != null)
		{
			this.TipLabel.AgeTransform.Visible = true;
			this.TipLabel.Text = guiElement.Title;
			AgeTransform parent = this.TipLabel.AgeTransform.Parent;
			// The parent is optional, so it is only toggled when one exists.
			if (parent)
			{
				parent.Visible = true;
			}
			intValue++;
			Application.Registry.SetValue<int>(EndlessSpace2Application.Registers.NextLoadingTipNumber, intValue);
		}
		else
		{
			this.TipLabel.AgeTransform.Visible = false;
			AgeTransform parent = this.TipLabel.AgeTransform.Parent;
			if (parent)
			{
				parent.Visible = false;
			}
		}
		// Per-player load status is only shown and tracked when a session exists and is not
		// single-player.
		if (this.SessionService != null && this.SessionService.Session != null && this.SessionService.Session.SessionMode != SessionMode.Single)
		{
			this.PlayerLoadStatusGroup.Visible = true;
			MultiplayerProgress.ProgressChange += this.MultiplayerProgress_ProgressChange;
			this.UpdatePlayerLoadStatus();
		}
		else
		{
			this.PlayerLoadStatusGroup.Visible = false;
		}
		IAudioService audioService = Services.GetService<IAudioService>();
		audioService.SetState(985442775u, 3573931707u);
		if (Gui.ChromaService.SdkAvailable)
		{
			// The lighting colour follows the colour index of the local player's lobby slot.
			Gui.ChromaService.UpdateDefaultChromaColor(Gui.ChromaService.EmpireChromaColors[this.GetLobbySlot().ColorIndex], true);
		}
	}


	protected override void OnEndHide()
	{
		IAudioService audioService = Services.GetService<IAudioService>();
		audioService.SetState(985442775u, 782826392u);
		Progress.ProgressChange -= this.Progress_ProgressChange;
		MultiplayerProgress.ProgressChange -= this.MultiplayerProgress_ProgressChange;
		base.OnEndHide();
	}


	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// The bar and message list only update while the window is visible and Progress reports
		// that work is under way.
		if (base.Visible && Progress.IsProgressing)
		{
			if (this.currentProgress != Progress.Current)
			{
				// The displayed value rises by Speed per second. Mathf.Min then caps it at
				// Progress.Current, so it never overshoots and snaps down if Progress.Current is
				// lower.
				this.currentProgress += Speed * Time.deltaTime;
				this.currentProgress = Mathf.Min(Progress.Current, this.currentProgress);
			}
			this.format.Length = 0;
			if (Progress.Message != null)
			{
				this.format.Append(Progress.Message);
				// A trailing carriage return is stripped, so messages that differ only by it count
				// as the same entry.
				if (this.format.Length > 0 && this.format[this.format.Length - 1] == '\r')
				{
					this.format.Remove(this.format.Length - 1, 1);
				}
			}
			this.newItem = this.format.ToString();
			if (this.newItem != this.previousItem)
			{
				// The newest message goes first. The loop below keeps only the five newest. The
				// table is rebuilt only when the message text changes, not every frame.
				this.progressStrings.Insert(0, this.newItem);
				this.previousItem = this.newItem;
				while (this.progressStrings.Count > MaxProgressItems)
				{
					this.progressStrings.RemoveAt(this.progressStrings.Count - 1);
				}
				this.ProgressItemTable.ReserveChildren(this.progressStrings.Count, this.ProgressItemPrefab, "Item");
				this.ProgressItemTable.RefreshChildrenIList(this.progressStrings, new AgeTransform.RefreshTableItem<string>(this.RefreshProgressItem));
				this.ProgressItemTable.ArrangeChildren(false);
			}
			// Progress is a 0 to 1 fraction, so 0.37 gives a 37 percent fill.
			this.ProgressValue.PercentRight = 100f * this.currentProgress;
		}
	}


	private void LoadImageAndCaption()
	{
		// Without the element from Load there is no caption and no fallback texture list, so it
		// bails out.
		if (this.loadingGuiElement == null)
		{
			Gui.LogWarning("loadingGuiElement is null. We are calling this method before the Load of after the Unload.");
			return;
		}
		LobbySlot lobbySlot = this.GetLobbySlot();
		if (lobbySlot == null)
		{
			Gui.LogWarning("LobbySlot is null. Something went wrong.");
			return;
		}
		AffinityGuiElement affinityGuiElement = null;
		// A random faction is not known yet. A placeholder image is shown and the coroutine calls
		// this method again once the slot has a real faction, so the caption is set then.
		if (lobbySlot.FactionName != Faction.RandomFaction)
		{
			GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(lobbySlot.FactionName, false);
			if (guiFaction != null)
			{
				affinityGuiElement = guiFaction.AffinityVisualGuiElement;
			}
		}
		else
		{
			this.LoadingImage.Image = this.temporaryImage;
			base.StartCoroutine(this.WaitForDefiniteFactionCoroutine());
			return;
		}
		// Fallback order: the faction's affinity visual, then the affinity mapped from the slot's
		// population description, then a random texture from the loading element.
		if (affinityGuiElement == null && !string.IsNullOrEmpty(lobbySlot.PopulationDescription))
		{
			StaticString populationDescription = PopulationDefinition.ExtractAffinityMapping(lobbySlot.PopulationDescription);
			affinityGuiElement = Gui.GetGuiElement<AffinityGuiElement>(populationDescription);
		}
		if (affinityGuiElement != null)
		{
			this.LoadingImage.Image = AgeManager.Instance.FindDynamicTexture(affinityGuiElement.Icons[Gui.ImageSize.Loading], false, false);
		}
		else
		{
			if (this.loadingGuiElement.TexturePaths == null || this.loadingGuiElement.TexturePaths.Length == 0)
			{
				Gui.LogError("No textures paths provided in '{0}'.", new object[]
				{
					this.loadingGuiElement.Name
				});
				return;
			}
			// Seeded from the current tick count so each load can pick a different texture.
			Random random = new Random((int)DateTime.Now.Ticks);
			string text = this.loadingGuiElement.TexturePaths[random.Next(this.loadingGuiElement.TexturePaths.Length)];
			Gui.Assert(!string.IsNullOrEmpty(text));
			Texture2D texture2D = AgeManager.Instance.FindDynamicTexture(text, false, false);
			if (texture2D == null)
			{
				Gui.LogError("Texture '{0}' could not be loaded.", new object[]
				{
					text
				});
				return;
			}
			this.LoadingImage.Image = texture2D;
		}
		// The caption is only set when an image was assigned. The error and random-faction returns
		// above leave it unchanged.
		this.Caption.Text = this.loadingGuiElement.Title;
	}


	private void MultiplayerProgress_ProgressChange(SteamID steamIDUser, int empireIndex, string status)
	{
		Diagnostics.Log("[MP_Progress] Empire#{0} {1} {2}", new object[]
		{
			empireIndex,
			steamIDUser,
			status
		});
		this.UpdatePlayerLoadStatus();
	}


	private void Progress_ProgressChange(object sender, EventArgs e)
	{
		this.UpdateProgressBar();
	}


	private void RefreshProgressItem(AgeTransform item, string text, int index)
	{
		AgePrimitiveLabel component = item.GetComponent<AgePrimitiveLabel>();
		component.Text = text;
		// Older messages fade by 0.2 per position. Index 0 is fully opaque, and index 4, the last
		// kept, has alpha 0.2.
		item.Alpha = 1f - 0.2f * index;
	}


	/// <summary>
	/// Runs on each Progress change. It resets the displayed value to 0 when a new phase starts:
	/// the caption changed, progress went backwards, or the previous phase had reached 1. The
	/// snapshot taken here is compared on the next call.
	/// </summary>
	private void UpdateProgressBar()
	{
		if (this.lastCaption != Progress.Caption)
		{
			this.currentProgress = 0f;
		}
		else if (this.lastProgress > Progress.Current)
		{
			this.currentProgress = 0f;
		}
		else if (this.lastProgress == 1f)
		{
			this.currentProgress = 0f;
		}
		this.lastProgress = Progress.Current;
		this.lastCaption = Progress.Caption;
	}


	private void UpdatePlayerLoadStatus()
	{
		MultiplayerProgress.UserProgress[] userProgresses = MultiplayerProgress.UserProgresses;
		this.PlayerLoadStatusTable.ReserveChildren(userProgresses.Length, this.PlayerLoadStatusPrefab, "Item");
		this.PlayerLoadStatusTable.RefreshChildrenIList(userProgresses, new AgeTransform.RefreshTableItem<MultiplayerProgress.UserProgress>(this.UpdatePlayerLoadStatusItem));
		this.PlayerLoadStatusTable.ArrangeChildren(false);
		// Shifting left by half the table width centres it on its anchor. For example, a width of
		// 400 gives an offset of -200.
		this.PlayerLoadStatusTable.PixelOffsetLeft = -0.5f * this.PlayerLoadStatusTable.Width;
	}


	private void UpdatePlayerLoadStatusItem(AgeTransform tableItem, MultiplayerProgress.UserProgress userProgress, int index)
	{
		PlayerLoadStatus component = tableItem.GetComponent<PlayerLoadStatus>();
		component.PlayerStatus.Text = string.Empty;
		if (!string.IsNullOrEmpty(userProgress.Status))
		{
			// The status is turned into a localization key rather than shown as raw text.
			component.PlayerStatus.Text = string.Format("%LoadingUserStatus_{0}", userProgress.Status);
		}
		component.PlayerTitle.Text = "Default";
		// The title stays "Default" unless Steam is running and the name can be resolved through
		// the lobby slot controller.
		if (SteamAPI.IsSteamRunning)
		{
			component.PlayerTitle.Text = LobbySlot.FindUsername(this.SlotController, userProgress.SteamIDUser);
		}
	}


	private LobbySlot GetLobbySlot()
	{
		ILobbySlotProvider lobbySlotProvider = this.SessionService.Session as ILobbySlotProvider;
		LobbySlot lobbySlot = null;
		// Without a valid Steam user, the first slot is taken as the local player's.
		if (!this.SessionService.Session.SteamIDUser.IsValid)
		{
			lobbySlot = lobbySlotProvider[0];
		}
		else
		{
			lobbySlot = lobbySlotProvider.GetBySteamID(this.SessionService.Session.SteamIDUser);
		}
		return lobbySlot;
	}


	private IEnumerator WaitForDefiniteFactionCoroutine()
	{
		LobbySlot slot = this.GetLobbySlot();
		// Polls once per frame on the slot captured at start until its faction is neither empty
		// nor random.
		while (StaticString.IsNullOrEmpty(slot.FactionName) || slot.FactionName == Faction.RandomFaction)
		{
			yield return null;
		}
		this.LoadImageAndCaption();
		yield break;
	}

	// Fields
	public AgePrimitiveImage LoadingImage;
	public AgePrimitiveLabel Caption;
	public AgeTransform ProgressValue;
	public AgeTransform ProgressItemTable;
	public Transform ProgressItemPrefab;
	public AgePrimitiveLabel TipLabel;
	public AgeTransform PlayerLoadStatusGroup;
	public AgeTransform PlayerLoadStatusTable;
	public Transform PlayerLoadStatusPrefab;
	public Texture2D temporaryImage;
	private LoadingWindowGuiElement loadingGuiElement = null;
	private float currentProgress;
	private float lastProgress;
	/// <summary>
	/// Recent progress messages, newest first, at most MaxProgressItems long.
	/// </summary>
	private List<string> progressStrings = new List<string>();
	private string lastCaption = string.Empty;
	/// <summary>
	/// Reused every frame and cleared by setting Length to 0.
	/// </summary>
	private StringBuilder format = new StringBuilder();
	private string newItem = string.Empty;
	/// <summary>
	/// Last message text added to the list. Used to detect a change.
	/// </summary>
	private string previousItem = string.Empty;

	// Properties
	public ISessionService SessionService { get; private set; }

	public ILobbySlotController SlotController { get; private set; }

	/// <summary>
	/// When set, only the wrap-around to tip 1 is skipped.
	/// </summary>
	public bool DontDisplayAnyLoadingTip { get; set; }
}
