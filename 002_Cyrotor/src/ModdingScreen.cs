/*
 * Runs the mod management window: the player builds an ordered list of activated mods, compares it
 * with the runtime's current module configuration, publishes mods to the Steam Workshop and
 * reloads the runtime with the new list. Load waits for four services and assigns each through a
 * property whose setter moves the event subscriptions. Unload assigns null to each of those
 * properties, which detaches the handlers. OnBeginShow rebuilds ActivatedGuiMods from the
 * available-mods panel's custom configuration or from the running configuration. Service events
 * mostly just set Dirty, so Refresh redraws the panels and buttons, while publication progress is
 * tracked in publicationTasks until each task succeeds or fails.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ModdingScreen : GuiWindow, IInputHandler
{
	public ModdingAvailableModsPanel AvailableModsPanel;

	public ModdingSelectedModPanel SelectedModPanel;

	public ModdingLogPanel LogPanel;

	public AgeTransform ButtonsGroup;

	public AgeTransform SteamWorkshopButton;

	public AgeTransform ValidateButton;

	public AgeTransform WorkshopLegalAgreementButton;

	public AgeTransform WorkshopLegalAgreementLabel;

	public AgeTransform ModdingManualButton;

	public AgeTransform ModdingManualLabel;

	private GameObject gameLogo;

	private IRuntimeService privateRuntimeService;

	private IRuntimeModulePublicationService privateRuntimeModulePublicationService;

	private IRuntimeModuleSubscriptionService privateRuntimeModuleSubscriptionService;

	private ISteamUGCService privateSteamUGCService;

	private GuiMod privateHoveredGuiMod;

	private List<IRuntimeModulePublicationTask> publicationTasks = new List<IRuntimeModulePublicationTask>();

	private GuiMod tempGuiModToPublish;

	/// <summary>
	/// True when the activated list differs from the running configuration by length or by the
	/// module name at any index, so order matters: running [Vanilla, A] against activated [A,
	/// Vanilla] counts as a change. Reads ActivatedGuiMods, which is null outside Load/Unload.
	/// </summary>
	public bool HasChanged
	{
		get
		{
			if (RuntimeService.Runtime.Configuration.Length != ActivatedGuiMods.Count)
			{
				return true;
			}
			for (int i = 0; i < RuntimeService.Runtime.Configuration.Length; i++)
			{
				if (RuntimeService.Runtime.Configuration[i].ModuleName != ActivatedGuiMods[i].Name)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// The list order becomes the module order passed to ReloadRuntime. ActivateGuiMod and
	/// DeactivateGuiMod treat index 0 as the game-rules slot, so the list must not be empty when
	/// they handle a GameRules mod.
	/// </summary>
	public List<GuiMod> ActivatedGuiMods { get; set; }

	/// <summary>
	/// Backed by the field named privateHoveredGuiMod. Assigning a different mod marks
	/// SelectedModPanel dirty, and assigning the current value does nothing.
	/// </summary>
	public GuiMod SelectedGuiMod
	{
		get
		{
			return privateHoveredGuiMod;
		}
		set
		{
			if (value != privateHoveredGuiMod)
			{
				privateHoveredGuiMod = value;
				SelectedModPanel.Dirty = true;
			}
		}
	}

	/// <summary>
	/// Wraps the live list, so readers see tasks added or removed after they take the collection.
	/// </summary>
	public ReadOnlyCollection<IRuntimeModulePublicationTask> PublicationTasks => publicationTasks.AsReadOnly();

	public IRuntimeService RuntimeService
	{
		get
		{
			return privateRuntimeService;
		}
		set
		{
			// Unsubscribes the old service before replacing it so that a stale service no longer
			// calls back into this window. Assigning null, as Unload does, only detaches.
			if (privateRuntimeService != null)
			{
				privateRuntimeService.RuntimeModuleDatabaseUpdate -= RuntimeService_RuntimeModuleDatabaseUpdate;
			}
			privateRuntimeService = value;
			if (privateRuntimeService != null)
			{
				privateRuntimeService.RuntimeModuleDatabaseUpdate += RuntimeService_RuntimeModuleDatabaseUpdate;
			}
		}
	}

	public IRuntimeModulePublicationService RuntimeModulePublicationService
	{
		get
		{
			return privateRuntimeModulePublicationService;
		}
		set
		{
			// Same swap pattern as RuntimeService, covering all three publication events.
			if (privateRuntimeModulePublicationService != null)
			{
				privateRuntimeModulePublicationService.RuntimeModulePublicationProgress -= RuntimeModulePublicationService_RuntimeModulePublicationProgress;
				privateRuntimeModulePublicationService.RuntimeModulePublicationSubmited -= RuntimeModulePublicationService_RuntimeModulePublicationSubmited;
				privateRuntimeModulePublicationService.RuntimeModulePublicationSubmitionFailed -= RuntimeModulePublicationService_RuntimeModulePublicationSubmitionFailed;
			}
			privateRuntimeModulePublicationService = value;
			if (privateRuntimeModulePublicationService != null)
			{
				privateRuntimeModulePublicationService.RuntimeModulePublicationProgress += RuntimeModulePublicationService_RuntimeModulePublicationProgress;
				privateRuntimeModulePublicationService.RuntimeModulePublicationSubmited += RuntimeModulePublicationService_RuntimeModulePublicationSubmited;
				privateRuntimeModulePublicationService.RuntimeModulePublicationSubmitionFailed += RuntimeModulePublicationService_RuntimeModulePublicationSubmitionFailed;
			}
		}
	}

	public IRuntimeModuleSubscriptionService RuntimeModuleSubscriptionService
	{
		get
		{
			return privateRuntimeModuleSubscriptionService;
		}
		set
		{
			if (privateRuntimeModuleSubscriptionService != null)
			{
				privateRuntimeModuleSubscriptionService.ItemDownloadProgress -= RuntimeModuleSubscriptionService_ItemDownloadProgress;
			}
			privateRuntimeModuleSubscriptionService = value;
			if (privateRuntimeModuleSubscriptionService != null)
			{
				privateRuntimeModuleSubscriptionService.ItemDownloadProgress += RuntimeModuleSubscriptionService_ItemDownloadProgress;
			}
		}
	}

	public ISteamUGCService SteamUGCService
	{
		get
		{
			return privateSteamUGCService;
		}
		set
		{
			if (privateSteamUGCService != null)
			{
				privateSteamUGCService.SteamUGCDownloadItemResult -= SteamUGCService_SteamUGCDownloadItemResult;
				privateSteamUGCService.SteamUGCItemUpdateSubmited -= SteamUGCService_SteamUGCItemUpdateSubmited;
				privateSteamUGCService.SteamUGCRemoteStoragePublishedFileSubscribed -= SteamUGCService_SteamUGCRemoteStoragePublishedFileSubscribed;
				privateSteamUGCService.SteamUGCRemoteStoragePublishedFileUnsubscribed -= SteamUGCService_SteamUGCRemoteStoragePublishedFileUnsubscribed;
			}
			privateSteamUGCService = value;
			if (privateSteamUGCService != null)
			{
				privateSteamUGCService.SteamUGCDownloadItemResult += SteamUGCService_SteamUGCDownloadItemResult;
				privateSteamUGCService.SteamUGCItemUpdateSubmited += SteamUGCService_SteamUGCItemUpdateSubmited;
				privateSteamUGCService.SteamUGCRemoteStoragePublishedFileSubscribed += SteamUGCService_SteamUGCRemoteStoragePublishedFileSubscribed;
				privateSteamUGCService.SteamUGCRemoteStoragePublishedFileUnsubscribed += SteamUGCService_SteamUGCRemoteStoragePublishedFileUnsubscribed;
			}
		}
	}

	/// <summary>
	/// Looked up by name and cached on first use. Unity's GameObject.Find returns only active
	/// objects. A null or destroyed result fails the == null test, so the lookup is repeated on the
	/// next access.
	/// </summary>
	private GameObject GameLogo
	{
		get
		{
			if (gameLogo == null)
			{
				gameLogo = GameObject.Find("MainMenuLogo");
			}
			return gameLogo;
		}
	}

	public bool HandleInput(StaticString inputAction)
	{
		// Right-click and Exit are consumed, returning true, whatever the outcome. Unsaved changes
		// raise a confirmation whose Ok answer goes to OnConfirmExit, and otherwise the main menu
		// opens directly.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			if (HasChanged)
			{
				Gui.GuiService.ShowMessage(Gui.Localize("%ModdingScreenExitConfirmation"), MessageBoxType.IMPORTANT, OnConfirmExit, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
			}
			else
			{
				MainMenuScreen window = Gui.GuiService.GetWindow<MainMenuScreen>();
				Gui.GuiService.ShowWindow(window);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Validate is disabled with a failure reason when HasChanged is false. The Workshop button is
	/// disabled when Steam UGC is not running.
	/// </summary>
	public void RefreshButtons()
	{
		StaticString failure = null;
		if (!HasChanged)
		{
			failure = FailureFlags.NoChangesMods;
		}
		// Builds a bullet list of titles for the tooltip: titles "Rules" and "Ships" give "-
		// Rules\n- Ships". An empty list leaves just "- ".
		string activatedModTitles = "- ";
		for (int i = 0; i < ActivatedGuiMods.Count; i++)
		{
			activatedModTitles += ActivatedGuiMods[i].Title;
			if (i < ActivatedGuiMods.Count - 1)
			{
				activatedModTitles += "\n- ";
			}
		}
		string validateDescription = Gui.Localize("%ModdingScreenValidateButtonDescription", activatedModTitles);
		if (!StaticString.IsNullOrEmpty(failure))
		{
			ValidateButton.Enable = false;
			ValidateButton.AgeTooltip.Content = Gui.FormatFailure(validateDescription, failure);
		}
		else
		{
			ValidateButton.Enable = true;
			ValidateButton.AgeTooltip.Content = validateDescription;
		}
		failure = null;
		if (!SteamUGCService.IsSteamUGCRunning)
		{
			failure = FailureFlags.SteamNotRunning;
		}
		if (!StaticString.IsNullOrEmpty(failure))
		{
			SteamWorkshopButton.Enable = false;
			SteamWorkshopButton.AgeTooltip.Content = Gui.FormatFailure("%ModdingScreenSteamWorkshopButtonDescription", failure);
		}
		else
		{
			SteamWorkshopButton.Enable = true;
			SteamWorkshopButton.AgeTooltip.Content = Gui.Localize("%ModdingScreenSteamWorkshopButtonDescription");
		}
	}

	public void ActivateGuiMod(GuiMod guiMod)
	{
		// A game-rules mod replaces whatever sits at index 0, so only one is active at a time.
		// Every other type is appended, which places it last in load order.
		if (guiMod.Type == RuntimeModuleType.GameRules)
		{
			ActivatedGuiMods[0] = guiMod;
		}
		else
		{
			ActivatedGuiMods.Add(guiMod);
		}
	}

	public void DeactivateGuiMod(GuiMod guiMod)
	{
		if (guiMod.Type == RuntimeModuleType.GameRules)
		{
			// Deactivating the game-rules mod puts vanilla back at index 0 so the slot is never
			// empty. List.Remove drops only the first matching entry.
			ActivatedGuiMods[0] = Gui.GuiWrapperProviderService.GetGuiMod(RuntimeService.VanillaModuleName);
		}
		else
		{
			ActivatedGuiMods.Remove(guiMod);
		}
	}

	/// <summary>
	/// The message box callback receives no mod, so the mod is parked in tempGuiModToPublish until
	/// OnConfirmPublishMod reads it. A PublishedFileId above zero means the item already exists on
	/// the Workshop, so the update wording is used.
	/// </summary>
	public void PublishMod(GuiMod guiMod)
	{
		string key = "%ModdingScreenPublishSelectedModConfirmation";
		if (guiMod.PublishedFileId > 0)
		{
			key = "%ModdingScreenUpdateSelectedModConfirmation";
		}
		tempGuiModToPublish = guiMod;
		Gui.GuiService.ShowMessage(Gui.Localize(key, guiMod.Title), MessageBoxType.IMPORTANT, OnConfirmPublishMod, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}

	public void LogMessage(ModdingLogPanel.LogMessageType type, string message)
	{
		LogPanel.LogMessage(type, message);
	}

	/// <summary>
	/// Each wait yields until its service is available and then assigns it through the property
	/// setter, which subscribes the handlers. The list is created and each panel is given its
	/// back-reference before that panel's Load runs.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		yield return Gui.WaitForServiceThenAssign(delegate(IRuntimeService service)
		{
			this.RuntimeService = service;
		});
		yield return Gui.WaitForServiceThenAssign(delegate(IRuntimeModulePublicationService service)
		{
			this.RuntimeModulePublicationService = service;
		});
		yield return Gui.WaitForServiceThenAssign(delegate(IRuntimeModuleSubscriptionService service)
		{
			this.RuntimeModuleSubscriptionService = service;
		});
		yield return Gui.WaitForServiceThenAssign(delegate(ISteamUGCService service)
		{
			this.SteamUGCService = service;
		});
		ActivatedGuiMods = new List<GuiMod>();
		AvailableModsPanel.ModdingScreen = this;
		AvailableModsPanel.Load();
		SelectedModPanel.ModdingScreen = this;
		SelectedModPanel.Load();
		LogPanel.ModdingScreen = this;
		LogPanel.Load();
	}

	/// <summary>
	/// Panels unload first. The four services are then set to null so their setters remove every
	/// handler added in Load.
	/// </summary>
	protected override void Unload()
	{
		AvailableModsPanel.Unload();
		SelectedModPanel.Unload();
		LogPanel.Unload();
		ActivatedGuiMods = null;
		RuntimeService = null;
		RuntimeModulePublicationService = null;
		RuntimeModuleSubscriptionService = null;
		SteamUGCService = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		GameLogo.SetActive(false);
		// Aligns every GuiButtonAligner under ButtonsGroup each time the window opens.
		GuiButtonAligner[] buttonAligners = ButtonsGroup.GetComponentsInChildren<GuiButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			buttonAligners[i].Align();
		}
		// Rebuilds the activated list from scratch, after refreshing the slots it is matched
		// against, on every show.
		ActivatedGuiMods.Clear();
		AvailableModsPanel.RefreshAvailableGuiModSlots();
		// A custom configuration on the panel takes precedence over the running one. In both
		// branches vanilla comes from the wrapper provider, and other names are matched against
		// slot mods. Names with no matching slot are skipped: running [Vanilla, A, Missing] yields
		// [Vanilla, A], so HasChanged is true because the lengths are 3 and 2.
		if (AvailableModsPanel.CustomConfiguration == null)
		{
			for (int j = 0; j < RuntimeService.Runtime.Configuration.Length; j++)
			{
				RuntimeModuleConfiguration runtimeModuleConfiguration = RuntimeService.Runtime.Configuration[j];
				if (runtimeModuleConfiguration.ModuleName == RuntimeService.VanillaModuleName)
				{
					ActivatedGuiMods.Add(Gui.GuiWrapperProviderService.GetGuiMod(RuntimeService.VanillaModuleName));
					continue;
				}
				for (int k = 0; k < AvailableModsPanel.AvailableGuiModSlots.Count; k++)
				{
					GuiModSlot guiModSlot = AvailableModsPanel.AvailableGuiModSlots[k];
					if (guiModSlot.GuiMod != null && guiModSlot.GuiMod.Name == runtimeModuleConfiguration.ModuleName)
					{
						ActivatedGuiMods.Add(guiModSlot.GuiMod);
					}
				}
			}
		}
		else
		{
			for (int l = 0; l < AvailableModsPanel.CustomConfiguration.Length; l++)
			{
				string moduleName = AvailableModsPanel.CustomConfiguration[l];
				if (moduleName == RuntimeService.VanillaModuleName)
				{
					ActivatedGuiMods.Add(Gui.GuiWrapperProviderService.GetGuiMod(RuntimeService.VanillaModuleName));
					continue;
				}
				for (int m = 0; m < AvailableModsPanel.AvailableGuiModSlots.Count; m++)
				{
					GuiModSlot availableSlot = AvailableModsPanel.AvailableGuiModSlots[m];
					if (availableSlot.GuiMod != null && availableSlot.GuiMod.Name == moduleName)
					{
						ActivatedGuiMods.Add(availableSlot.GuiMod);
					}
				}
			}
		}
		SelectedGuiMod = null;
		AvailableModsPanel.Show();
		SelectedModPanel.Show();
		LogPanel.Show();
		AvailableModsPanel.RefreshNow();
		SelectedModPanel.RefreshNow();
		RefreshButtons();
		// Sizes each link button to its label's width plus the label's right margin.
		WorkshopLegalAgreementButton.Width = WorkshopLegalAgreementLabel.Width + WorkshopLegalAgreementLabel.PercentRight;
		ModdingManualButton.Width = ModdingManualLabel.Width + ModdingManualLabel.PercentRight;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		GameLogo.SetActive(true);
	}

	/// <summary>
	/// Drops any pending publish and the selection so the next show starts clean. The list is
	/// rebuilt in OnBeginShow anyway.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		AvailableModsPanel.Hide();
		SelectedModPanel.Hide();
		LogPanel.Hide();
		tempGuiModToPublish = null;
		SelectedGuiMod = null;
		ActivatedGuiMods.Clear();
	}

	/// <summary>
	/// Runs while Dirty is set. Slots are rebuilt before the panels redraw, and the buttons are
	/// refreshed last because their state depends on the activated list.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		AvailableModsPanel.RefreshAvailableGuiModSlots();
		AvailableModsPanel.RefreshNow();
		SelectedModPanel.RefreshNow();
		RefreshButtons();
	}

	/// <summary>
	/// Updates only the first slot whose mod name matches the task's module. The progress display
	/// is refreshed even when no slot matches.
	/// </summary>
	private void UpdatePublicationTask(IRuntimeModulePublicationTask task)
	{
		for (int i = 0; i < AvailableModsPanel.AvailableGuiModSlots.Count; i++)
		{
			GuiModSlot guiModSlot = AvailableModsPanel.AvailableGuiModSlots[i];
			if (guiModSlot.GuiMod != null && guiModSlot.GuiMod.Name == task.RuntimeModule.Name)
			{
				guiModSlot.RefreshPublicationProgress(task);
				break;
			}
		}
		AvailableModsPanel.RefreshProgress();
	}

	/// <summary>
	/// Publishes only on Ok, and only when the parked mod is a RuntimeModuleEx. The window is
	/// marked dirty only if Publish reports that it started. The parked mod is cleared in every
	/// case, cancel included.
	/// </summary>
	private void OnConfirmPublishMod(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok && tempGuiModToPublish != null && tempGuiModToPublish.Mod is RuntimeModuleEx)
		{
			if (RuntimeModulePublicationService.Publish((RuntimeModuleEx)tempGuiModToPublish.Mod, tempGuiModToPublish.ReleaseNotes))
			{
				Dirty = true;
			}
		}
		tempGuiModToPublish = null;
	}

	/// <summary>
	/// Does nothing when Steam UGC is not running. This page opens only in the Steam overlay.
	/// </summary>
	private void OnWorkshopLegalAgreementCb(GameObject obj = null)
	{
		if (SteamUGCService.IsSteamUGCRunning)
		{
			SteamFriends steamFriends = SteamAPI.SteamFriends;
			steamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/workshop/workshoplegalagreement/");
		}
	}

	private void OnSteamWorkshopCb(GameObject obj = null)
	{
		// Builds the Workshop page address from the app id. It opens in the Steam overlay when UGC
		// is running and in the system's default handler through Process.Start otherwise.
		string workshopUrl = "http://steamcommunity.com/app/" + Cyrotor.Unity.Framework.Application.SteamAppID + "/workshop/";
		if (SteamUGCService.IsSteamUGCRunning)
		{
			SteamFriends steamFriends = SteamAPI.SteamFriends;
			steamFriends.ActivateGameOverlayToWebPage(workshopUrl);
		}
		else
		{
			Process.Start(workshopUrl);
		}
	}

	private void OnManualCb(GameObject obj = null)
	{
		string manualUrl = "https://forums.example/modding/threads/manual-for-modding";
		Process.Start(manualUrl);
	}

	/// <summary>
	/// When the only activated mod is vanilla, confirmation is skipped by calling OnConfirmValidate
	/// directly with an Ok result.
	/// </summary>
	private void OnValidateCb(GameObject obj = null)
	{
		if (ActivatedGuiMods.Count == 1 && ActivatedGuiMods[0].Name == RuntimeService.VanillaModuleName)
		{
			OnConfirmValidate(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
		}
		else
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%ModdingScreenValidateConfirmation"), MessageBoxType.IMPORTANT, OnConfirmValidate, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		}
	}

	/// <summary>
	/// Converts the activated list, in order, into module configurations and stores their
	/// configuration URL in the registry. It then hides the message box and this window and reloads
	/// the runtime with that configuration.
	/// </summary>
	private void OnConfirmValidate(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result != MessageBoxResult.Ok)
		{
			return;
		}
		RuntimeModuleConfiguration[] moduleConfigurations = new RuntimeModuleConfiguration[ActivatedGuiMods.Count];
		for (int i = 0; i < moduleConfigurations.Length; i++)
		{
			moduleConfigurations[i] = new RuntimeModuleConfiguration(ActivatedGuiMods[i].Name);
		}
		Cyrotor.Unity.Framework.Application.Registry.SetValue(EndlessSpace2Application.Registers.LastModConfigurationUrl, RuntimeService.GetModConfigurationUrl(moduleConfigurations));
		Gui.GuiService.HideWindow<MessageBoxWindow>(true);
		Gui.GuiService.HideWindow(this, true);
		RuntimeService.ReloadRuntime(moduleConfigurations);
	}

	private void OnBackCb(GameObject obj = null)
	{
		HandleInput(InputAction.Exit);
	}

	/// <summary>
	/// Ok discards the pending changes and returns to the main menu. Any other result leaves the
	/// window open.
	/// </summary>
	private void OnConfirmExit(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			MainMenuScreen window = Gui.GuiService.GetWindow<MainMenuScreen>();
			Gui.GuiService.ShowWindow(window);
		}
	}

	/// <summary>
	/// Rebuilds the GUI mod wrappers on every database update, but redraws only while the window is
	/// shown. A hidden window rebuilds its list in OnBeginShow.
	/// </summary>
	private void RuntimeService_RuntimeModuleDatabaseUpdate(object sender, RuntimeModuleDatabaseUpdateEventArgs e)
	{
		Gui.GuiWrapperProviderService.UpdateGuiMods();
		if (Shown)
		{
			Dirty = true;
		}
	}

	private void RuntimeModulePublicationService_RuntimeModulePublicationProgress(object sender, RuntimeModulePublicationProgressEventArgs e)
	{
		// Byte counts are logged only when a total is known.
		if (e.RuntimeModulePublicationTask.BytesTotal != 0)
		{
			Gui.Log("Publication progress reported! for runtime module '{0}': status is '{1}' with {2} byte(s) processed out of {3}...", e.RuntimeModulePublicationTask.RuntimeModule.Name, e.RuntimeModulePublicationTask.ItemUpdateStatus, e.RuntimeModulePublicationTask.BytesProcessed, e.RuntimeModulePublicationTask.BytesTotal);
		}
		else
		{
			Gui.Log("Publication progress reported! for runtime module '{0}': status is '{1}'.", e.RuntimeModulePublicationTask.RuntimeModule.Name, e.RuntimeModulePublicationTask.ItemUpdateStatus);
		}
		// The first report for a task records it and marks the window dirty. Later reports only
		// update that task's slot progress.
		if (!publicationTasks.Contains(e.RuntimeModulePublicationTask))
		{
			publicationTasks.Add(e.RuntimeModulePublicationTask);
			Dirty = true;
		}
		UpdatePublicationTask(e.RuntimeModulePublicationTask);
	}

	/// <summary>
	/// A finished task leaves publicationTasks whether or not the window is shown. The log panel
	/// message appears only while it is shown.
	/// </summary>
	private void RuntimeModulePublicationService_RuntimeModulePublicationSubmited(object sender, RuntimeModulePublicationSubmitedEventArgs e)
	{
		Gui.Log("Publication complete! for runtime module '{0}'.", e.RuntimeModulePublicationTask.RuntimeModule.Name);
		publicationTasks.Remove(e.RuntimeModulePublicationTask);
		if (Shown)
		{
			Dirty = true;
			LogMessage(ModdingLogPanel.LogMessageType.Informative, Gui.Localize(ModdingLogPanel.ModLogMessageKeyPrefix + "PublicationSubmited", e.RuntimeModulePublicationTask.RuntimeModule.Name));
		}
	}

	/// <summary>
	/// Mirrors the submitted handler but logs an error message instead of an informative one.
	/// </summary>
	private void RuntimeModulePublicationService_RuntimeModulePublicationSubmitionFailed(object sender, RuntimeModulePublicationSubmitionFailedEventArgs e)
	{
		Gui.Log("Publication failed! for runtime module '{0}'.", e.RuntimeModulePublicationTask.RuntimeModule.Name);
		publicationTasks.Remove(e.RuntimeModulePublicationTask);
		if (Shown)
		{
			Dirty = true;
			LogMessage(ModdingLogPanel.LogMessageType.Error, Gui.Localize(ModdingLogPanel.ModLogMessageKeyPrefix + "PublicationFailed", e.RuntimeModulePublicationTask.RuntimeModule.Name));
		}
	}

	/// <summary>
	/// Sets the progress fraction on the first downloading slot with this file id: 250 of 1000
	/// bytes gives 0.25. A zero total gives 0 instead of dividing by zero.
	/// </summary>
	private void RuntimeModuleSubscriptionService_ItemDownloadProgress(object sender, ItemDownloadProgressEventArgs e)
	{
		for (int i = 0; i < AvailableModsPanel.AvailableGuiModSlots.Count; i++)
		{
			GuiModSlot guiModSlot = AvailableModsPanel.AvailableGuiModSlots[i];
			if (guiModSlot.IsDownloading && guiModSlot.DownloadingModID == e.PublishedFileId)
			{
				guiModSlot.Progress = ((e.BytesTotal > 0f) ? (e.BytesDownloaded / (float)e.BytesTotal) : 0f);
				AvailableModsPanel.RefreshProgress();
				break;
			}
		}
	}

	/// <summary>
	/// A file-not-found download result triggers a subscription when the item is not installed.
	/// Other non-OK results are logged under a key built from the enum name with its "k_EResult"
	/// prefix removed, so k_EResultTimeout becomes the prefix plus "Timeout". OK results are
	/// ignored.
	/// </summary>
	private void SteamUGCService_SteamUGCDownloadItemResult(object sender, SteamUGCDownloadItemResultEventArgs e)
	{
		if (e.Message.m_eResult == EResult.k_EResultFileNotFound)
		{
			if (RuntimeModuleSubscriptionService != null && !RuntimeModuleSubscriptionService.IsInstalled(e.Message.m_nPublishedFileId))
			{
				RuntimeModuleSubscriptionService.Subscribe(e.Message.m_nPublishedFileId);
			}
		}
		else if (e.Message.m_eResult != EResult.k_EResultOK)
		{
			LogMessage(ModdingLogPanel.LogMessageType.Error, Gui.Localize(ModdingLogPanel.ModLogMessageKeyPrefix + e.Message.m_eResult.ToString().Replace("k_EResult", string.Empty), e.Message.m_nPublishedFileId));
		}
	}

	private void SteamUGCService_SteamUGCRemoteStoragePublishedFileSubscribed(object sender, SteamUGCRemoteStoragePublishedFileSubscribedEventArgs e)
	{
		// Only subscriptions for this game's app id cause a redraw. The unsubscribed handler below
		// does not check the app id.
		if (e.Message.m_nAppID == Cyrotor.Unity.Framework.Application.SteamAppID && Shown)
		{
			Dirty = true;
		}
	}

	private void SteamUGCService_SteamUGCRemoteStoragePublishedFileUnsubscribed(object sender, SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs e)
	{
		if (Shown)
		{
			Dirty = true;
		}
	}

	/// <summary>
	/// Failed item updates are logged with the same enum-derived key scheme, and only while the
	/// window is shown.
	/// </summary>
	private void SteamUGCService_SteamUGCItemUpdateSubmited(object sender, SteamUGCSubmitItemUpdateEventArgs e)
	{
		if (Shown && e.Message.m_eResult != EResult.k_EResultOK)
		{
			LogMessage(ModdingLogPanel.LogMessageType.Error, Gui.Localize(ModdingLogPanel.ModLogMessageKeyPrefix + e.Message.m_eResult.ToString().Replace("k_EResult", string.Empty), e.PublishedFileId));
		}
	}

	/// <summary>
	/// Any scale change just marks the window dirty so the next Refresh redraws it.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		Dirty = true;
	}
}
