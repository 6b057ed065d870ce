/*
 * Drives the out-of-game main menu window: Load waits for the runtime, view and video-options
 * services, Refresh builds one menu item per entry of the MainMenuScreen GUI element, and the
 * click handlers route to the lobby, loading, options and other screens. Showing happens in two
 * phases. OnBeginShow hides the items and circles, places the hover backdrop and raises hardware
 * or pre-release disclaimers. OnEndShow reveals them, handles a pending command-line lobby join
 * and runs a one-time save-folder write test. The ShowAnimation flag links these phases to
 * Refresh, which plays the staggered entrance once and then clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using UnityEngine;

using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Video;

public class MainMenuScreen : GuiWindow, Cyrotor.Unity.Input.IInputHandler
{
	/// <summary>
	/// Length of each item's slide-in and the largest stagger delay in Refresh; Load also passes it
	/// to the feed banner as its appearance delay.
	/// </summary>
	public float			TchouTchouDuration;
	/// <summary>
	/// Text timing used by Refresh: a label starts fading at TextFadeBaseDelay plus the item's
	/// slide delay divided by TextFadeInSpeed, and fades over TextFadeInDuration.
	/// </summary>
	public float			TextFadeBaseDelay;
	public float			TextFadeInDuration;
	public float			TextFadeInSpeed;
	public Transform		MainMenuItemPrefab;

	public AgePrimitiveImage						Background;

	public AgeModifierSet							ScreenModifierAlpha;
	public AgeTransform								MainMenuItemsContainer;
	/// <summary>
	/// Hover backdrop: the position modifier slides it to the hovered item and the alpha modifier
	/// fades it; OnBeginShow parks it fully transparent just before the items container.
	/// </summary>
	public AgeModifierPosition						LineBackdropModifierPosition;
	public AgeModifierAlpha							LineBackdropModifierAlpha;

	public GameVersionInfoItem						GameVersionInfoItem;
	public OutGameCircle[]							Circles;
	public G2GFeedBannerPanel						FeedsBanner;

	/// <summary>
	/// Message shown once in an error box at the end of OnEndShow and then cleared; the save test
	/// fills it on failure.
	/// </summary>
	[System.NonSerialized]
	public string ExceptionShownAtEndShow;


	private MainMenuScreenGuiElement			mainMenuScreenGuiElement;
	/// <summary>
	/// Backing field for ViewService; assign through the property so the scan-view handler moves
	/// with the reference.
	/// </summary>
	private Cyrotor.WeakReference<IViewService>	privateViewService;

	private Cyrotor.WeakReference<IVideoOptionsService>	privateVideoOptionsService;

	/// <summary>
	/// Reset in Load, so the unsupported GPU warning appears at most once per load of the window.
	/// </summary>
	private bool gpuSkinningWarningShown;

	/// <summary>
	/// Set on the first OnEndShow, so the save-folder write test runs once per instance.
	/// </summary>
	private bool hasTestedSerialization;


	/// <summary>
	/// When true, the next Refresh with entries plays the entrance animation when the animated menu
	/// preference is on, and then clears it; Load and the chat-key reshow set it.
	/// </summary>
	public bool ShowAnimation
	{
		get;
		set;
	}

	/// <summary>
	/// Filled by Load through a callback; used to reload the runtime with the last mod
	/// configuration.
	/// </summary>
	private Cyrotor.WeakReference<Cyrotor.Unity.Runtime.IRuntimeService> RuntimeService
	{
		get;
		set;
	}

	private Cyrotor.WeakReference<IViewService> ViewService
	{
		get
		{
			return this.privateViewService;
		}
		// Unhooks ScanViewSwitched from the old target before swapping and hooks the new one, so
		// assigning null in Unload detaches the handler and reassigning does not leave a second
		// subscription.
		set
		{
			if (this.privateViewService != null && this.privateViewService.Target != null)
			{
				this.privateViewService.Target.ScanViewSwitched -= this.ViewManager_ScanViewSwitched;
			}
			this.privateViewService = value;
			if (this.privateViewService != null && this.privateViewService.Target != null)
			{
				this.privateViewService.Target.ScanViewSwitched += this.ViewManager_ScanViewSwitched;
			}
		}
	}

	/// <summary>
	/// Returns the newest save by DateTime, or null when the serialization service is absent or
	/// there are no descriptors. The comparison is negated so the sort runs newest-first and index
	/// 0 is the latest; saves made at 10:00, 12:00 and 11:00 end up ordered 12:00, 11:00, 10:00.
	/// </summary>
	public static GameSaveDescriptor GetLastSave()
	{
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService != null)
		{
			var allGameSaveDescriptor = gameSerializationService.GetAllGameSaveDescriptors(false).ToList();
			if (allGameSaveDescriptor.Count > 0)
			{
				allGameSaveDescriptor.Sort((left, right) => -left.DateTime.CompareTo(right.DateTime));

				return allGameSaveDescriptor[0];
			}
		}
		return null;
	}

	public virtual bool HandleInput(Cyrotor.StaticString inputAction)
	{
		// ToggleScanView is matched but left empty, so it falls through to return false and is not
		// consumed here.
		if (inputAction == InputAction.ToggleScanView) { }
		else if (inputAction == InputAction.StartChatting)
		{
			// At Protected accessibility or below, the chat key replays the menu entrance by
			// reshowing the window, and the key is consumed.
			if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Accessibility.Protected)
			{
				Gui.GuiService.HideWindow(this);
				ShowAnimation = true;
				Gui.GuiService.ShowWindow(this);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Asserts the runtime service exists, then asks its state machine to move to the lobby state,
	/// passing the session mode and auto-start flag as arguments.
	/// </summary>
	public void OpenLobbyAndWatchSessionOpening(SessionMode sessionMode, bool autoStart)
	{
		Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
		Gui.Assert(!(runtimeService == null));
		runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), sessionMode, autoStart);
	}

	/// <summary>
	/// The three waits run in sequence and store weak references through callbacks; ViewService
	/// goes through its setter so the scan-view handler is attached, while the video-options field
	/// is set directly.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();

		yield return Gui.WaitForServiceThenAssignWeakRef<IRuntimeService>(delegate(WeakReference<IRuntimeService> serviceWeakRef)
		{
			this.RuntimeService = serviceWeakRef;
		});

		yield return Gui.WaitForServiceThenAssignWeakRef<IViewService>(delegate(WeakReference<IViewService> serviceWeakRef)
		{
			this.ViewService = serviceWeakRef;
		});

		yield return Gui.WaitForServiceThenAssignWeakRef<IVideoOptionsService>(
			delegate(WeakReference<IVideoOptionsService> serviceWeakRef)
			{
				this.privateVideoOptionsService = serviceWeakRef;
			}
		);

		// Refresh reads the menu entries from this element, so a missing element fails the assert
		// here.
		this.mainMenuScreenGuiElement = (Gui.GetGuiElement("MainMenuScreen") as MainMenuScreenGuiElement);
		Gui.AssertNotNull(this.mainMenuScreenGuiElement);

		this.ShowAnimation = true;

		this.privateVideoOptionsService.Target.ResolutionChange += this.VideoOptionsService_ResolutionChange;

		this.FeedsBanner.SetApparitionDelay(TchouTchouDuration);

		this.gpuSkinningWarningShown = false;
	}

	/// <summary>
	/// Removes the resolution handler added in Load before clearing references; setting ViewService
	/// to null detaches the scan-view handler through its setter.
	/// </summary>
	protected override void Unload()
	{
		this.privateVideoOptionsService.Target.ResolutionChange -= this.VideoOptionsService_ResolutionChange;

		this.mainMenuScreenGuiElement = null;
		this.RuntimeService = null;
		this.ViewService = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Gui.GuiService.HideWindow<BlackCurtainWindow>(false);

		AgeTransform.Enable = true;

		Background.Image = AgeManager.Instance.FindDynamicTexture("Bitmaps/Dynamic/Backgrounds/MainMenuBackground", false, false);

		// Places the backdrop one backdrop-height before the container's Y, so it enters from
		// there; a container Y of 400 and a backdrop height of 40 give StartY 360 and EndY 400.
		LineBackdropModifierPosition.StartY = MainMenuItemsContainer.Y - LineBackdropModifierPosition.AgeTransform.Height;
		LineBackdropModifierPosition.EndY = MainMenuItemsContainer.Y;
		LineBackdropModifierAlpha.AgeTransform.Y = LineBackdropModifierPosition.StartY;
		// Both alpha ends and the current alpha are zeroed, so the backdrop stays invisible until
		// OnMouseEntered fades it in.
		LineBackdropModifierAlpha.StartAlpha = 0f;
		LineBackdropModifierAlpha.EndAlpha = 0f;
		LineBackdropModifierAlpha.AgeTransform.Alpha = 0f;
		// Without the animated menu preference the backdrop is hidden outright.
		if (!Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu)
		{
			LineBackdropModifierAlpha.AgeTransform.Visible = false;
		}
		// When the GPU warning is needed, the disclaimers wait for its acknowledgement through
		// OnGPUSkinningIssueAcknowledged; otherwise they are shown straight away, so they follow
		// the warning instead of opening alongside it.
		if (!this.gpuSkinningWarningShown && Cyrotor.Unity.Graphics.HxFxPlugin.ShouldWarnUserAboutGPUSkinningIssue)
		{
			this.gpuSkinningWarningShown = true;
			Gui.GuiService.ShowMessage(
				"%DisclaimerUnsupportedGPUTmpTitle",
				MessageBoxType.WARNING,
				this.OnGPUSkinningIssueAcknowledged,
				"%DisclaimerInsufficientHardwareTitle",
				"%MessageBoxValidateTitle");
		}
		else
		{
			this.ShowDisclaimers();
		}
		// Marks the window dirty so Refresh rebuilds the items, and forces the parent screen to
		// update now.
		this.Dirty = true;
		AgeManager.Instance.ForceUpdateOfParentScreen(AgeTransform);
		this.FeedsBanner.Hide(true);

		// Delay fade-in of menu items.
		MainMenuItemsContainer.Visible = false;

		// The circles stay hidden with the items until OnEndShow reveals them.
		for (int i = 0; i < Circles.Length; ++i)
		{
			Circles[i].AgeTransform.Visible = false;
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();


		// A lobby ID from the command line is joined only with multiplayer enabled and a valid ID,
		// and it is reset to 0 after posting so later shows do not join again.
		if (Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer && EndlessSpace2Application.CommandLineArguments.ConnectLobby != 0)
		{
			var steamId = new Cyrotor.Interop.Steamworks.SteamID(EndlessSpace2Application.CommandLineArguments.ConnectLobby);
			if (steamId.IsValid)
			{
				Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
				runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), steamId);
				EndlessSpace2Application.CommandLineArguments.ConnectLobby = 0;
			}
		}

		// Delay fade-in of menu items.
		MainMenuItemsContainer.Visible = true;

		for (int i = 0; i < Circles.Length; ++i)
		{
			Circles[i].AgeTransform.Visible = true;
			// Circle modifiers are reset only when the entrance will play, so Refresh starts them
			// from their initial state.
			if (Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu && ShowAnimation)
			{
				Circles[i].AgeTransform.ResetAllModifiers(true, false, true);
			}
		}

		this.FeedsBanner.Show(true);
		if (Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu && ShowAnimation)
		{
			this.FeedsBanner.AgeTransform.ResetAllModifiers(true, false, true);
		}

		// Write test of the save folder: create the folder if needed, write a small archive under
		// a temporary name, move it to the final name, then delete it. Any exception is logged and
		// its message is kept for the error box below.
		if (!this.hasTestedSerialization)
		{
			this.hasTestedSerialization = true;

			IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
			Gui.AssertNotNull(gameSerializationService);
			string tempFilename = gameSerializationService.BuildSaveFilePath("SerializationTest.tmp", true);
			string savedFilename = gameSerializationService.BuildSaveFilePath("SerializationTest", true);

			try
			{
				string directoryName = System.IO.Path.GetDirectoryName(savedFilename);
				if (!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
				if (File.Exists(tempFilename))
				{
					File.Delete(tempFilename);
				}
				// The archive gets one entry added with Store from an empty memory stream, so the
				// test file stays small.
				using (var archive = Archive.Open(tempFilename, ArchiveMode.Create))
				{
					var stream = new MemoryStream(64 /* Approximative size */);
					archive.Add("File.txt", stream, CompressionMethod.Store);
					stream.Close();
				}
				// Clears a leftover file from an earlier test, since File.Move throws when the
				// destination already exists.
				if (File.Exists(savedFilename))
				{
					File.Delete(savedFilename);
				}

				File.Move(tempFilename, savedFilename);
				File.Delete(savedFilename);

				Game.Log("Save test was successful.");
			}
			catch (System.Exception e)
			{
				Game.LogError("Save test resulted in an exception.");
				Game.LogException(e);
				this.ExceptionShownAtEndShow = e.Message;
			}
		}

		// Shows a pending message once, whether it came from the save test or was assigned before
		// showing, and then clears it so the next show does not repeat it.
		if (!string.IsNullOrEmpty(this.ExceptionShownAtEndShow))
		{
			Gui.GuiService.ShowErrorMessageWithG2GButton(this.ExceptionShownAtEndShow, true);
			this.ExceptionShownAtEndShow = null;
		}

		// Chroma bindings are refreshed after each show and again when a hide begins.
		Gui.ChromaService.UpdateChromaBindings();
	}

	protected override void OnBeginHide(bool instant)
	{
		// Scan view is turned off before the hide starts, by toggling it only when it is active.
		IViewService viewService = Services.GetService<IViewService>();
		Gui.AssertNotNull(viewService);
		if (viewService.InScanViewMode)
		{
			viewService.OnScanViewToggle();
		}
		base.OnBeginHide(instant);

		Gui.ChromaService.UpdateChromaBindings();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// The banner is hidden at the end of each hide as well as at the start of each show.
		this.FeedsBanner.Hide(true);
	}

	protected override void Refresh()
	{
		base.Refresh();

		for (int i = 0; i < Circles.Length; ++i)
		{
			Circles[i].Draw();
		}

		// With no entries, the item list, its animation and the constraint coroutine are skipped,
		// and only the version info refreshes.
		if (mainMenuScreenGuiElement.Entries != null)
		{
			// Reserves one child per entry from the prefab and binds each entry through
			// BindMainMenuItem. IsTable is switched on only for the column layout pass and is
			// turned off again afterwards.
			MainMenuItemsContainer.ReserveChildren(mainMenuScreenGuiElement.Entries.Length, MainMenuItemPrefab, "MainMenuItem");
			MainMenuItemsContainer.RefreshChildrenArray(mainMenuScreenGuiElement.Entries, BindMainMenuItem);
			MainMenuItemsContainer.IsTable = true;
			MainMenuItemsContainer.Arrangement =  AgeTableArrangement.Column;
			MainMenuItemsContainer.ArrangeChildren(false);
			MainMenuItemsContainer.IsTable = false;

			// Menu items inverted fade-in.
			if (Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu && this.ShowAnimation)
			{
				// Items slide in over TchouTchouDuration with delays that shrink as the index
				// grows, so the last item starts first. With 5 items and a duration of 1, item 0
				// waits 1, item 2 waits 0.5 and item 4 waits 0. Item 2 then starts its alpha at
				// 0.375 and, with base delay 0.2 and speed 2, its label at 0.45.
				var allMainMenuItems = MainMenuItemsContainer.GetChildren<MainMenuItem>(true).ToList();
				for (int i = 0; i < allMainMenuItems.Count; i++)
				{
					MainMenuItem menuItem = allMainMenuItems[i];
					menuItem.MainModifierPosition.StartY = menuItem.AgeTransform.Y - MainMenuItemsContainer.Height;
					menuItem.MainModifierPosition.EndY = menuItem.AgeTransform.Y;
					menuItem.MainModifierPosition.Duration = TchouTchouDuration;
					menuItem.MainModifierPosition.StartDelay = TchouTchouDuration * (allMainMenuItems.Count - 1 - i) / (allMainMenuItems.Count - 1);
					menuItem.MainModifierAlpha.Duration = TchouTchouDuration + TextFadeInDuration;
					menuItem.MainModifierAlpha.StartDelay = menuItem.MainModifierPosition.StartDelay * 0.75f;
					menuItem.LabelModifierAlpha.Duration = TextFadeInDuration;
					menuItem.LabelModifierAlpha.StartDelay = TextFadeBaseDelay + menuItem.MainModifierPosition.StartDelay / TextFadeInSpeed;
					// The background and the blur tint copy the label's timing, so all three fade
					// together.
					menuItem.BackgroundModifierAlpha.Duration = menuItem.LabelModifierAlpha.Duration;
					menuItem.BackgroundModifierAlpha.StartDelay = menuItem.LabelModifierAlpha.StartDelay;
					menuItem.BlurTintColorModifierItem.Duration = menuItem.BackgroundModifierAlpha.Duration;
					menuItem.BlurTintColorModifierItem.StartDelay = menuItem.BackgroundModifierAlpha.StartDelay;
					menuItem.AgeTransform.StartAllModifiers(true, false);
					menuItem.TitleLabel.AgeTransform.StartAllModifiers(true, false);
					menuItem.BackgroundModifierAlpha.AgeTransform.StartAllModifiers(true, false);
					menuItem.BlurTintColorModifierItem.StartAnimation();
				}

				for (int i = 0; i < Circles.Length; ++i)
				{
					Circles[i].AgeTransform.StartAllModifiers(true, false);
				}
				this.FeedsBanner.AgeTransform.StartAllModifiers(true, false);
				// Cleared so later refreshes show the items in place; Load or a reshow sets it
				// again.
				this.ShowAnimation = false;
			}
			// Started on every Refresh with entries, even without animation; with no modifier
			// running, the coroutine ends after its first frame.
			Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, ConstrainMenuItemsOnCircleDuringAnimation(), Gui.CoroutineExceptionCb);

			// Show immediately submenu, if animation deactivated.
			if (!Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu)
			{
				var allMainMenuItems = MainMenuItemsContainer.GetChildren<MainMenuItem>(true).ToList();
				for (int i = 0; i < allMainMenuItems.Count; i++)
				{
					allMainMenuItems[i].SendMessage("ShowOrReshowSubMenu");
				}
			}
		}

		this.GameVersionInfoItem.Refresh();
	}

	/// <summary>
	/// Callback of the GPU warning box; the disclaimers follow whatever the result is.
	/// </summary>
	private void OnGPUSkinningIssueAcknowledged(object sender, MessageBoxResultEventArgs e)
	{
		this.ShowDisclaimers();
	}

	/// <summary>
	/// Builds three index-aligned lists, one title, description and register per disclaimer, and
	/// opens the disclaimer window only when at least one applies. The hardware notice is added
	/// when the shader level is below 30 and carries a null register, while the pre-release notices
	/// carry the register that marks them acknowledged.
	/// </summary>
	private void ShowDisclaimers()
	{
		var disclaimerTitles = new List<string>();
		var disclaimerDescriptions = new List<string>();
		var acknowledgementRegisters = new List<Cyrotor.StaticString>();

		if (SystemInfo.graphicsShaderLevel < 30)
		{
			disclaimerTitles.Add("%DisclaimerInsufficientHardwareTitle");
			disclaimerDescriptions.Add("%DisclaimerInsufficientHardwareDescription");
			acknowledgementRegisters.Add(null);
		}

		if (Cyrotor.Unity.Framework.Application.Version.Label.StartsWith("ALPHA"))
		{
			// Pre-release disclaimers apply only above Automation accessibility, and only until the
			// matching register is set.
			if (Cyrotor.Unity.Framework.Application.Version.Accessibility > Cyrotor.Accessibility.Automation)
			{
				bool alphaDisclimerAgknowledged = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(EndlessSpace2Application.Registers.AlphaDisclaimerAcknowledged);
				if (!alphaDisclimerAgknowledged)
				{
					disclaimerTitles.Add("%DisclaimerAlphaTitle");
					disclaimerDescriptions.Add("%DisclaimerAlphaDescription");
					acknowledgementRegisters.Add(EndlessSpace2Application.Registers.AlphaDisclaimerAcknowledged);
				}
			}
		}

		// The same rule applies to a BETA label as to ALPHA.
		if (Cyrotor.Unity.Framework.Application.Version.Label.StartsWith("BETA"))
		{
			if (Cyrotor.Unity.Framework.Application.Version.Accessibility > Cyrotor.Accessibility.Automation)
			{
				bool betaDisclimerAgknowledged = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(EndlessSpace2Application.Registers.BetaDisclaimerAcknowledged);
				if (!betaDisclimerAgknowledged)
				{
					disclaimerTitles.Add("%DisclaimerBetaTitle");
					disclaimerDescriptions.Add("%DisclaimerBetaDescription");
					acknowledgementRegisters.Add(EndlessSpace2Application.Registers.BetaDisclaimerAcknowledged);
				}
			}
		}

		if (disclaimerTitles.Count > 0)
		{
			var window = Gui.GuiService.GetWindow<DisclaimerModalWindow>(true);
			window.Show(disclaimerTitles.ToArray(), disclaimerDescriptions.ToArray(), acknowledgementRegisters.ToArray());
		}
	}

	/// <summary>
	/// Names the item object after its entry, then binds the entry and this screen to the
	/// MainMenuItem component, if there is one, and attaches it to the circles.
	/// </summary>
	private void BindMainMenuItem(AgeTransform tableItem, MainMenuScreenGuiElement.MainMenuEntry mainMenuEntry, int index)
	{
		tableItem.gameObject.name = "MainMenuItem" + mainMenuEntry.Name;
		var mainMenuItem = tableItem.GetComponent<MainMenuItem>();
		if (mainMenuItem != null)
		{
			mainMenuItem.Bind(mainMenuEntry, this);
			mainMenuItem.BindToCircles();
		}
	}

	/// <summary>
	/// Keeps the container disabled while any item modifier runs and sends OnPositionYModified to
	/// each item every frame. The loop runs at least one frame and also stops once the window is no
	/// longer visible; the container is then enabled again.
	/// </summary>
	private IEnumerator ConstrainMenuItemsOnCircleDuringAnimation()
	{
		this.MainMenuItemsContainer.Enable = false;
		var atLeastOneModifierRunning = false;
		do
		{
			atLeastOneModifierRunning = false;
			foreach (var mainMenuItem in this.MainMenuItemsContainer.GetChildren<MainMenuItem>(true))
			{
				atLeastOneModifierRunning |= mainMenuItem.AgeTransform.ModifiersRunning;
				mainMenuItem.gameObject.SendMessage("OnPositionYModified", SendMessageOptions.DontRequireReceiver);
			}
			yield return null;
		}
		while (atLeastOneModifierRunning && this.Visible);
		this.MainMenuItemsContainer.Enable = true;
		yield break;
	}

	/// <summary>
	/// Slides the backdrop from its current Y to centre it on the hovered item, and fades it from
	/// its current alpha to 1, so a new hover resumes from wherever the last animation stopped. For
	/// an item at global y 200 with height 60 and a backdrop height of 20, EndY is 200 + 30 - 10 =
	/// 220.
	/// </summary>
	private void OnMouseEntered(MainMenuItem mainMenuItem)
	{
		this.LineBackdropModifierPosition.StartY = this.LineBackdropModifierPosition.AgeTransform.Y;
		this.LineBackdropModifierPosition.EndY = mainMenuItem.AgeTransform.GetGlobalPosition().y + mainMenuItem.AgeTransform.Height * 0.5f - this.LineBackdropModifierPosition.AgeTransform.Height * 0.5f;
		this.LineBackdropModifierPosition.StartAnimation();
		this.LineBackdropModifierAlpha.StartAlpha = this.LineBackdropModifierAlpha.AgeTransform.Alpha;
		this.LineBackdropModifierAlpha.EndAlpha = 1f;
		this.LineBackdropModifierAlpha.StartAnimation();
	}

	/// <summary>
	/// Resets the alpha modifier and fades from the present alpha to 0; the backdrop keeps its
	/// position.
	/// </summary>
	private void OnMouseLeft(MainMenuItem mainMenuItem)
	{
		this.LineBackdropModifierAlpha.Reset();
		this.LineBackdropModifierAlpha.StartAlpha = this.LineBackdropModifierAlpha.AgeTransform.Alpha;
		this.LineBackdropModifierAlpha.EndAlpha = 0f;
		this.LineBackdropModifierAlpha.StartAnimation();
	}

	/// <summary>
	/// Outside a game the window is hidden and shown again so it is rebuilt for the new scale; in a
	/// game nothing happens.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		if (!Gui.IsInGame)
		{
			Gui.GuiService.HideWindow(this);
			Gui.GuiService.ShowWindow(this);
		}
	}

	private void OnClickMainMenuHowToPlay()
	{
		Gui.Log("OnClickMainMenuHowToPlay");
	}

	private void OnClickMainMenuNewGame()
	{
		this.OpenLobbyAndWatchSessionOpening(SessionMode.Single, false);
	}

	/// <summary>
	/// Input is turned off before the lobby is posted with auto-start set.
	/// </summary>
	private void OnClickMainMenuQuickStart()
	{
		this.AgeTransform.Enable = false;
		this.OpenLobbyAndWatchSessionOpening(SessionMode.Single, true);
	}

	private void OnClickMainMenuIntroduction()
	{
		Gui.GuiService.ShowMessage(Gui.Localize("%ConfirmSwitchToBeginner"), MessageBoxType.INFORMATIVE,  this.OnClickIntroductionConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
		this.OpenLobbyAndWatchSessionOpening(SessionMode.Single, false);
	}

	private void OnClickMainMenuJoinGame()
	{
		JoinGameScreen window = Gui.GuiService.GetWindow<JoinGameScreen>(true);
		Gui.GuiService.ShowWindow(window);
	}

	private void OnClickMainMenuLoadGame()
	{
		LoadSaveModalWindow loadGameScreen = Gui.GuiService.GetWindow("OutGameLoadModalWindow") as LoadSaveModalWindow;
		loadGameScreen.LoadSaveMode = LoadSaveModalWindow.LoadSaveType.Load;
		Gui.GuiService.ShowWindow(loadGameScreen);
	}

	/// <summary>
	/// Loads the newest save from GetLastSave, and with none only logs a warning. Input is turned
	/// off before loading starts.
	/// </summary>
	private void OnClickMainMenuLoadLastSave()
	{
		GameSaveDescriptor lastSave = GetLastSave();
		if (lastSave == null)
		{
			Gui.LogWarning("No save found");
			return;
		}
		this.AgeTransform.Enable = false;
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService != null)
		{
			gameSerializationService.LoadGame(lastSave);
		}
	}

	private void OnClickMainMenuOnlineGames()
	{
		Gui.Log("OnClickMainMenuOnlineGames");
	}

	/// <summary>
	/// Calls the confirmation handler directly with Ok, so the modding screen opens without a
	/// message box.
	/// </summary>
	private void OnClickMainMenuMods()
	{
		this.OnConfirmMainMenuMods(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
	}

	private void OnConfirmMainMenuMods(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			Gui.GuiService.ModdingDisclaimerAcknowledged = true;
			Gui.GuiService.ShowWindow<ModdingScreen>();
		}
	}

	/// <summary>
	/// Calls the confirmation handler directly with Ok, which stores the acknowledgement and opens
	/// the export screen without a message box.
	/// </summary>
	private void OnClickMainMenuResourcesExport()
	{
		this.OnConfirmMainMenuResourceExport(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
	}

	private void OnConfirmMainMenuResourceExport(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(EndlessSpace2Application.Registers.ResourcesExportDisclaimerAcknowledged, true);
			Gui.GuiService.ShowWindow<ResourcesExportScreen>();
		}
	}

	/// <summary>
	/// Does nothing unless the registry holds a last mod configuration URL; in that case the
	/// runtime is reloaded with the parsed configuration.
	/// </summary>
	private void OnClickMainMenuLastModConfiguration()
	{
		string lastModConfigurationUrl;
		if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue<string>(EndlessSpace2Application.Registers.LastModConfigurationUrl, out lastModConfigurationUrl))
		{
			this.RuntimeService.Target.ReloadRuntime(this.RuntimeService.Target.ParseModConfigurationUrl(lastModConfigurationUrl));
		}
	}

	private void OnClickMainMenuAlbum()
	{
		Gui.Log("OnClickMainMenuAlbum");
	}

	private void OnClickMainMenuLastAlbum()
	{
		Gui.Log("OnClickMainMenuLastAlbum");
	}

	private void OnClickMainMenuShareAlbum()
	{
		Gui.Log("OnClickMainMenuShareAlbum");
	}

	private void OnClickMainMenuGames2Gether()
	{
		// Open G2G webpage.
		Process.Start("https://www.games2gether.com/endless-space-2/blog");
	}

	private void OnClickMainMenuJournal()
	{
		Gui.GuiService.ShowWindow<JournalModalWindow>();
	}

	private void OnClickMainMenuSettings()
	{
		OptionsModalWindow loadGameScreen = Gui.GuiService.GetWindow<OptionsModalWindow>(true);
		loadGameScreen.OutGameSkin = true;
		Gui.GuiService.ShowWindow(loadGameScreen);
	}

	private void OnClickMainMenuCredits()
	{
		Gui.GuiService.ShowWindow<CreditScreen>();
	}

	private void OnClickMainMenuDLC()
	{
		Gui.GuiService.ShowWindow<DLCModalWindow>();
	}

	private void OnClickMainMenuExit()
	{
		Gui.GuiService.ShowMessage("%MainMenuConfirmQuitDescription", MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmExit), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}

	/// <summary>
	/// Only Ok quits; before quitting, the exit is logged to both the game diagnostics and the
	/// Unity log.
	/// </summary>
	private void OnConfirmExit(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			Diagnostics.Log("MainMenu ExitToDesktop");
			UnityEngine.Debug.Log("MainMenu ExitToDesktop");
			Cyrotor.Unity.Framework.Application.Quit();
		}
	}

	/// <summary>
	/// Ok launches the beginner tutorial; any other result posts a change to the out-of-game state
	/// with no arguments.
	/// </summary>
	private void OnClickIntroductionConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			TutorialManager.LaunchBeginnerTutorial();
		}
		else
		{
			Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
			Gui.Assert(!(runtimeService == null));
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
		}
	}

	private void OnOpenScanViewCb(GameObject obj = null)
	{
		IViewService viewService = Services.GetService<IViewService>();
		Gui.AssertNotNull(viewService);
		viewService.OnScanViewToggle();
	}

	/// <summary>
	/// Menu input stays off while scan view is active. The screen fade runs only while the window
	/// is shown and not hiding, so a switch during a hide does not start it.
	/// </summary>
	private void ViewManager_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		this.AgeTransform.Enable = !ViewService.Target.InScanViewMode;
		if (base.Shown && !base.Hiding)
		{
			if (e.InScanViewMode)
			{
				this.ScreenModifierAlpha.StartModifiers(false);
			}
			else
			{
				this.ScreenModifierAlpha.StartModifiers(true);
			}
		}
	}

	/// <summary>
	/// This is the same reshow as OnApplyHighDefinition, triggered by the resolution event that
	/// Load subscribes to.
	/// </summary>
	private void VideoOptionsService_ResolutionChange(object sender, Cyrotor.Unity.Video.VideoResolutionChangeEventArgs e)
	{
		if (!Gui.IsInGame)
		{
			Gui.GuiService.HideWindow(this);
			Gui.GuiService.ShowWindow(this);
		}
	}
}
