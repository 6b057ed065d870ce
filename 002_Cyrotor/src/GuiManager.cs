/*
 * Runs the in-game user interface as one object that serves as several services at once: Razer
 * Chroma device lighting, game-window visibility, the registry of player-empire notifiers,
 * persisted GUI options, and top-level input handling. BindServices registers each service and
 * waits for the services it depends on, Load hooks window visibility events and prepares Chroma
 * state, and OnGameCreated collects the end-turn service, the player empire and the client state
 * before setting GameReady. After that, cursor, view, end-turn, election and window events only
 * set Dirty, and Update_IGuiGamePanelService turns one dirty frame into one Refresh that
 * recomputes which game windows are shown and which keyboard keys are lit. Option setters write
 * each change to the application registry under RegistryPathPrefix, and
 * BindServices_IGuiOptionsService reads the values back at startup. OnGameReleasing and Unload
 * undo these steps in roughly the reverse order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Math;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keyboard;
using Corale.Colore.Razer.Mouse.Effects;
using Corale.Colore.Razer.Mousepad.Effects;
using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;
using Cursor = Cyrotor.Unity.View.Cursor;
using Random = System.Random;

/// <summary>
/// Each service's hooks carry its interface name as a suffix (Load_IChromaService,
/// OnGameCreated_IGuiGamePanelService and so on) and run only because the overrides BindServices,
/// Load, Unload, OnGameCreated, OnGameReleasing and Update call them, so those overrides fix their
/// order.
/// </summary>
public class GuiManager : Cyrotor.Unity.Gui.GuiManager, IChromaService, IGuiGameWindowService, IGuiPlayerEmpireChangeNotifierRepositoryService, IGuiOptionsService, IGuiService, Cyrotor.Unity.Input.IInputHandler, Cyrotor.Unity.Framework.IService, IRepositoryService<GuiPlayerEmpireChangeNotifier>, IEnumerable<GuiPlayerEmpireChangeNotifier>, IEnumerable, Cyrotor.Unity.Gui.IGuiService
{
	public static readonly int MinimumResolutionWidthForHighDefinitionUI = 1920;

	public static readonly int MinimumResolutionHeightForHighDefinitionUI = 1080;

	/// <summary>
	/// Every persisted option key starts with this prefix: Registers builds its keys by
	/// concatenation, and BindServices_IGuiOptionsService reads each option from prefix plus
	/// property name, for example "UserOptions/GUI/TooltipDetail".
	/// </summary>
	private static readonly StaticString RegistryPathPrefix = "UserOptions/GUI/";

	/// <summary>
	/// Minimum number of Time.time seconds between two quick saves; DoQuickSaveAction refuses
	/// unless the gap is strictly greater, so saves requested at 10.0 s and 13.5 s give one save
	/// and one failure message in chat.
	/// </summary>
	private static readonly float DelayBetweenQuickSaves = 4f;

	/// <summary>
	/// Seconds between two frames of the end-turn animation, waited with WaitForSecondsRealtime so
	/// the pace ignores Time.timeScale.
	/// </summary>
	private readonly float endTurnAnimationDelta = 0.06f;

	/// <summary>
	/// The mouse grid flips between lit and dark every this many frames; at 0.06 s per frame it is
	/// lit for 0.24 s and then dark for 0.24 s.
	/// </summary>
	private readonly int endTurnAnimationMouseBlinkInterval = 4;

	/// <summary>
	/// The single lit ChromaLink LED moves on once every this many animation frames.
	/// </summary>
	private readonly int endTurnAnimationChromaLinkInterval = 4;

	/// <summary>
	/// Number of keys lit together in the sliding keyboard window; keyboardIndices holds one more
	/// entry, the trailing key that is switched off on each frame.
	/// </summary>
	private readonly int endTurnAnimationSimultaneousLitKeys = 5;

	/// <summary>
	/// Keys visited in this order by the end-turn animation. While the animation runs,
	/// UpdateChromaKeyboardKeys skips any binding whose key is in this list, so binding colors do
	/// not overwrite the moving pattern.
	/// </summary>
	private readonly Key[] endTurnAnimatedKeys = new Key[]
	{
		Key.NumSubtract,
		Key.NumAdd,
		Key.NumEnter,
		Key.NumDecimal,
		Key.Num0,
		Key.Right,
		Key.Down,
		Key.Left,
		Key.RightControl,
		Key.RightMenu,
		Key.Function,
		Key.RightAlt,
		Key.Space,
		Key.LeftAlt,
		Key.LeftWindows,
		Key.LeftControl,
		Key.LeftShift,
		Key.CapsLock,
		Key.Tab,
		Key.OemTilde,
		Key.D1,
		Key.D2,
		Key.D3,
		Key.D4,
		Key.D5,
		Key.D6,
		Key.D7,
		Key.D8,
		Key.D9,
		Key.D0,
		Key.OemMinus,
		Key.OemEquals,
		Key.Backspace,
		Key.Insert,
		Key.Home,
		Key.PageUp,
		Key.NumLock,
		Key.NumDivide,
		Key.NumMultiply
	};

	/// <summary>
	/// Handle of the running end-turn animation, or null when none runs; UpdateChromaKeyboardKeys
	/// and Unload_IChromaService test it for null to know whether the animation is active.
	/// </summary>
	private UnityEngine.Coroutine endTurnCyclingAnimationCoroutine;

	/// <summary>
	/// Maps Unity key codes to Chroma keys. Filled by FillKeyboardKeyDictionary during Load and
	/// cleared on Unload; a binding whose key code has no entry here is never lit.
	/// </summary>
	private readonly Dictionary<KeyCode, Key> keyboardKeyDictionary = new Dictionary<KeyCode, Key>();

	/// <summary>
	/// Last color recorded for each input binding. Recording does not touch the device;
	/// UpdateChromaKeyboardKeys replays every entry onto the keyboard.
	/// </summary>
	private readonly Dictionary<InputBinding, Corale.Colore.Core.Color> recordedColorsForInputBindings = new Dictionary<InputBinding, Corale.Colore.Core.Color>();

	/// <summary>
	/// Keys already given a non-disabled color during the current UpdateChromaKeyboardKeys pass. A
	/// later binding on the same key is skipped, while a key set to Disabled is not added, so
	/// another binding may still light it in the same pass.
	/// </summary>
	private List<Key> activeKeysCache = new List<Key>();

	/// <summary>
	/// Built in Load_IGuiGamePanelService from guiWindowsFromBackToFront, so this list and the two
	/// below keep back-to-front order; the visibility handlers scan them to recompute
	/// VisibleScreen, ModalOnTop and the IsAny flags.
	/// </summary>
	private readonly List<GuiScreen> guiScreens = new List<GuiScreen>();

	private readonly List<GuiModalWindow> guiModalWindows = new List<GuiModalWindow>();

	private readonly List<NotificationWindow> notificationWindows = new List<NotificationWindow>();

	/// <summary>
	/// Returned by CurrentCursor while a GodGalaxyCursor is active, so code that tests the cursor
	/// type sees the cursor that was in use before.
	/// </summary>
	private Cursor lastNonGodCursor;

	/// <summary>
	/// Backing value of Dirty; it is stored only when the GUI service uses a dirty flag and is
	/// consumed once per frame by Update_IGuiGamePanelService.
	/// </summary>
	private bool privateDirty;

	/// <summary>
	/// The three weak references below are only assigned through their properties, whose setters
	/// move event subscriptions from the old target to the new one.
	/// </summary>
	private Cyrotor.WeakReference<ICursorService> privateCursorService;

	private Cyrotor.WeakReference<IViewService> privateViewService;

	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	/// <summary>
	/// Backing fields of FocusedGameNode and FocusedPlanet; the property setters compare with these
	/// to raise their change handlers only on a real change.
	/// </summary>
	private GameNode focusedGameNode;

	private Planet privatePlanet;

	private Empire privatePlayerEmpire;

	/// <summary>
	/// Marker index last shown per quest step, keyed by quest name followed by step name; it starts
	/// empty and is cleared in every OnGameCreated.
	/// </summary>
	private Dictionary<string, int> lastShownMarkerIndexByQuest = new List<KeyValuePair<string, int>>().ToDictionary((KeyValuePair<string, int> item) => item.Key, (KeyValuePair<string, int> item) => item.Value);

	private bool privateIsSaving;

	/// <summary>
	/// While set, UpdateGameWindowsVisibility keeps notification auto-popup off; SetGalaxyViewLevel
	/// clears it.
	/// </summary>
	private bool forceDisableNotificationAutoPopup;

	private BattleLoadingWindow battleLoadingWindow;

	/// <summary>
	/// Type name of the galaxy view level currently registered as a tutorial key, or null; it is
	/// removed before any new one is added, and AddTutorialKeysIFN asserts it is empty before
	/// registering.
	/// </summary>
	private string galaxyViewLevelTutorialKey;

	private List<GuiPlayerEmpireChangeNotifier> guiPlayerEmpireNotifiers = new List<GuiPlayerEmpireChangeNotifier>();

	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> privatePlayerControllerRepository;

	/// <summary>
	/// Default values for the GUI options below; BindServices_IGuiOptionsService replaces them with
	/// registry values when present.
	/// </summary>
	private string userInterfaceSize = "Adaptive";

	private float customInterfaceScale = 1f;

	private string empireColorPalette = "Standard";

	private float tooltipDisplayDelay = 0.3f;

	private string tooltipDetail = "Full";

	private float progressiveTooltipDelay = 2f;

	private bool displayResearchKey = true;

	private bool expandSystemPanels;

	private bool expandFleetPanels;

	/// <summary>
	/// One load request per .ogv path, shared by every caller of LoadMovieTexture so a movie is
	/// downloaded and started only once.
	/// </summary>
	private readonly Dictionary<string, BackgroundMovieTextureRequest> backgroundMovieTextures = new Dictionary<string, BackgroundMovieTextureRequest>();

	/// <summary>
	/// Textures loaded from runtime module folders, keyed by the requested path; Unload unregisters
	/// each from the AgeManager and clears the dictionary.
	/// </summary>
	private readonly Dictionary<string, Texture2D> dynamicTexturesFromRuntimeModules = new Dictionary<string, Texture2D>();

	private IRuntimeService runtimeService;

	private IVideoOptionsService videoOptionsService;

	/// <summary>
	/// Current state of the ShowHideInterface toggle, pushed to AgeManager.ShowGui each time the
	/// action is handled.
	/// </summary>
	private bool displayInterfaceToggle = true;

	/// <summary>
	/// AgeScreen components found on this object's direct children, in child order; filled in Load
	/// by FindRootAgeScreens and walked by the Set…Behind methods.
	/// </summary>
	private IAgeScreen[] ageScreens;

	/// <summary>
	/// Starts at 0, so the first quick save succeeds only once Time.time exceeds
	/// DelayBetweenQuickSaves.
	/// </summary>
	private float lastQuickSaveTime;

	/// <summary>
	/// Set by OnQuickSaveCompletion; Update posts the completion chat message and clears it, so the
	/// message goes out from the frame loop rather than from inside the save callback.
	/// </summary>
	private bool dirtySendQuickSaveMessageToChat;

	/// <summary>
	/// Set by a delayed ShowErrorMessageWithG2GButton, which has already filled in the message box;
	/// Update then shows that window on its next run.
	/// </summary>
	private bool displayMessageBoxWindowNextUpdate;

	public event EventHandler DefaultChromaColorChanged;

	/// <summary>
	/// Recomputed on every read. Most Chroma methods in this class start with this check, so with
	/// no usable SDK they return without touching any device.
	/// </summary>
	public bool SdkAvailable
	{
		get
		{
			if (!Chroma.SdkAvailable)
			{
				return false;
			}
			try
			{
				if (Chroma.Instance == null)
				{
					return false;
				}
				Corale.Colore.SdkVersion sdkVersion = Chroma.Instance.SdkVersion;
				// The version must be at least 2.7.5, compared major part first. An exception while
				// reading the SDK is asserted and reported as unavailable.
				if (sdkVersion != null && (sdkVersion.Major > 2 || (sdkVersion.Major == 2 && (sdkVersion.Minor > 7 || (sdkVersion.Minor == 7 && sdkVersion.Revision >= 5)))))
				{
					return true;
				}
			}
			catch
			{
				Game.Assert("Error with the Razer Chroma SDK. Please update or reinstall your SDK.");
			}
			return false;
		}
	}

	public List<Corale.Colore.Core.Color> EmpireChromaColors { get; private set; }

	public Corale.Colore.Core.Color DefaultChromaColor { get; private set; }

	/// <summary>
	/// Waits for the game-window and input-options services before registering IChromaService.
	/// BindServices calls BindServices_IGuiGamePanelService earlier, which registers
	/// IGuiGameWindowService, so the first wait can complete.
	/// </summary>
	public IEnumerator BindServices_IChromaService()
	{
		yield return Gui.WaitForService<IGuiGameWindowService>();
		yield return Gui.WaitForService<IInputOptionsService>();
		Services.AddService((IChromaService)this);
	}

	/// <summary>
	/// Only stores the color, adding or replacing the entry for the binding;
	/// UpdateChromaKeyboardKeys applies it. A null binding logs a warning and records nothing.
	/// </summary>
	public void RecordChromaColorForInputBinding(Corale.Colore.Core.Color color, InputBinding inputBinding)
	{
		if (!SdkAvailable)
		{
			return;
		}
		if (inputBinding == null)
		{
			Gui.LogWarning("No InputBinding found.");
			return;
		}
		if (!recordedColorsForInputBindings.ContainsKey(inputBinding))
		{
			recordedColorsForInputBindings.Add(inputBinding, color);
		}
		else
		{
			recordedColorsForInputBindings[inputBinding] = color;
		}
	}

	/// <summary>
	/// Paints every device in one color. The keyboard and keypad get the color only when
	/// includeKeyboard is true and are otherwise set to Disabled, leaving a dark keyboard on which
	/// the Refresh triggered by Dirty redraws the per-binding keys. Listeners of
	/// DefaultChromaColorChanged are notified last.
	/// </summary>
	public void UpdateDefaultChromaColor(Corale.Colore.Core.Color color, bool includeKeyboard = false)
	{
		if (!SdkAvailable)
		{
			return;
		}
		DefaultChromaColor = color;
		Corale.Colore.Core.Color keyboardColor = includeKeyboard ? DefaultChromaColor : Gui.ChromaColors.Disabled;
        Chroma.Instance.Keyboard.SetAll(keyboardColor);
        Chroma.Instance.Keypad.SetAll(keyboardColor);
        Chroma.Instance.Mouse.SetAll(DefaultChromaColor);
        Chroma.Instance.Mousepad.SetAll(DefaultChromaColor);
        Chroma.Instance.Headset.SetAll(DefaultChromaColor);
        Chroma.Instance.ChromaLink.SetAll(DefaultChromaColor);
		Dirty = true;
		if (this.DefaultChromaColorChanged != null)
		{
			this.DefaultChromaColorChanged(this, new EventArgs());
		}
	}

	/// <summary>
	/// Chooses a color for each group of bindings from the current game state, records it, then
	/// pushes all recorded colors to the keyboard. It needs both the input options and view
	/// services and returns silently if either is missing.
	/// </summary>
	public void UpdateChromaBindings()
	{
		if (!SdkAvailable)
		{
			return;
		}
		IInputOptionsService inputOptionsService = Gui.InputOptionsService;
		IViewService viewService = Services.GetService<IViewService>();
		if (inputOptionsService == null || viewService == null)
		{
			return;
		}
		Corale.Colore.Core.Color color;
		// Scan-view key: if scan view can be toggled and no loading window is up, it shows Active
		// while in scan view and otherwise the default color once the game is ready (Available
		// before). Otherwise it shows Disabled in game and the default color before the game is
		// ready.
		if (viewService.CanToggleScanView && !IsInLoadingWindow)
		{
			if (GameReady)
			{
				color = (IsInScanView ? Gui.ChromaColors.Active : DefaultChromaColor);
			}
			else
			{
				color = (IsInScanView ? Gui.ChromaColors.Active : Gui.ChromaColors.Available);
			}
		}
		else
		{
			color = (GameReady ? Gui.ChromaColors.Disabled : DefaultChromaColor);
		}
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsToggleScanView);
		// Galaxy camera and zoom keys use the default color when the camera can be controlled or
		// the game is not ready yet, and Disabled otherwise; one color is shared by all six
		// bindings.
		if (GameReady)
		{
			color = (CanControlGalaxyCamera ? DefaultChromaColor : Gui.ChromaColors.Disabled);
		}
		else
		{
			color = DefaultChromaColor;
		}
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsGalaxyCameraUp);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsGalaxyCameraDown);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsGalaxyCameraRight);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsGalaxyCameraLeft);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsZoomIn);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsZoomOut);
		// Encounter camera and speed keys follow the same rule, keyed on IsInBattle instead of
		// camera control.
		if (GameReady)
		{
			color = (IsInBattle ? DefaultChromaColor : Gui.ChromaColors.Disabled);
		}
		else
		{
			color = DefaultChromaColor;
		}
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraUp);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraDown);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraRight);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraLeft);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraElevationUp);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraElevationDown);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterCameraSpeedUp);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterSpeedUp);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterSlowDown);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterResetSpeed);
		RecordChromaColorForInputBinding(color, inputOptionsService.InputBindingsEncounterPause);
		UpdateChromaKeyboardKeys();
	}

	/// <summary>
	/// Picks one key per binding: the primary combination if it has exactly one key code, otherwise
	/// the secondary one if it has exactly one, otherwise nothing. For example, a primary of Ctrl+S
	/// (two codes) with a secondary of F5 lights F5, and a binding with two multi-key combinations
	/// lights nothing.
	/// </summary>
	public void UpdateChromaKeyboardKeys()
	{
		if (!SdkAvailable)
		{
			return;
		}
		activeKeysCache.Clear();
		foreach (KeyValuePair<InputBinding, Corale.Colore.Core.Color> recordedColor in recordedColorsForInputBindings)
		{
			InputBinding inputBinding = recordedColor.Key;
			Corale.Colore.Core.Color color = recordedColor.Value;
			List<KeyCode> keyCodes = inputBinding.PrimaryKeyCombination.KeyCodes;
			if (keyCodes.Count != 1)
			{
				keyCodes = inputBinding.SecondaryKeyCombination.KeyCodes;
			}
			if (keyCodes.Count != 1)
			{
				continue;
			}
			Key key;
			if (!keyboardKeyDictionary.TryGetValue(keyCodes[0], out key))
			{
				continue;
			}
			// Keys that map to Invalid or that the Colore keyboard API does not report as safe are
			// never set.
			if (key == Key.Invalid || !Corale.Colore.Core.Keyboard.IsKeySafe(key))
			{
				continue;
			}
			if (activeKeysCache.Contains(key))
			{
				continue;
			}
			if (endTurnCyclingAnimationCoroutine != null && endTurnAnimatedKeys.Contains(key))
			{
				continue;
			}
			Chroma.Instance.Keyboard.SetKey(key, color, false);
			if (color != Gui.ChromaColors.Disabled)
			{
				activeKeysCache.Add(key);
			}
		}
	}

	/// <summary>
	/// Starts the animation coroutine and stores its handle, which other methods treat as the
	/// "animation running" flag.
	/// </summary>
	public void StartEndTurnCyclingAnimation()
	{
		if (SdkAvailable)
		{
			endTurnCyclingAnimationCoroutine = StartCoroutine(EndTurnCyclingAnimationCoroutine());
		}
	}

	/// <summary>
	/// Stops the coroutine, clears the handle, and repaints all devices with the default color with
	/// the keyboard dark; the Dirty set by UpdateDefaultChromaColor makes the next Refresh draw the
	/// binding keys again. The animation coroutine also calls this itself when it finishes.
	/// </summary>
	public void StopEndTurnCyclingAnimation()
	{
		StopCoroutine(endTurnCyclingAnimationCoroutine);
		endTurnCyclingAnimationCoroutine = null;
		UpdateDefaultChromaColor(DefaultChromaColor, false);
	}

	/// <summary>
	/// Order matters: palette colors are read from GUI elements before the default color is
	/// applied, the key map is rebuilt before bindings are recorded, and the empire color list is
	/// reset so RefreshEmpireColors can fill it later in Load.
	/// </summary>
	protected void Load_IChromaService()
	{
		if (SdkAvailable)
		{
			Gui.ChromaColors.LoadColorsFromGuiElements();
			FillKeyboardKeyDictionary();
			recordedColorsForInputBindings.Clear();
			EmpireChromaColors = new List<Corale.Colore.Core.Color>();
			UpdateDefaultChromaColor(Gui.ChromaColors.EndlessSpaceBlue, true);
		}
	}

	/// <summary>
	/// Clears Chroma state, and stops the end-turn animation only if its handle shows it is
	/// running.
	/// </summary>
	protected void Unload_IChromaService()
	{
		recordedColorsForInputBindings.Clear();
		keyboardKeyDictionary.Clear();
		EmpireChromaColors = null;
		if (endTurnCyclingAnimationCoroutine != null)
		{
			StopEndTurnCyclingAnimation();
		}
	}

	/// <summary>
	/// Switches the default color to the player's empire color, with the keyboard dark. It indexes
	/// EmpireChromaColors by the empire's ColorIndex, relying on RefreshEmpireChromaColors having
	/// filled the list in the same order as the visible empire colors.
	/// </summary>
	protected IEnumerator OnGameCreated_IChromaService()
	{
		if (SdkAvailable)
		{
			yield return Gui.WaitForService<IGuiGameWindowService>();
			yield return Gui.WaitForService<IEndTurnService>();
			UpdateDefaultChromaColor(EmpireChromaColors[Gui.PlayerEmpire.ColorIndex], false);
		}
	}

	/// <summary>
	/// Restores the menu color with the keyboard lit when the game is released.
	/// </summary>
	protected void OnGameReleasing_IChromaService()
	{
		if (SdkAvailable)
		{
			UpdateDefaultChromaColor(Gui.ChromaColors.EndlessSpaceBlue, true);
		}
	}

	/// <summary>
	/// Rebuilds the list in place, keeping the same instance when it exists, in the order returned
	/// by Gui.GetVisibleEmpireChromaColors so list positions match empire color indices.
	/// </summary>
	protected void RefreshEmpireChromaColors()
	{
		if (!SdkAvailable)
		{
			return;
		}
		if (EmpireChromaColors == null)
		{
			EmpireChromaColors = new List<Corale.Colore.Core.Color>();
		}
		else
		{
			EmpireChromaColors.Clear();
		}
		foreach (Corale.Colore.Core.Color visibleEmpireChromaColor in Gui.GetVisibleEmpireChromaColors())
		{
			EmpireChromaColors.Add(visibleEmpireChromaColor);
		}
	}

	/// <summary>
	/// Plays a moving light pattern on the mousepad, mouse, keyboard and ChromaLink until the
	/// client state becomes Turn_Main or Turn_Finished, one frame every endTurnAnimationDelta real
	/// seconds, and then stops itself.
	/// </summary>
	private IEnumerator EndTurnCyclingAnimationCoroutine()
	{
		if (!SdkAvailable)
		{
			yield break;
		}
		int mousepadIndex = 0;
		int previousMousepadIndex = 0;
		Corale.Colore.Razer.Mousepad.Effects.Custom mousepadCustom = Corale.Colore.Razer.Mousepad.Effects.Custom.Create();
        Chroma.Instance.Mousepad.SetAll(Gui.ChromaColors.Disabled);
		bool mouseLit = true;
		int mouseBlinkCount = 0;
		Corale.Colore.Razer.Mouse.Effects.CustomGrid mouseCustomGrid = Corale.Colore.Razer.Mouse.Effects.CustomGrid.Create();
        Chroma.Instance.Mouse.SetAll(Gui.ChromaColors.Disabled);
		// All entries start at 0, so at first only key 0 is lit and the window fills one key per
		// frame. After five shifts it holds [0,1,2,3,4,5]: that frame switches key 0 off and
		// lights keys 1 to 5, and the next shift gives [1,2,3,4,5,6].
		int[] keyboardIndices = new int[endTurnAnimationSimultaneousLitKeys + 1];
		// Every animated key is switched off first, so keys outside the current window stay dark.
		for (int i = 0; i < endTurnAnimatedKeys.Length; i++)
		{
			Chroma.Instance.Keyboard.SetKey(endTurnAnimatedKeys[i], Gui.ChromaColors.Disabled, false);
		}
		int chromaLinkIndex = 0;
		int previousChromaLinkIndex = 0;
		int chromaLinkIntervalCount = 0;
        Chroma.Instance.ChromaLink.SetAll(Gui.ChromaColors.Disabled);
		while (!IsCurrentClientStateReady())
		{
			// The LED lit on the previous frame is switched off before the current one is lit, so
			// only one mousepad LED is on at a time.
			mousepadCustom[previousMousepadIndex] = Gui.ChromaColors.Disabled;
			mousepadCustom[mousepadIndex] = DefaultChromaColor;
			Chroma.Instance.Mousepad.SetCustom(mousepadCustom);
			mouseCustomGrid.Set(mouseLit ? DefaultChromaColor : Gui.ChromaColors.Disabled);
			Chroma.Instance.Mouse.SetGrid(mouseCustomGrid);
			// The trailing key is switched off before the window is lit; when it equals a window
			// key, which happens while the window is still filling, the loop below lights it
			// again.
			Chroma.Instance.Keyboard.SetKey(endTurnAnimatedKeys[keyboardIndices[0]], Gui.ChromaColors.Disabled, false);
			for (int j = 1; j < keyboardIndices.Length; j++)
			{
				Chroma.Instance.Keyboard.SetKey(endTurnAnimatedKeys[keyboardIndices[j]], DefaultChromaColor, false);
			}
			Chroma.Instance.ChromaLink[previousChromaLinkIndex] = Gui.ChromaColors.Disabled;
			Chroma.Instance.ChromaLink[chromaLinkIndex] = DefaultChromaColor;
			yield return new WaitForSecondsRealtime(endTurnAnimationDelta);
			// The mousepad position moves by one each frame and wraps from 14 back to 0.
			previousMousepadIndex = mousepadIndex;
			mousepadIndex++;
			if (mousepadIndex >= 15)
			{
				mousepadIndex = 0;
			}
			mouseBlinkCount++;
			if (mouseBlinkCount >= endTurnAnimationMouseBlinkInterval)
			{
				mouseLit = !mouseLit;
				mouseBlinkCount = 0;
			}
			// Shifts the window one key forward: every entry takes the value of the next one, and
			// the last entry advances, wrapping to 0 after the last animated key.
			for (int k = 0; k < keyboardIndices.Length - 1; k++)
			{
				keyboardIndices[k] = keyboardIndices[k + 1];
			}
			int lastIndex = keyboardIndices.Length - 1;
			keyboardIndices[lastIndex]++;
			if (keyboardIndices[lastIndex] >= endTurnAnimatedKeys.Length)
			{
				keyboardIndices[lastIndex] = 0;
			}
			// The ChromaLink LED advances only on frames where the counter is 0; the counter runs
			// 0,1,2,3 and resets when it reaches the interval, so the LED advances every fourth
			// frame and wraps from 4 back to 0.
			if (chromaLinkIntervalCount == 0)
			{
				previousChromaLinkIndex = chromaLinkIndex;
				chromaLinkIndex++;
				if (chromaLinkIndex >= 5)
				{
					chromaLinkIndex = 0;
				}
			}
			chromaLinkIntervalCount++;
			if (chromaLinkIntervalCount == endTurnAnimationChromaLinkInterval)
			{
				chromaLinkIntervalCount = 0;
			}
		}
		// Reached once the client state is ready again; this clears the handle and restores the
		// default lighting.
		StopEndTurnCyclingAnimation();
	}

	/// <summary>
	/// Starts the animation when the client state has just become Turn_FinishedAndLocked; the
	/// caller stores the new state type before calling this, so the check sees it.
	/// </summary>
	private void EndTurnService_GameClientStateChange_ChromaService(object sender, GameClientStateChangeEventArgs e)
	{
		if (SdkAvailable && CurrentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked))
		{
			StartEndTurnCyclingAnimation();
		}
	}

	/// <summary>
	/// Cleared first because Dictionary.Add throws on a duplicate key, which would happen on a
	/// second Load; Unity key codes without an entry here are never lit on the keyboard.
	/// </summary>
	private void FillKeyboardKeyDictionary()
	{
		keyboardKeyDictionary.Clear();
		keyboardKeyDictionary.Add(KeyCode.Backspace, Key.Backspace);
		keyboardKeyDictionary.Add(KeyCode.Delete, Key.Delete);
		keyboardKeyDictionary.Add(KeyCode.Tab, Key.Tab);
		keyboardKeyDictionary.Add(KeyCode.Return, Key.Enter);
		keyboardKeyDictionary.Add(KeyCode.Pause, Key.Pause);
		keyboardKeyDictionary.Add(KeyCode.Escape, Key.Escape);
		keyboardKeyDictionary.Add(KeyCode.Space, Key.Space);
		keyboardKeyDictionary.Add(KeyCode.Keypad0, Key.Num0);
		keyboardKeyDictionary.Add(KeyCode.Keypad1, Key.Num1);
		keyboardKeyDictionary.Add(KeyCode.Keypad2, Key.Num2);
		keyboardKeyDictionary.Add(KeyCode.Keypad3, Key.Num3);
		keyboardKeyDictionary.Add(KeyCode.Keypad4, Key.Num4);
		keyboardKeyDictionary.Add(KeyCode.Keypad5, Key.Num5);
		keyboardKeyDictionary.Add(KeyCode.Keypad6, Key.Num6);
		keyboardKeyDictionary.Add(KeyCode.Keypad7, Key.Num7);
		keyboardKeyDictionary.Add(KeyCode.Keypad8, Key.Num8);
		keyboardKeyDictionary.Add(KeyCode.Keypad9, Key.Num9);
		keyboardKeyDictionary.Add(KeyCode.KeypadPeriod, Key.NumDecimal);
		keyboardKeyDictionary.Add(KeyCode.KeypadDivide, Key.NumDivide);
		keyboardKeyDictionary.Add(KeyCode.KeypadMultiply, Key.NumMultiply);
		keyboardKeyDictionary.Add(KeyCode.KeypadMinus, Key.NumSubtract);
		keyboardKeyDictionary.Add(KeyCode.KeypadPlus, Key.NumAdd);
		keyboardKeyDictionary.Add(KeyCode.KeypadEnter, Key.NumEnter);
		keyboardKeyDictionary.Add(KeyCode.UpArrow, Key.Up);
		keyboardKeyDictionary.Add(KeyCode.DownArrow, Key.Down);
		keyboardKeyDictionary.Add(KeyCode.RightArrow, Key.Right);
		keyboardKeyDictionary.Add(KeyCode.LeftArrow, Key.Left);
		keyboardKeyDictionary.Add(KeyCode.Insert, Key.Insert);
		keyboardKeyDictionary.Add(KeyCode.Home, Key.Home);
		keyboardKeyDictionary.Add(KeyCode.End, Key.End);
		keyboardKeyDictionary.Add(KeyCode.PageUp, Key.PageUp);
		keyboardKeyDictionary.Add(KeyCode.PageDown, Key.PageDown);
		keyboardKeyDictionary.Add(KeyCode.F1, Key.F1);
		keyboardKeyDictionary.Add(KeyCode.F2, Key.F2);
		keyboardKeyDictionary.Add(KeyCode.F3, Key.F3);
		keyboardKeyDictionary.Add(KeyCode.F4, Key.F4);
		keyboardKeyDictionary.Add(KeyCode.F5, Key.F5);
		keyboardKeyDictionary.Add(KeyCode.F6, Key.F6);
		keyboardKeyDictionary.Add(KeyCode.F7, Key.F7);
		keyboardKeyDictionary.Add(KeyCode.F8, Key.F8);
		keyboardKeyDictionary.Add(KeyCode.F9, Key.F9);
		keyboardKeyDictionary.Add(KeyCode.F10, Key.F10);
		keyboardKeyDictionary.Add(KeyCode.F11, Key.F11);
		keyboardKeyDictionary.Add(KeyCode.F12, Key.F12);
		keyboardKeyDictionary.Add(KeyCode.Alpha0, Key.D0);
		keyboardKeyDictionary.Add(KeyCode.Alpha1, Key.D1);
		keyboardKeyDictionary.Add(KeyCode.Alpha2, Key.D2);
		keyboardKeyDictionary.Add(KeyCode.Alpha3, Key.D3);
		keyboardKeyDictionary.Add(KeyCode.Alpha4, Key.D4);
		keyboardKeyDictionary.Add(KeyCode.Alpha5, Key.D5);
		keyboardKeyDictionary.Add(KeyCode.Alpha6, Key.D6);
		keyboardKeyDictionary.Add(KeyCode.Alpha7, Key.D7);
		keyboardKeyDictionary.Add(KeyCode.Alpha8, Key.D8);
		keyboardKeyDictionary.Add(KeyCode.Alpha9, Key.D9);
		keyboardKeyDictionary.Add(KeyCode.A, Key.A);
		keyboardKeyDictionary.Add(KeyCode.B, Key.B);
		keyboardKeyDictionary.Add(KeyCode.C, Key.C);
		keyboardKeyDictionary.Add(KeyCode.D, Key.D);
		keyboardKeyDictionary.Add(KeyCode.E, Key.E);
		keyboardKeyDictionary.Add(KeyCode.F, Key.F);
		keyboardKeyDictionary.Add(KeyCode.G, Key.G);
		keyboardKeyDictionary.Add(KeyCode.H, Key.H);
		keyboardKeyDictionary.Add(KeyCode.I, Key.I);
		keyboardKeyDictionary.Add(KeyCode.J, Key.J);
		keyboardKeyDictionary.Add(KeyCode.K, Key.K);
		keyboardKeyDictionary.Add(KeyCode.L, Key.L);
		keyboardKeyDictionary.Add(KeyCode.M, Key.M);
		keyboardKeyDictionary.Add(KeyCode.N, Key.N);
		keyboardKeyDictionary.Add(KeyCode.O, Key.O);
		keyboardKeyDictionary.Add(KeyCode.P, Key.P);
		keyboardKeyDictionary.Add(KeyCode.Q, Key.Q);
		keyboardKeyDictionary.Add(KeyCode.R, Key.R);
		keyboardKeyDictionary.Add(KeyCode.S, Key.S);
		keyboardKeyDictionary.Add(KeyCode.T, Key.T);
		keyboardKeyDictionary.Add(KeyCode.U, Key.U);
		keyboardKeyDictionary.Add(KeyCode.V, Key.V);
		keyboardKeyDictionary.Add(KeyCode.W, Key.W);
		keyboardKeyDictionary.Add(KeyCode.X, Key.X);
		keyboardKeyDictionary.Add(KeyCode.Y, Key.Y);
		keyboardKeyDictionary.Add(KeyCode.Z, Key.Z);
		keyboardKeyDictionary.Add(KeyCode.Numlock, Key.NumLock);
		keyboardKeyDictionary.Add(KeyCode.CapsLock, Key.CapsLock);
		keyboardKeyDictionary.Add(KeyCode.ScrollLock, Key.Scroll);
		keyboardKeyDictionary.Add(KeyCode.RightShift, Key.RightShift);
		keyboardKeyDictionary.Add(KeyCode.LeftShift, Key.LeftShift);
		keyboardKeyDictionary.Add(KeyCode.RightControl, Key.RightControl);
		keyboardKeyDictionary.Add(KeyCode.LeftControl, Key.LeftControl);
		keyboardKeyDictionary.Add(KeyCode.RightAlt, Key.RightAlt);
		keyboardKeyDictionary.Add(KeyCode.LeftAlt, Key.LeftAlt);
		keyboardKeyDictionary.Add(KeyCode.LeftWindows, Key.LeftWindows);
		keyboardKeyDictionary.Add(KeyCode.Print, Key.PrintScreen);
		keyboardKeyDictionary.Add(KeyCode.Menu, Key.RightMenu);
	}

	/// <summary>
	/// Setting this unsubscribes CursorChanged from the old target and subscribes it on the new
	/// one; assigning null only unsubscribes.
	/// </summary>
	private Cyrotor.WeakReference<ICursorService> CursorService
	{
		get
		{
			return privateCursorService;
		}
		set
		{
			if (privateCursorService != null && privateCursorService.Target != null)
			{
				privateCursorService.Target.CursorChanged -= CursorService_CursorChanged;
			}
			privateCursorService = value;
			if (privateCursorService != null && privateCursorService.Target != null)
			{
				privateCursorService.Target.CursorChanged += CursorService_CursorChanged;
			}
		}
	}

	/// <summary>
	/// Same subscription handling as CursorService, for ScanViewSwitched.
	/// </summary>
	private Cyrotor.WeakReference<IViewService> ViewService
	{
		get
		{
			return privateViewService;
		}
		set
		{
			if (privateViewService != null && privateViewService.Target != null)
			{
				privateViewService.Target.ScanViewSwitched -= ViewService_ScanViewSwitched;
			}
			privateViewService = value;
			if (privateViewService != null && privateViewService.Target != null)
			{
				privateViewService.Target.ScanViewSwitched += ViewService_ScanViewSwitched;
			}
		}
	}

	/// <summary>
	/// Same subscription handling, for GameClientStateChange; OnGameReleasing_IGuiGamePanelService
	/// sets it to null to unhook.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		set
		{
			if (privateEndTurnService != null && privateEndTurnService.Target != null)
			{
				privateEndTurnService.Target.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null && privateEndTurnService.Target != null)
			{
				privateEndTurnService.Target.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Null when the cursor service is gone. While a GodGalaxyCursor is current, it returns the
	/// last other cursor seen, which is null if no other cursor was seen yet.
	/// </summary>
	private Cursor CurrentCursor
	{
		get
		{
			if (CursorService != null && CursorService.Target != null)
			{
				if (!(CursorService.Target.CurrentCursor is GodGalaxyCursor))
				{
					lastNonGodCursor = CursorService.Target.CurrentCursor;
				}
				return lastNonGodCursor;
			}
			return null;
		}
	}

	bool IGuiGameWindowService.GuiWindowsLoaded => base.GuiWindowsLoaded;

	/// <summary>
	/// With the dirty flag in use, changes are stored and refreshed once in the next Update.
	/// Without it, setting true calls Refresh at once and setting false does nothing, so several
	/// changes in one frame lead to several refreshes.
	/// </summary>
	public bool Dirty
	{
		get
		{
			return privateDirty;
		}
		set
		{
			if (Gui.GuiService.UseDirtyFlag)
			{
				privateDirty = value;
			}
			else if (value)
			{
				Refresh();
			}
		}
	}

	/// <summary>
	/// Scan view can be toggled only outside ground battles and while no screen or modal window is
	/// visible.
	/// </summary>
	public bool CanToggleScanView => !IsInGroundBattle && !IsAnyScreenVisible && !IsAnyModalVisible;

	public GalaxyViewLevel CurrentGalaxyViewLevel { get; private set; }

	private bool IsInGalaxyView => CurrentGalaxyViewLevel is GalaxyViewLevel_GalaxyOverview;

	private bool IsInAlignedView => CurrentGalaxyViewLevel is GalaxyViewLevel_SystemManagement;

	private bool IsInPlanet => CurrentGalaxyViewLevel is GalaxyViewLevel_PlanetOverview;

	public Type CurrentGameClientStateType { get; set; }

	private bool IsInIntroduction => CurrentGameClientStateType == typeof(GameClientState_Introduction);

	/// <summary>
	/// True while any one of the battle-loading, loading or black-curtain windows is visible.
	/// </summary>
	public bool IsInLoadingWindow
	{
		get
		{
			if (!Gui.GuiService.GetWindow<BattleLoadingWindow>(true).Visible && !Gui.GuiService.GetWindow<LoadingWindow>(true).Visible)
			{
				return Gui.GuiService.GetWindow<BlackCurtainWindow>(true).Visible;
			}
			return true;
		}
	}

	/// <summary>
	/// True in the encounter view level, and also while the battle loading window is visible before
	/// that level is reached; always false before GameReady.
	/// </summary>
	public bool IsInBattle
	{
		get
		{
			if (GameReady)
			{
				if (!(CurrentGalaxyViewLevel is GalaxyViewLevel_Encounter))
				{
					if ((bool)battleLoadingWindow)
					{
						return battleLoadingWindow.AgeTransform.Visible;
					}
					return false;
				}
				return true;
			}
			return false;
		}
	}

	public bool IsInGroundBattle => CurrentGalaxyViewLevel is GalaxyViewLevel_GroundBattle;

	/// <summary>
	/// False when there is no player empire or it has no DepartmentOfDomesticAffairs.
	/// </summary>
	private bool IsInElection
	{
		get
		{
			if (PlayerEmpire == null)
			{
				return false;
			}
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
			if (departmentOfDomesticAffairs == null)
			{
				return false;
			}
			// An election counts only when it is interactive and its processing state is neither the
			// zero value nor Acknowledged.
			return departmentOfDomesticAffairs.Election.Mode == Election.ElectionMode.Interactive && departmentOfDomesticAffairs.Election.CurrentElectionProcessingState != 0 && departmentOfDomesticAffairs.Election.CurrentElectionProcessingState != Election.ElectionProcessingState.Acknowledged;
		}
	}

	public bool IsInSystemDiscoveryView => CurrentGalaxyViewLevel is GalaxyViewLevel_SystemDiscovery;

	public bool IsInPlanetDestructionView => CurrentGalaxyViewLevel is GalaxyViewLevel_PlanetDestruction;

	public bool IsInScanView { get; set; }

	/// <summary>
	/// Normal view means the game is ready and none of the special views is active: battle, ground
	/// battle, scan, system discovery or planet destruction. Most HUD windows are shown only in
	/// this state.
	/// </summary>
	public bool IsInNormalView
	{
		get
		{
			if (!GameReady)
			{
				return false;
			}
			if (IsInBattle)
			{
				return false;
			}
			if (IsInGroundBattle)
			{
				return false;
			}
			if (IsInScanView)
			{
				return false;
			}
			if (IsInSystemDiscoveryView)
			{
				return false;
			}
			return !IsInPlanetDestructionView;
		}
	}

	/// <summary>
	/// A focused text field blocks camera control first, so typed characters are not treated as
	/// camera input; otherwise the camera moves only in the plain galaxy with nothing visible on
	/// top of it.
	/// </summary>
	public bool CanControlGalaxyCamera
	{
		get
		{
			if (global::AgeManager.Instance.FocusedControl != null && global::AgeManager.Instance.FocusedControl is AgeControlTextField)
			{
				return false;
			}
			if (GameReady && !IsInBattle && !IsInGroundBattle && !IsInSystemDiscoveryView && !IsInPlanetDestructionView && !IsAnyModalVisible && !IsAnyScreenVisible)
			{
				return !IsAnyNotificationVisible;
			}
			return false;
		}
	}

	/// <summary>
	/// Ending the turn by shortcut is blocked by modals, special views, an interactive election or
	/// a loading window. Open screens and notifications do not block it.
	/// </summary>
	public bool CanEndTurnByShortcut
	{
		get
		{
			if (!IsAnyModalVisible && !IsInSystemDiscoveryView && !IsInScanView && !IsInBattle && !IsInElection && !IsInLoadingWindow)
			{
				return !IsInPlanetDestructionView;
			}
			return false;
		}
	}

	/// <summary>
	/// Assigning a different empire moves the election-state subscription from the old empire to
	/// the new one; assigning the same empire does nothing.
	/// </summary>
	public Empire PlayerEmpire
	{
		get
		{
			return privatePlayerEmpire;
		}
		private set
		{
			if (privatePlayerEmpire != value)
			{
				if (privatePlayerEmpire != null)
				{
					privatePlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().OnElectionProcessingStateChange -= DepartmentOfDomesticAffairs_OnElectionProcessingStateChange;
				}
				privatePlayerEmpire = value;
				if (privatePlayerEmpire != null)
				{
					privatePlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().OnElectionProcessingStateChange += DepartmentOfDomesticAffairs_OnElectionProcessingStateChange;
				}
			}
		}
	}

	/// <summary>
	/// OnFocusedStarSystemNodeChanged runs only when the node actually changes.
	/// </summary>
	public GameNode FocusedGameNode
	{
		get
		{
			return focusedGameNode;
		}
		set
		{
			if (focusedGameNode != value)
			{
				focusedGameNode = value;
				OnFocusedStarSystemNodeChanged();
			}
		}
	}

	public StarSystemNode FocusedStarSystemNode => FocusedGameNode as StarSystemNode;

	/// <summary>
	/// OnFocusedPlanetChanged runs only when the planet actually changes; UpdateCurrentVariables
	/// assigns this on every refresh, so the check keeps repeated refreshes quiet.
	/// </summary>
	public Planet FocusedPlanet
	{
		get
		{
			return privatePlanet;
		}
		set
		{
			if (privatePlanet != value)
			{
				privatePlanet = value;
				OnFocusedPlanetChanged();
			}
		}
	}

	public bool IsAnyScreenVisible { get; private set; }

	public bool IsAnyModalVisible { get; private set; }

	public bool IsAnyNotificationVisible { get; private set; }

	public GuiScreen VisibleScreen { get; private set; }

	public GuiModalWindow ModalOnTop { get; private set; }

	public bool GameReady { get; set; }

	/// <summary>
	/// A change marks the GUI dirty, so the loading icon follows IsSaving, and raises
	/// SavingStatusChanged; assigning the current value does nothing.
	/// </summary>
	public bool IsSaving
	{
		get
		{
			return privateIsSaving;
		}
		set
		{
			if (value != privateIsSaving)
			{
				privateIsSaving = value;
				Dirty = true;
				if (this.SavingStatusChanged != null)
				{
					this.SavingStatusChanged(this, new EventArgs());
				}
			}
		}
	}

	public event EventHandler ScreenVisibilityChanged;

	public event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	public event EventHandler<FailureInfosEventArgs> OverlayFailureInfosChanged;

	public event EventHandler SavingStatusChanged;

	/// <summary>
	/// Ready means Turn_Main or Turn_Finished; a null state type counts as not ready.
	/// IsClientStateReady applies the same rule to a given type.
	/// </summary>
	public bool IsCurrentClientStateReady()
	{
		if (!(CurrentGameClientStateType == typeof(GameClientState_Turn_Main)))
		{
			return CurrentGameClientStateType == typeof(GameClientState_Turn_Finished);
		}
		return true;
	}

	public bool IsClientStateReady(Type stateType)
	{
		if (!(stateType == typeof(GameClientState_Turn_Main)))
		{
			return stateType == typeof(GameClientState_Turn_Finished);
		}
		return true;
	}

	/// <summary>
	/// Forces notification auto-popup off until SetGalaxyViewLevel runs again.
	/// </summary>
	public void DisableNotificationAutoPopupUntilNextGalaxyViewLevelChange()
	{
		forceDisableNotificationAutoPopup = true;
		Dirty = true;
	}

	/// <summary>
	/// Stores the level and lifts the popup block before checking the tutorial service, so those
	/// two steps happen even without it. The previous level's tutorial key is removed, and the new
	/// level's key is added only when no screen, modal or notification covers the view.
	/// </summary>
	public void SetGalaxyViewLevel(GalaxyViewLevel galaxyViewLevel, float transitionDuration)
	{
		CurrentGalaxyViewLevel = galaxyViewLevel;
		forceDisableNotificationAutoPopup = false;
		Dirty = true;
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		if (tutorialManagementService == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(galaxyViewLevelTutorialKey))
		{
			tutorialManagementService.RemoveKey(galaxyViewLevelTutorialKey);
			galaxyViewLevelTutorialKey = null;
		}
		if (CurrentGalaxyViewLevel != null && !IsAnyScreenVisible && !IsAnyModalVisible && !IsAnyNotificationVisible)
		{
			galaxyViewLevelTutorialKey = CurrentGalaxyViewLevel.GetType().ToString();
			tutorialManagementService.AddKey(galaxyViewLevelTutorialKey);
		}
	}

	/// <summary>
	/// Converts the entity's galaxy position to a Vector3 and uses the overload below.
	/// </summary>
	public void RequestGalaxyOverviewViewLevel(IGameEntityWithGalaxyPosition entityToFocus)
	{
		RequestGalaxyOverviewViewLevel((Vector3)entityToFocus.GalaxyPosition);
	}

	/// <summary>
	/// Acts only when the current view is a GalaxyView. It first hides the first shown screen, then
	/// either asks for the overview level focused on the point or, when already in the overview,
	/// centers on it over 0.3 s.
	/// </summary>
	public void RequestGalaxyOverviewViewLevel(Vector3 positionToFocusOn)
	{
		if (!(ViewService.Target.CurrentView is GalaxyView galaxyView))
		{
			return;
		}
		if (IsAnyScreenVisible)
		{
			for (int i = 0; i < guiScreens.Count; i++)
			{
				if (guiScreens[i].Shown)
				{
					Gui.GuiService.HideWindow(guiScreens[i], false);
					break;
				}
			}
		}
		if (!(galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview))
		{
			galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), false, positionToFocusOn);
		}
		else if (galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview galaxyViewLevel_GalaxyOverview)
		{
			galaxyViewLevel_GalaxyOverview.CenterOnPoint(positionToFocusOn, 0.3f);
		}
	}

	/// <summary>
	/// Returns at once when the aligned view already shows this node. A node where the player's
	/// DepartmentOfTheInterior has a star system opens system management, starting the transition
	/// from the focused node's system, else the focused planet's system, else from nowhere; any
	/// other node only recenters the galaxy overview on it.
	/// </summary>
	public void RequestStarSystemManagementViewLevel(GameEntityGUID nodeGUID)
	{
		if (IsInAlignedView && FocusedGameNode != null && FocusedGameNode.GUID == nodeGUID)
		{
			return;
		}
		if (IsAnyScreenVisible)
		{
			HideWindow(VisibleScreen, false);
		}
		if (ViewService.Target.CurrentView is GalaxyView galaxyView)
		{
			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			Gui.AssertNotNull(galaxyEntityFactoryService);
			GalaxyNode component = galaxyEntityFactoryService[(ulong)nodeGUID].GetComponent<GalaxyNode>();
			Gui.AssertNotNull(component);
			DepartmentOfTheInterior departmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
			Gui.AssertNotNull(departmentOfTheInterior);
			if (departmentOfTheInterior.GetStarSystem(component.Node.NodePosition, false) != null)
			{
				if (FocusedGameNode != null)
				{
					GalaxyStarSystem startStarSystem = galaxyEntityFactoryService[(ulong)FocusedGameNode.GUID].GetComponent<GalaxyStarSystem>();
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), component, startStarSystem);
				}
				else if (FocusedPlanet != null)
				{
					GalaxyStarSystem startStarSystem = galaxyEntityFactoryService[(ulong)FocusedPlanet.StarSystemNode.GUID].GetComponent<GalaxyStarSystem>();
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), component, startStarSystem);
				}
				else
				{
					galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), component);
				}
			}
			else
			{
				RequestGalaxyOverviewViewLevel(component.Position);
			}
		}
	}

	/// <summary>
	/// With no markers, only the screen is hidden. With one marker, index 0 is used and nothing is
	/// recorded; cycling applies only with two or more markers.
	/// </summary>
	public void ShowQuestLocation(Quest quest, QuestStep step)
	{
		List<QuestMarker> markers = quest.GetMarkers(step);
		if (markers.Count > 0)
		{
			int markerIndex = 0;
			if (markers.Count > 1)
			{
				string key = (string)quest.Name + (string)step.Name;
				// Steps through the markers on each call. With 3 markers the first call shows
				// index 0 (a missing key leaves markerIndex at 0), then 1, 2, and back to 0.
				if (lastShownMarkerIndexByQuest.TryGetValue(key, out markerIndex))
				{
					markerIndex = (markerIndex + 1) % markers.Count;
				}
				lastShownMarkerIndexByQuest[key] = markerIndex;
			}
			GalaxyPosition galaxyPosition = markers[markerIndex].GalaxyPosition;
			RequestGalaxyOverviewViewLevel((Vector3)galaxyPosition);
		}
		if (IsAnyScreenVisible)
		{
			HideWindow(VisibleScreen);
		}
	}

	/// <summary>
	/// After a toggle, if scan view is now active and one of the four targeting cursors is in use,
	/// the cursor is reset to GalaxyCursor. IsInScanView itself is maintained by
	/// ViewService_ScanViewSwitched.
	/// </summary>
	public void ToggleScanView()
	{
		if (!CanToggleScanView)
		{
			return;
		}
		if (ViewService == null || ViewService.Target == null)
		{
			Gui.LogWarning("ToggleScanView: ViewService is null");
			return;
		}
		ViewService.Target.OnScanViewToggle();
		if (!IsInScanView)
		{
			return;
		}
		if (CurrentCursor == null)
		{
			Gui.LogWarning("ToggleScanView: this.CurrentCursor is null");
			return;
		}
		Type cursorType = CurrentCursor.GetType();
		if (cursorType == typeof(ProbeLaunchingCursor) || cursorType == typeof(TimeBubbleCursor) || cursorType == typeof(CoordinationRequestCursor) || cursorType == typeof(PirateMarkCursor))
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			Gui.AssertNotNull(cursorService);
			cursorService.ChangeCursor(typeof(GalaxyCursor));
		}
	}

	/// <summary>
	/// Only raises OverlayFailureInfosChanged; the overlay that listens decides how to display the
	/// failure list.
	/// </summary>
	public void SetFailureInfos(string message, List<FailureInfo> failureInfos)
	{
		if (this.OverlayFailureInfosChanged != null)
		{
			this.OverlayFailureInfosChanged(this, new FailureInfosEventArgs(message, failureInfos));
		}
	}

	public void SetFailureInfos(List<FailureInfo> failureInfos)
	{
		SetFailureInfos(string.Empty, failureInfos);
	}

	/// <summary>
	/// Signals a cleared overlay by raising the event with a null message and a null list.
	/// </summary>
	public void ClearFailureInfos()
	{
		if (this.OverlayFailureInfosChanged != null)
		{
			this.OverlayFailureInfosChanged(this, new FailureInfosEventArgs(null, null));
		}
	}

	/// <summary>
	/// Waits for the cursor and view services and stores them through the property setters, which
	/// subscribe to their events, before registering IGuiGameWindowService.
	/// </summary>
	public IEnumerator BindServices_IGuiGamePanelService()
	{
		yield return Gui.WaitForServiceThenAssignWeakRef<ICursorService>(delegate(Cyrotor.WeakReference<ICursorService> serviceWeakRef)
		{
			CursorService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IViewService>(delegate(Cyrotor.WeakReference<IViewService> serviceWeakRef)
		{
			ViewService = serviceWeakRef;
		});
		Services.AddService((IGuiGameWindowService)this);
	}

	/// <summary>
	/// The list is in back-to-front order, so this returns the backmost visible modal, whereas
	/// ModalOnTop holds the frontmost shown one.
	/// </summary>
	public GuiModalWindow GetFirstVisibleModalWindow()
	{
		if (!IsAnyModalVisible)
		{
			return null;
		}
		int count = guiModalWindows.Count;
		for (int i = 0; i < count; i++)
		{
			if (guiModalWindows[i].Visible)
			{
				return guiModalWindows[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Saving takes priority over the client state. While saving, the button is disabled and its
	/// tooltip gets the GameIsSaving failure; when the state is not ready it gets
	/// NotInStateTurnMain. Otherwise the button takes previouslyEnabled and the plain tooltip text.
	/// </summary>
	public void DisableButtonIfSavingOrNotReady(AgeTransform button, string tooltipContent, bool previouslyEnabled = true)
	{
		StaticString failureFlag = null;
		if (Gui.GuiGameWindowService.IsSaving)
		{
			failureFlag = FailureFlags.GameIsSaving;
		}
		else if (!Gui.GuiGameWindowService.IsCurrentClientStateReady())
		{
			failureFlag = FailureFlags.NotInStateTurnMain;
		}
		if (failureFlag != null)
		{
			button.Enable = false;
			if (button.AgeTooltip != null)
			{
				button.AgeTooltip.Content = Gui.FormatFailure(tooltipContent, (string)failureFlag);
			}
		}
		else
		{
			button.Enable = previouslyEnabled;
			if (button.AgeTooltip != null)
			{
				button.AgeTooltip.Content = tooltipContent;
			}
		}
	}

	/// <summary>
	/// A window can match several type tests and then gets each matching handler; only screens,
	/// modals and notification windows are kept in lists for later scans.
	/// </summary>
	protected void Load_IGuiGamePanelService()
	{
		for (int i = 0; i < guiWindowsFromBackToFront.Count; i++)
		{
			if (guiWindowsFromBackToFront[i] is GuiScreen guiScreen)
			{
				guiScreen.VisibilityChanged += GuiScreen_VisibilityChanged;
				guiScreens.Add(guiScreen);
			}
			if (guiWindowsFromBackToFront[i] is StarSystemScreen starSystemScreen)
			{
				starSystemScreen.VisibilityChanged += StarSystemScreen_VisibilityChanged;
			}
			if (guiWindowsFromBackToFront[i] is FleetsScreen fleetsScreen)
			{
				fleetsScreen.VisibilityChanged += FleetsScreen_VisibilityChanged;
			}
			if (guiWindowsFromBackToFront[i] is GuiModalWindow guiModalWindow)
			{
				guiModalWindow.VisibilityChanged += ModalWindow_VisibilityChanged;
				guiModalWindows.Add(guiModalWindow);
			}
			if (guiWindowsFromBackToFront[i] is NotificationWindow notificationWindow)
			{
				notificationWindow.VisibilityChanged += NotificationWindow_VisibilityChanged;
				notificationWindows.Add(notificationWindow);
			}
			if (guiWindowsFromBackToFront[i] is BattleLoadingWindow)
			{
				battleLoadingWindow = (BattleLoadingWindow)(object)guiWindowsFromBackToFront[i];
			}
		}
	}

	/// <summary>
	/// Removes the handlers added to the three lists and empties them, and drops the battle loading
	/// window reference.
	/// </summary>
	protected void Unload_IGuiGamePanelService()
	{
		battleLoadingWindow = null;
		for (int i = 0; i < notificationWindows.Count; i++)
		{
			notificationWindows[i].VisibilityChanged -= NotificationWindow_VisibilityChanged;
		}
		notificationWindows.Clear();
		for (int j = 0; j < guiModalWindows.Count; j++)
		{
			guiModalWindows[j].VisibilityChanged -= ModalWindow_VisibilityChanged;
		}
		guiModalWindows.Clear();
		for (int k = 0; k < guiScreens.Count; k++)
		{
			guiScreens[k].VisibilityChanged -= GuiScreen_VisibilityChanged;
		}
		guiScreens.Clear();
	}

	/// <summary>
	/// Waits for the end-turn service, which also subscribes to its state changes, seeds
	/// CurrentGameClientStateType from its last state, computes screen visibility, and lifts the
	/// black curtain instantly.
	/// </summary>
	protected IEnumerator OnGameCreated_IGuiGamePanelService()
	{
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate(Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			EndTurnService = serviceWeakRef;
		});
		IEndTurnControl endTurnControl = EndTurnService.Target as IEndTurnControl;
		CurrentGameClientStateType = endTurnControl.LastGameClientState.GetType();
		UpdateGuiScreenVisibility();
		HideWindow<BlackCurtainWindow>(true);
	}

	/// <summary>
	/// Clears focus, player empire and state first. It then hides at most ten modals, always the
	/// current top one, so a modal that stays visible cannot loop forever. GameReady is already
	/// false here, so UpdateGameWindowsVisibility hides every game window before the curtain is
	/// shown again.
	/// </summary>
	protected void OnGameReleasing_IGuiGamePanelService()
	{
		FocusedPlanet = null;
		FocusedGameNode = null;
		PlayerEmpire = null;
		CurrentGameClientStateType = null;
		EndTurnService = null;
		int hideAttemptsLeft = 10;
		while (hideAttemptsLeft > 0 && IsAnyModalVisible && (bool)ModalOnTop)
		{
			hideAttemptsLeft--;
			HideWindow(ModalOnTop, true);
		}
		if (IsAnyScreenVisible)
		{
			HideWindow(VisibleScreen, true);
		}
		if (IsInScanView)
		{
			ToggleScanView();
		}
		UpdateGameWindowsVisibility();
		ShowWindow<BlackCurtainWindow>(true);
	}

	/// <summary>
	/// The flag is cleared before Refresh, so a change raised during Refresh sets it again and is
	/// handled on the next frame.
	/// </summary>
	protected void Update_IGuiGamePanelService()
	{
		if (Dirty)
		{
			Dirty = false;
			Refresh();
		}
	}

	/// <summary>
	/// Window visibility and focus are recomputed only in a ready game, while Chroma bindings are
	/// refreshed in every state, including menus.
	/// </summary>
	private void Refresh()
	{
		if (GameReady)
		{
			UpdateCurrentVariables();
			UpdateGameWindowsVisibility();
		}
		UpdateChromaBindings();
	}

	/// <summary>
	/// Focuses the planet of a planet-based view level and clears the focus in any other level.
	/// </summary>
	private void UpdateCurrentVariables()
	{
		if (CurrentGalaxyViewLevel is IPlanetGalaxyViewLevel planetGalaxyViewLevel && planetGalaxyViewLevel.Planet != null)
		{
			FocusedPlanet = planetGalaxyViewLevel.Planet.Planet;
		}
		else
		{
			FocusedPlanet = null;
		}
	}

	private void UpdateGameWindowsVisibility()
	{
		// Normal view is computed once here and shared by most of the rules below.
		bool isInNormalView = IsInNormalView;
		SetGameWindowVisibility<GameOverlayWindow>(isInNormalView);
		SetGameWindowVisibility<SidePanelsWindow>(isInNormalView);
		SetGameWindowVisibility<EndTurnWindow>(isInNormalView);
		SetGameWindowVisibility<NotificationItemsWindow>(isInNormalView);
		SetGameWindowVisibility<PinnedQuestWindow>(isInNormalView && !IsAnyScreenVisible);
		SetGameWindowVisibility<FleetsScreen>(isInNormalView && !IsAnyScreenVisible && CurrentCursor is GalaxyGarrisonCursor);
		SetGameWindowVisibility<StarSystemScreen>(isInNormalView && !IsAnyScreenVisible && IsInAlignedView);
		SetGameWindowVisibility<PlanetScreen>(isInNormalView && !IsAnyScreenVisible && IsInPlanet);
		// Any open screen is closed when a battle, ground battle, discovery or planet-destruction
		// view takes over.
		if (IsAnyScreenVisible && (IsInBattle || IsInGroundBattle || IsInSystemDiscoveryView || IsInPlanetDestructionView))
		{
			HideWindow(VisibleScreen);
		}
		GameOverlayWindow window = GetWindow<GameOverlayWindow>(true);
		window.UpdateTopTitle(VisibleScreen);
		// The instruction line appears only with one of the four targeting cursors, in normal
		// view, with no screen open.
		window.UpdateUserInstructionVisibility((CurrentCursor is ProbeLaunchingCursor || CurrentCursor is TimeBubbleCursor || CurrentCursor is CoordinationRequestCursor || CurrentCursor is PirateMarkCursor) && isInNormalView && !IsAnyScreenVisible);
		// VisibleScreen is read only when a screen is visible, because the && stops at
		// IsAnyScreenVisible first.
		SetGameWindowVisibility<GameScreenBackgroundWindow>(isInNormalView && IsAnyScreenVisible && VisibleScreen.HasVideoBackground);
		SetGameWindowVisibility<ElectionModalWindow>(IsInElection);
		// Galaxy label windows share one condition (no screen, no scan view, no battle) and then
		// add the view-level test each needs.
		bool showGalaxyLabels = !IsAnyScreenVisible && !IsInScanView && !IsInBattle && !IsInGroundBattle;
		SetGameWindowVisibility<ConstellationLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<StarSystemLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<DockLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<FleetLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<ProbeLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<CoordinationRequestLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<HangarLabelsWindow>(showGalaxyLabels && IsInGalaxyView);
		SetGameWindowVisibility<PlanetLabelsWindow_SystemOrbital>(showGalaxyLabels && IsInGalaxyView && FocusedStarSystemNode != null);
		SetGameWindowVisibility<PlanetLabelsWindow_SystemManagement>(showGalaxyLabels && IsInAlignedView && FocusedStarSystemNode != null);
		SetGameWindowVisibility<PlanetLabelsWindow_SystemDiscovery>(IsInSystemDiscoveryView && !IsAnyScreenVisible);
		SetGameWindowVisibility<WreckedMothershipLabelWindow>(showGalaxyLabels && IsInGalaxyView && FocusedGameNode != null);
		// Scan overlays need scan view with no screen, election or ground battle, and each one is
		// shown only in its own view level.
		bool showScanOverlays = IsInScanView && !IsAnyScreenVisible && !IsInElection && !IsInGroundBattle;
		SetGameWindowVisibility<DiplomacyScanViewWindow>(showScanOverlays && IsInGalaxyView);
		SetGameWindowVisibility<TradeScanViewWindow>(showScanOverlays && IsInGalaxyView);
		SetGameWindowVisibility<EconomyScanViewWindow>(showScanOverlays && IsInGalaxyView);
		SetGameWindowVisibility<StarSystemOverviewScanViewWindow>(showScanOverlays && IsInGalaxyView);
		SetGameWindowVisibility<ScanNodeLabelsWindow>(showScanOverlays && IsInGalaxyView);
		SetGameWindowVisibility<StarSystemManagementScanViewWindow>(showScanOverlays && IsInAlignedView);
		SetGameWindowVisibility<PlanetScanViewWindow>(showScanOverlays && IsInPlanet);
		SetGameWindowVisibility<BattleScanViewWindow>(showScanOverlays && IsInBattle);
		SetGameWindowVisibility<AnimatedLoadingIconWindow>(IsSaving);
		bool visible = true;
		SetGameWindowVisibility<InGameChatWindow>(visible);
		// Notifications may pop up only outside scan, discovery and destruction views, when not
		// blocked, and during Turn_Main or Turn_Finished.
		if (Services.GetService<IGuiNotificationService>() is IGuiNotificationService guiNotificationService)
		{
			guiNotificationService.CanShowNotifications = !IsInScanView && !IsInSystemDiscoveryView && !IsInPlanetDestructionView && !forceDisableNotificationAutoPopup && (CurrentGameClientStateType == typeof(GameClientState_Turn_Main) || CurrentGameClientStateType == typeof(GameClientState_Turn_Finished));
		}
		// The tutorial window gets a go or no-go here and decides its own visibility from the
		// other windows.
		bool canShowTutorial = !IsInIntroduction && !IsInLoadingWindow && !IsInSystemDiscoveryView && !GetWindow<GameMenuModalWindow>(true).Shown && !IsInPlanetDestructionView;
		GetWindow<TutorialWindow>(true).UpdateVisibilityAccordingToOtherWindows(this, canShowTutorial);
	}

	/// <summary>
	/// Visibility is forced off when the game is not ready. Showing happens only if the window is
	/// not already shown, while hiding is requested every time; a missing window only logs a
	/// warning.
	/// </summary>
	private void SetGameWindowVisibility<T>(bool visible) where T : GuiWindow
	{
		visible = visible && GameReady;
		T window = GetWindow<T>(true);
		if (window == null)
		{
			Gui.LogWarning("Trying to change the visibility of a game window of type '{0}', which doesn't exist", typeof(T));
		}
		else if (visible)
		{
			if (!window.Shown)
			{
				Gui.GuiService.ShowWindow(window);
			}
		}
		else
		{
			Gui.GuiService.HideWindow(window);
		}
	}

	/// <summary>
	/// Recomputes VisibleScreen as the first shown screen in back-to-front order, moving tutorial
	/// keys around the update. When nothing covers the galaxy, the next unread notification is
	/// offered.
	/// </summary>
	private void UpdateGuiScreenVisibility()
	{
		RemoveTutorialKeysIFN();
		VisibleScreen = null;
		IsAnyScreenVisible = false;
		for (int i = 0; i < guiScreens.Count; i++)
		{
			if (guiScreens[i].Shown)
			{
				VisibleScreen = guiScreens[i];
				IsAnyScreenVisible = true;
				break;
			}
		}
		AddTutorialKeysIFN();
		bool starSystemScreenVisible = Gui.GuiService.GetWindow<StarSystemScreen>(true).Visible;
		bool fleetsScreenVisible = Gui.GuiService.GetWindow<FleetsScreen>(true).Visible;
		if (GameReady && !IsAnyScreenVisible && !starSystemScreenVisible && !fleetsScreenVisible)
		{
			Gui.GuiNotificationService.ShowNextUnreadGuiNotification();
		}
		Dirty = true;
	}

	/// <summary>
	/// Always paired with AddTutorialKeysIFN around a visibility change, so the view-level key is
	/// cleared before the assert in AddTutorialKeysIFN runs.
	/// </summary>
	private void RemoveTutorialKeysIFN()
	{
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		if (tutorialManagementService != null)
		{
			tutorialManagementService.RemoveKey("GalaxyView");
			if (!string.IsNullOrEmpty(galaxyViewLevelTutorialKey))
			{
				tutorialManagementService.RemoveKey(galaxyViewLevelTutorialKey);
				galaxyViewLevelTutorialKey = null;
			}
		}
	}

	/// <summary>
	/// Keys are added only when nothing covers the galaxy; the view-level key is the type name of
	/// the current GalaxyViewLevel.
	/// </summary>
	private void AddTutorialKeysIFN()
	{
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		if (tutorialManagementService != null && !IsAnyScreenVisible && !IsAnyModalVisible && !IsAnyNotificationVisible)
		{
			tutorialManagementService.AddKey("GalaxyView");
			if (CurrentGalaxyViewLevel != null)
			{
				Game.Assert(string.IsNullOrEmpty(galaxyViewLevelTutorialKey), "GalaxyViewLevel tutorial key already registered.");
				galaxyViewLevelTutorialKey = CurrentGalaxyViewLevel.GetType().ToString();
				tutorialManagementService.AddKey(galaxyViewLevelTutorialKey);
			}
		}
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		Dirty = true;
	}

	/// <summary>
	/// In the aligned view the star system screen is told directly instead of refreshing the whole
	/// GUI; the fleets screen is marked dirty in every case.
	/// </summary>
	private void OnFocusedStarSystemNodeChanged()
	{
		if (IsInAlignedView)
		{
			GetWindow<StarSystemScreen>(true).gameObject.SendMessageNullable("OnFocusedStarSystemNodeChanged", FocusedStarSystemNode, IsInAlignedView);
		}
		else
		{
			Dirty = true;
		}
		GetWindow<FleetsScreen>(true).Dirty = true;
	}

	/// <summary>
	/// In a planet view the planet screen is told directly; otherwise the GUI is marked dirty.
	/// </summary>
	private void OnFocusedPlanetChanged()
	{
		if (IsInPlanet)
		{
			GetWindow<PlanetScreen>(true).gameObject.SendMessageNullable("OnFocusedPlanetChanged", FocusedPlanet, IsInPlanet);
		}
		else
		{
			Dirty = true;
		}
	}

	private void OnTitleScanCb(GameObject obj = null)
	{
		ToggleScanView();
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		Dirty = true;
	}

	/// <summary>
	/// Stores the new mode before forwarding the event, so listeners that read IsInScanView see the
	/// new value.
	/// </summary>
	private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		IsInScanView = e.InScanViewMode;
		if (this.ScanViewSwitched != null)
		{
			this.ScanViewSwitched(this, e);
		}
		Dirty = true;
	}

	/// <summary>
	/// The state type is stored first, because the Chroma handler called next reads
	/// CurrentGameClientStateType rather than the event arguments.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		CurrentGameClientStateType = e.GameClientStateType;
		Dirty = true;
		EndTurnService_GameClientStateChange_ChromaService(sender, e);
	}

	private void DepartmentOfDomesticAffairs_OnElectionProcessingStateChange(object sender, ElectionProcessingStateChangeEventArgs e)
	{
		Dirty = true;
	}

	/// <summary>
	/// Scans every modal without stopping early, so ModalOnTop ends as the last shown modal in
	/// back-to-front order, the frontmost one.
	/// </summary>
	private void ModalWindow_VisibilityChanged(object sender, EventArgs e)
	{
		RemoveTutorialKeysIFN();
		IsAnyModalVisible = false;
		ModalOnTop = null;
		for (int i = 0; i < guiModalWindows.Count; i++)
		{
			if (guiModalWindows[i].Shown)
			{
				IsAnyModalVisible = true;
				ModalOnTop = guiModalWindows[i];
			}
		}
		Dirty = true;
		AddTutorialKeysIFN();
	}

	/// <summary>
	/// Any shown notification window sets the flag; tutorial keys are removed and re-added around
	/// the update.
	/// </summary>
	private void NotificationWindow_VisibilityChanged(object sender, EventArgs e)
	{
		RemoveTutorialKeysIFN();
		IsAnyNotificationVisible = false;
		for (int i = 0; i < notificationWindows.Count; i++)
		{
			if (notificationWindows[i].Shown)
			{
				IsAnyNotificationVisible = true;
				break;
			}
		}
		Dirty = true;
		AddTutorialKeysIFN();
	}

	/// <summary>
	/// Opening a screen while a cursor other than GalaxyCursor is active switches back to
	/// GalaxyCursor.
	/// </summary>
	private void GuiScreen_VisibilityChanged(object sender, EventArgs e)
	{
		UpdateGuiScreenVisibility();
		if (this.ScreenVisibilityChanged != null)
		{
			this.ScreenVisibilityChanged(this, new EventArgs());
		}
		if (IsAnyScreenVisible && CurrentCursor != null && CurrentCursor.GetType() != typeof(GalaxyCursor))
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			Gui.AssertNotNull(cursorService);
			cursorService.ChangeCursor(typeof(GalaxyCursor));
		}
	}

	private void StarSystemScreen_VisibilityChanged(object sender, EventArgs e)
	{
		UpdateGuiScreenVisibility();
	}

	private void FleetsScreen_VisibilityChanged(object sender, EventArgs e)
	{
		UpdateGuiScreenVisibility();
	}

	/// <summary>
	/// Same subscription handling as the other weak-reference properties, for
	/// ActivePlayerControllerChange.
	/// </summary>
	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> PlayerControllerRepository
	{
		get
		{
			return privatePlayerControllerRepository;
		}
		set
		{
			if (privatePlayerControllerRepository != null && privatePlayerControllerRepository.Target != null)
			{
				privatePlayerControllerRepository.Target.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
			}
			privatePlayerControllerRepository = value;
			if (privatePlayerControllerRepository != null && privatePlayerControllerRepository.Target != null)
			{
				privatePlayerControllerRepository.Target.ActivePlayerControllerChange += PlayerControllerRepository_ActivePlayerControllerChange;
			}
		}
	}

	/// <summary>
	/// Both enumerators walk the notifier list directly, so the repository must not be changed
	/// during enumeration.
	/// </summary>
	IEnumerator<GuiPlayerEmpireChangeNotifier> IEnumerable<GuiPlayerEmpireChangeNotifier>.GetEnumerator()
	{
		return guiPlayerEmpireNotifiers.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return guiPlayerEmpireNotifiers.GetEnumerator();
	}

	/// <summary>
	/// Registers the service first, then collects the notifier on the GUI root and the notifiers
	/// found by GetComponentsInChildren under it.
	/// </summary>
	public IEnumerator BindServices_IGuiPlayerEmpireChangeNotifierRepositoryService()
	{
		Services.AddService((IGuiPlayerEmpireChangeNotifierRepositoryService)this);
		GuiPlayerEmpireChangeNotifier component = Gui.GuiService.GuiRoot.GetComponent<GuiPlayerEmpireChangeNotifier>();
		if ((bool)component)
		{
			Register(component);
		}
		GuiPlayerEmpireChangeNotifier[] guiPlayerEmpireChangeNotifiers = Gui.GuiService.GuiRoot.GetComponentsInChildren<GuiPlayerEmpireChangeNotifier>();
		foreach (GuiPlayerEmpireChangeNotifier instance in guiPlayerEmpireChangeNotifiers)
		{
			Register(instance);
		}
		yield break;
	}

	/// <summary>
	/// Null or destroyed instances are ignored. A new notifier gets the active player's empire at
	/// once when the controller repository is already known.
	/// </summary>
	public void Register(GuiPlayerEmpireChangeNotifier instance)
	{
		if ((bool)instance)
		{
			guiPlayerEmpireNotifiers.Add(instance);
			if (PlayerControllerRepository != null && PlayerControllerRepository.Target != null && PlayerControllerRepository.Target.ActivePlayerController != null && PlayerControllerRepository.Target.ActivePlayerController.Empire is Empire playerEmpire)
			{
				instance.PlayerEmpire = playerEmpire;
			}
		}
	}

	public void Unregister(GuiPlayerEmpireChangeNotifier instance)
	{
		guiPlayerEmpireNotifiers.Remove(instance);
	}

	/// <summary>
	/// Runs first in OnGameCreated, so PlayerEmpire and every notifier are set before the panel and
	/// Chroma steps that read the player empire.
	/// </summary>
	protected IEnumerator OnGameCreated_IGuiPlayerEmpireChangeNotifierRepositoryService()
	{
		yield return Gui.WaitForServiceThenAssignWeakRef<IPlayerControllerRepositoryService>(delegate(Cyrotor.WeakReference<IPlayerControllerRepositoryService> serviceWeakRef)
		{
			PlayerControllerRepository = serviceWeakRef;
		});
		if (PlayerControllerRepository != null && PlayerControllerRepository.Target != null && PlayerControllerRepository.Target.ActivePlayerController != null)
		{
			PlayerEmpire = (PlayerControllerRepository.Target.ActivePlayerController.Empire as Empire);
			for (int i = 0; i < guiPlayerEmpireNotifiers.Count; i++)
			{
				guiPlayerEmpireNotifiers[i].PlayerEmpire = PlayerEmpire;
			}
		}
	}

	/// <summary>
	/// Notifiers lose their empire, and setting the repository to null removes the
	/// active-controller subscription.
	/// </summary>
	protected void OnGameReleasing_IGuiPlayerEmpireChangeNotifierRepositoryService()
	{
		for (int i = 0; i < guiPlayerEmpireNotifiers.Count; i++)
		{
			guiPlayerEmpireNotifiers[i].PlayerEmpire = null;
		}
		PlayerControllerRepository = null;
	}

	/// <summary>
	/// Keeps PlayerEmpire and every registered notifier on the empire of the newly active
	/// controller.
	/// </summary>
	private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		PlayerEmpire = (e.ActivePlayerController.Empire as Empire);
		for (int i = 0; i < guiPlayerEmpireNotifiers.Count; i++)
		{
			guiPlayerEmpireNotifiers[i].PlayerEmpire = PlayerEmpire;
		}
	}

	/// <summary>
	/// Persists any change. When the new text gives a different definition mode and an AgeManager
	/// exists, high definition is switched off, the mode (and custom factor in Custom mode) is
	/// changed, and high definition is switched on again to apply it.
	/// </summary>
	public string UserInterfaceSize
	{
		get
		{
			return userInterfaceSize;
		}
		set
		{
			if (userInterfaceSize != value)
			{
				userInterfaceSize = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.UserInterfaceSize, userInterfaceSize);
				AgeUtils.DefinitionMode definitionMode = ConvertDefinitionMode(userInterfaceSize);
				if (definitionMode != AgeUtils.CurrentDefinitionMode && base.AgeManager != null)
				{
					base.AgeManager.SwitchHighDefinition(false);
					AgeUtils.CurrentDefinitionMode = definitionMode;
					if (AgeUtils.CurrentDefinitionMode == AgeUtils.DefinitionMode.Custom)
					{
						AgeUtils.CustomDefinitionFactor = customInterfaceScale;
					}
					base.AgeManager.SwitchHighDefinition(true);
				}
			}
		}
	}

	/// <summary>
	/// Persists any change, but the scale is applied only when the current mode is Custom, with the
	/// same off-then-on switch.
	/// </summary>
	public float CustomInterfaceScale
	{
		get
		{
			return customInterfaceScale;
		}
		set
		{
			if (customInterfaceScale != value)
			{
				customInterfaceScale = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.CustomInterfaceSize, customInterfaceScale);
				if (base.AgeManager != null && AgeUtils.CurrentDefinitionMode == AgeUtils.DefinitionMode.Custom)
				{
					base.AgeManager.SwitchHighDefinition(false);
					AgeUtils.CustomDefinitionFactor = customInterfaceScale;
					base.AgeManager.SwitchHighDefinition(true);
				}
			}
		}
	}

	/// <summary>
	/// Persists the palette and rebuilds both the Unity and the Chroma empire colors.
	/// </summary>
	public string EmpireColorPalette
	{
		get
		{
			return empireColorPalette;
		}
		set
		{
			if (empireColorPalette != value)
			{
				empireColorPalette = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.EmpireColorPalette, empireColorPalette);
				RefreshEmpireColors();
			}
		}
	}

	/// <summary>
	/// This and the next two setters only persist a changed value; TooltipDelay reads
	/// TooltipDisplayDelay on demand.
	/// </summary>
	public float TooltipDisplayDelay
	{
		get
		{
			return tooltipDisplayDelay;
		}
		set
		{
			if (tooltipDisplayDelay != value)
			{
				tooltipDisplayDelay = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.TooltipDisplayDelay, tooltipDisplayDelay);
			}
		}
	}

	public override float TooltipDelay => TooltipDisplayDelay;

	public string TooltipDetail
	{
		get
		{
			return tooltipDetail;
		}
		set
		{
			if (tooltipDetail != value)
			{
				tooltipDetail = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.TooltipDetail, tooltipDetail);
			}
		}
	}

	public float ProgressiveTooltipDelay
	{
		get
		{
			return progressiveTooltipDelay;
		}
		set
		{
			if (progressiveTooltipDelay != value)
			{
				progressiveTooltipDelay = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.ProgressiveTooltipDelay, progressiveTooltipDelay);
			}
		}
	}

	/// <summary>
	/// Persists the value and updates the research key panel of an already created technology
	/// screen; GetWindow is called with false, and a missing window or panel is skipped.
	/// </summary>
	public bool DisplayResearchKey
	{
		get
		{
			return displayResearchKey;
		}
		set
		{
			if (displayResearchKey != value)
			{
				displayResearchKey = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.DisplayResearchKey, displayResearchKey);
				TechnologyScreen window = Gui.GuiService.GetWindow<TechnologyScreen>(false);
				if ((bool)window)
				{
					ResearchKeySidePanel researchKeySidePanel = window.ResearchKeySidePanel;
					if ((bool)researchKeySidePanel)
					{
						researchKeySidePanel.DisplayKeyToggle.State = displayResearchKey;
						researchKeySidePanel.SwitchKeyPanel(displayResearchKey);
					}
				}
			}
		}
	}

	/// <summary>
	/// Persists the value and reconfigures the frame expanders of an existing star system screen.
	/// </summary>
	public bool ExpandSystemPanels
	{
		get
		{
			return expandSystemPanels;
		}
		set
		{
			if (expandSystemPanels != value)
			{
				expandSystemPanels = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.ExpandSystemPanels, expandSystemPanels);
				StarSystemScreen window = Gui.GuiService.GetWindow<StarSystemScreen>(false);
				if ((bool)window)
				{
					window.SetupFrameExpanders(expandSystemPanels);
				}
			}
		}
	}

	/// <summary>
	/// Persists the value and reconfigures the frame expanders of an existing fleets screen.
	/// </summary>
	public bool ExpandFleetPanels
	{
		get
		{
			return expandFleetPanels;
		}
		set
		{
			if (expandFleetPanels != value)
			{
				expandFleetPanels = value;
				Cyrotor.Unity.Framework.Application.Registry.SetValue(Registers.ExpandFleetPanels, expandFleetPanels);
				FleetsScreen window = Gui.GuiService.GetWindow<FleetsScreen>(false);
				if ((bool)window)
				{
					window.SetupFrameExpanders(expandFleetPanels);
				}
			}
		}
	}

	/// <summary>
	/// The service is registered before any value is read.
	/// </summary>
	public IEnumerator BindServices_IGuiOptionsService()
	{
		Services.AddService((IGuiOptionsService)this);
		// The scale is stored under CustomInterfaceSize, which is not prefix plus the property
		// name, so the option loop below would not find it; it is read here, straight into the
		// field, before the loop runs.
		customInterfaceScale = Cyrotor.Unity.Framework.Application.Registry.GetValue(Registers.CustomInterfaceSize, customInterfaceScale);
		Option[] options = Option.GetOptions<IGuiOptionsService>(false);
		foreach (Option option in options)
		{
			// Each option is looked up as prefix plus property name, falling back to the option's
			// current value.
			object value = Cyrotor.Unity.Framework.Application.Registry.GetValue<object>((StaticString)((string)RegistryPathPrefix + option.PropertyName), option.Value);
			option.SetValue(value);
		}
		yield return null;
	}

	/// <summary>
	/// Reports OK only while the interface size is "Custom".
	/// </summary>
	protected virtual OptionTypeConstrainedResult CheckUserInterfaceSize()
	{
		if (UserInterfaceSize == "Custom")
		{
			return OptionTypeConstrainedResult.OK;
		}
		return OptionTypeConstrainedResult.KO;
	}

	/// <summary>
	/// Maps the stored interface size text to a definition mode; any text other than the four known
	/// names gives Adaptive.
	/// </summary>
	private AgeUtils.DefinitionMode ConvertDefinitionMode(string textualDefinition)
	{
		AgeUtils.DefinitionMode result = AgeUtils.DefinitionMode.Adaptive;
		if (userInterfaceSize == "Adaptive")
		{
			result = AgeUtils.DefinitionMode.Adaptive;
		}
		else if (userInterfaceSize == "Custom")
		{
			result = AgeUtils.DefinitionMode.Custom;
		}
		else if (userInterfaceSize == "Sd")
		{
			result = AgeUtils.DefinitionMode.Sd;
		}
		else if (userInterfaceSize == "Hd")
		{
			result = AgeUtils.DefinitionMode.Hd;
		}
		return result;
	}

	public DraggableItem ActiveDraggableItem { get; set; }

	public bool ModdingDisclaimerAcknowledged { get; set; }

	public List<UnityEngine.Color> EmpireColors { get; private set; }

	private StaticString CursorName { get; set; }

	/// <summary>
	/// Binds the base services, audio and input, and registers this object as input handler and
	/// IGuiService before the sub-services, whose own waits depend on that order. The runtime and
	/// video services are bound last, and the resolution handler runs once by hand to apply the
	/// current resolution.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		yield return BindService<IAudioService>();
		IInputService inputService = null;
		yield return BindService(delegate(IInputService service)
		{
			inputService = service;
		});
		inputService.RegisterInputHandler(this, 5u);
		Services.AddService((IGuiService)this);
		yield return BindServices_IGuiOptionsService();
		yield return BindServices_IGuiGamePanelService();
		yield return BindServices_IGuiPlayerEmpireChangeNotifierRepositoryService();
		yield return BindServices_IChromaService();
		SetLastError(0, "Waiting for service dependencies...");
		yield return BindService<IRuntimeService>(delegate(IRuntimeService service)
		{
			runtimeService = service;
		});
		runtimeService.RuntimeChange += RuntimeService_RuntimeChange;
		yield return BindService<IVideoOptionsService>(delegate(IVideoOptionsService service)
		{
			videoOptionsService = service;
		});
		videoOptionsService.ResolutionChange += VideoOptionsService_ResolutionChange;
		VideoOptionsService_ResolutionChange(this, new VideoResolutionChangeEventArgs(videoOptionsService.Resolution));
		Diagnostics.Log("Error message modal is disabled.");
	}

	/// <summary>
	/// The resource property database is set before base.Load. The window lists, Chroma state and
	/// root screens are built once the windows exist, and the definition mode and factor are set
	/// before high definition is switched on.
	/// </summary>
	public override IEnumerator Load()
	{
		Diagnostics.Progress.Clear();
		GuiSimulationProperty.ResourcePropertySetsDatabase = Databases.GetDatabase<GuiResourcePropertySet>(false);
		yield return base.Load();
		Load_IGuiGamePanelService();
		Load_IChromaService();
		FindRootAgeScreens();
		AgeUtils.CurrentDefinitionMode = ConvertDefinitionMode(UserInterfaceSize);
		AgeUtils.CustomDefinitionFactor = customInterfaceScale;
		base.AgeManager.SwitchHighDefinition(true);
		global::AgeManager.Instance.OnResolutionChanged();
		RefreshEmpireColors();
		base.AgeManager.OnLoadDynamicTexture += OnLoadDynamicTexture;
		Diagnostics.Progress.SetProgress(1f);
		Diagnostics.Progress.Clear();
	}

	/// <summary>
	/// Tears down roughly in reverse of Load: Chroma first, then window hooks, then module
	/// textures, then base.Unload, and the resource database is cleared last.
	/// </summary>
	public override void Unload()
	{
		Gui.StartProfiling("GuiManager.Unload()", true);
		EmpireColors = null;
		Unload_IChromaService();
		Unload_IGuiGamePanelService();
		AgeUtils.HighDefinition = false;
		base.AgeManager.OnLoadDynamicTexture -= OnLoadDynamicTexture;
		foreach (KeyValuePair<string, Texture2D> dynamicTexturesFromRuntimeModule in dynamicTexturesFromRuntimeModules)
		{
			base.AgeManager.UnregisterDynamicTexture(dynamicTexturesFromRuntimeModule.Key, false);
		}
		dynamicTexturesFromRuntimeModules.Clear();
		base.Unload();
		GuiSimulationProperty.ResourcePropertySetsDatabase = null;
		Gui.StopProfiling("GuiManager.Unload()");
	}

	public bool CanHandleInput()
	{
		return base.Loaded;
	}

	/// <summary>
	/// Handling order: ShowHideInterface and QuickLoad first, then the shown windows from front to
	/// back, then the localization debug key, and only in a ready game quick save, screen
	/// shortcuts, Exit and the debug commands; true means the action was consumed.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (!base.Loaded)
		{
			return false;
		}
		Session session = null;
		if (Services.GetService<ISessionService>() is ISessionService sessionService)
		{
			session = (sessionService.Session as Session);
		}
		if (inputAction == InputAction.ShowHideInterface)
		{
			displayInterfaceToggle = !displayInterfaceToggle;
			global::AgeManager.Instance.ShowGui = displayInterfaceToggle;
			return true;
		}
		if (inputAction == InputAction.QuickLoad)
		{
			StaticString failureFlag;
			if (Gui.CanLoad(out failureFlag))
			{
				// A non-zero session mode asks for confirmation in a message box before loading;
				// otherwise loading starts at once.
				if (session != null && session.SessionMode != 0)
				{
					Gui.GuiService.ShowMessage("%QuickLoadInMultiplayerConfirmation", MessageBoxType.IMPORTANT, delegate(object sender, MessageBoxResultEventArgs e)
					{
						if (e.Result == MessageBoxResult.Ok)
						{
							DoQuickLoadAction();
						}
					}, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
				}
				else
				{
					DoQuickLoadAction();
				}
			}
			else if (session != null)
			{
				Gui.GuiService.SendMessageToChat(Gui.Localize("%QuickLoadFailedTitle"));
			}
			return true;
		}
		// Walks from the front window back, so the topmost shown window that handles the action
		// wins.
		for (int windowIndex = guiWindowsFromBackToFront.Count - 1; windowIndex >= 0; windowIndex--)
		{
			if (guiWindowsFromBackToFront[windowIndex].Shown && guiWindowsFromBackToFront[windowIndex] is Cyrotor.Unity.Input.IInputHandler inputHandler && inputHandler.HandleInput(inputAction))
			{
				return true;
			}
		}
		if (Application.Version.Accessibility <= Cyrotor.Accessibility.Protected)
		{
			if (inputAction == InputAction.DebugUserAction)
			{
				return false;
			}
			if (inputAction == InputAction.DebugTestLocKey)
			{
				TestLocKeyDebugWindow window = Gui.GuiService.GetWindow<TestLocKeyDebugWindow>(true);
				// Clipboard text has line breaks and spaces removed before the key check; an
				// already shown window is hidden first so it is shown again with the new key.
				string clipboardLocKey = GUIUtility.systemCopyBuffer.Replace(Environment.NewLine, string.Empty).Replace(" ", string.Empty);
				if ((bool)window && Gui.IsLocalizationKey(clipboardLocKey))
				{
					window.LocKey = clipboardLocKey;
					if (window.Shown)
					{
						Gui.GuiService.HideWindow(window, true);
					}
					Gui.GuiService.ShowWindow(window, false);
				}
				return true;
			}
		}
		if (!GameReady)
		{
			return false;
		}
		if (inputAction == InputAction.QuickSave)
		{
			DoQuickSaveAction();
			return true;
		}
		// Screen shortcuts work only in normal view and toggle the control-banner entry whose name
		// is the action's text.
		if (IsInNormalView && (inputAction == InputAction.EmpireScreen || inputAction == InputAction.SenateScreen || inputAction == InputAction.EconomyScreen || inputAction == InputAction.TechnologyScreen || inputAction == InputAction.MilitaryScreen || inputAction == InputAction.NarrativeScreen || inputAction == InputAction.AcademyScreen || inputAction == InputAction.DiplomacyScreen))
		{
			Gui.GuiService.GetWindow<GameOverlayWindow>(true).ControlBanner.ToggleScreen(inputAction.ToString());
			if (Services.GetService<IPrismGameService>() is IPrismGameService prismGameService)
			{
				prismGameService.Notify(PrismDataType.InputAction, (string)inputAction, null);
			}
			return true;
		}
		// Exit first cancels an active targeting cursor. Otherwise it opens the game menu unless
		// in a ground battle, while the menu is animating, or during loading; if none of these
		// applies, the action falls through to the checks below.
		if (inputAction == InputAction.Exit)
		{
			if (CurrentCursor is ProbeLaunchingCursor)
			{
				((ProbeLaunchingCursor)CurrentCursor).SwitchToGalaxyCursor();
				return true;
			}
			if (CurrentCursor is CoordinationRequestCursor)
			{
				((CoordinationRequestCursor)CurrentCursor).SwitchToGalaxyCursor();
				return true;
			}
			if (CurrentCursor is TimeBubbleCursor)
			{
				Game.Assert(CursorService != null && CursorService.IsAlive);
				CursorService.Target.ChangeCursor(typeof(GalaxyCursor), CurrentCursor);
				return true;
			}
			if (CurrentCursor is PirateMarkCursor)
			{
				Game.Assert(CursorService != null && CursorService.IsAlive);
				CursorService.Target.ChangeCursor(typeof(GalaxyCursor), CurrentCursor);
				return true;
			}
			if (!IsInGroundBattle)
			{
				GameMenuModalWindow gameMenuWindow = GetWindow<GameMenuModalWindow>(true);
				if (!gameMenuWindow.Showing && !gameMenuWindow.Hiding && !IsInLoadingWindow)
				{
					ShowWindow(gameMenuWindow);
					return true;
				}
			}
		}
		// Debug commands are available in builds up to Protected, or when modding tools are
		// enabled.
		if (Application.Version.Accessibility <= Cyrotor.Accessibility.Protected || Application.Preferences.EnableModdingTools)
		{
			if (inputAction == InputAction.DebugGiveResources)
			{
				DoGiveResources();
				return true;
			}
			if (inputAction == InputAction.DebugRevealWholeGalaxy)
			{
				DoRevealWholeGalaxyAction();
				return true;
			}
			if (inputAction == InputAction.DebugRevealHomeSystems)
			{
				DoRevealHomeSystemsAction();
				return true;
			}
			if (inputAction == InputAction.DebugToggleFullControl)
			{
				DoToggleFullControl();
				return true;
			}
			if (inputAction == InputAction.DebugFavorOfTheEndless)
			{
				DoFavorOfTheEndless();
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire0)
			{
				DoSwitchToEmpireAction(0);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire1)
			{
				DoSwitchToEmpireAction(1);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire2)
			{
				DoSwitchToEmpireAction(2);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire3)
			{
				DoSwitchToEmpireAction(3);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire4)
			{
				DoSwitchToEmpireAction(4);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire5)
			{
				DoSwitchToEmpireAction(5);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire6)
			{
				DoSwitchToEmpireAction(6);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire7)
			{
				DoSwitchToEmpireAction(7);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire8)
			{
				DoSwitchToEmpireAction(8);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire9)
			{
				DoSwitchToEmpireAction(9);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire10)
			{
				DoSwitchToEmpireAction(10);
				return true;
			}
			if (inputAction == InputAction.DebugSwitchToEmpire11)
			{
				DoSwitchToEmpireAction(11);
				return true;
			}
			// Toggles high definition by hand, inverting the current value.
			if (inputAction == InputAction.DebugSwitchHighDefinition && base.AgeManager != null)
			{
				base.AgeManager.SwitchHighDefinition(!AgeUtils.HighDefinition);
				return true;
			}
			// Marks every window dirty so each redraws on its next update.
			if (inputAction == InputAction.DebugRefreshShownWindows)
			{
				for (int i = 0; i < guiWindowsFromBackToFront.Count; i++)
				{
					guiWindowsFromBackToFront[i].Dirty = true;
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns false only without an AgeManager or a cursor database. The name is recorded even
	/// when no GuiCursor entry or texture is found, so the same name is not looked up again, and
	/// the call still returns true.
	/// </summary>
	public bool ChangeMouseCursor(StaticString cursorName)
	{
		if (base.AgeManager == null)
		{
			return false;
		}
		if (CursorName != cursorName)
		{
			IDatabase<GuiCursor> database = Databases.GetDatabase<GuiCursor>(false);
			if (database != null)
			{
				if (database.TryGetValue(cursorName, out var value))
				{
					Texture2D texture2D = base.AgeManager.FindDynamicTexture(value.Image.Path, false, false);
					if ((bool)texture2D)
					{
						UnityEngine.Cursor.SetCursor(texture2D, (Vector2)value.HotSpot, CursorMode.Auto);
					}
				}
				else
				{
					Diagnostics.LogWarning("Unable to find GuiCursor of name {0}", cursorName);
				}
				CursorName = cursorName;
			}
			else
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The icon path for the given size is switched to a .ogv extension, for example
	/// "Movies/Intro.png" becomes "Movies/Intro.ogv" under the streaming assets folder. Only the
	/// first request for a path starts the download; every caller that passes an action gets its
	/// own waiting coroutine.
	/// </summary>
	public void LoadMovieTexture(Cyrotor.Unity.Gui.GuiElement guiElement, StaticString size, global::System.Action<Texture> action)
	{
		Gui.AssertNotNull(guiElement);
		if (StaticString.IsNullOrEmpty(size))
		{
			Gui.LogWarning("Empty texture size for GuiElement '{0}'", guiElement.Name);
			return;
		}
		string moviePath = guiElement.Icons[size];
		if (string.IsNullOrEmpty(moviePath))
		{
			Gui.LogWarning("Unknown texture size '{0}' for GuiElement '{1}'", size, guiElement.Name);
			return;
		}
		moviePath = System.IO.Path.ChangeExtension(moviePath, ".ogv");
		if (!backgroundMovieTextures.TryGetValue(moviePath, out var value))
		{
			string path = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, moviePath);
			string url = "file:///" + path;
			value = new BackgroundMovieTextureRequest
			{
				WWW = new WWW(url)
			};
			backgroundMovieTextures.Add(moviePath, value);
			StartCoroutine(LoadMovieTextureAsync(value));
		}
		if (action != null)
		{
			StartCoroutine(LoadMovieTextureAsync(value, action));
		}
	}

	/// <summary>
	/// Posts a system message with local scope, so it appears only on this client.
	/// </summary>
	public void SendMessageToChat(string message)
	{
		Cyrotor.WeakReference<IChatClientService> serviceWeakRef = Services.GetServiceWeakRef<IChatClientService>();
		ChatMessage chatMessage = new ChatMessage(message, ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);
		serviceWeakRef.Target.PostMessage(chatMessage);
	}

	/// <summary>
	/// The message box window is reused between calls, so every field, including a zero timeout and
	/// the handler, is overwritten before it is shown.
	/// </summary>
	public void ShowMessage(string message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle", string alternativeTitle = null)
	{
		MessageBoxWindow window = Gui.GuiService.GetWindow<MessageBoxWindow>(true);
		window.Title = title;
		window.Message = message;
		window.ValidateTitle = validateTitle;
		window.CancelTitle = cancelTitle;
		window.AlternativeTitle = alternativeTitle;
		window.Type = type;
		window.ActiveEventHandler = eventHandler;
		window.TimeoutDuration = 0;
		Gui.GuiService.ShowWindow(window);
	}

	/// <summary>
	/// Same as ShowMessage with a timeout; AlternativeTitle is not assigned here.
	/// </summary>
	public void ShowMessageWithTimeout(string message, MessageBoxType type, int timeoutDuration, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle")
	{
		MessageBoxWindow window = Gui.GuiService.GetWindow<MessageBoxWindow>(true);
		window.Title = title;
		window.Message = message;
		window.ValidateTitle = validateTitle;
		window.CancelTitle = cancelTitle;
		window.Type = type;
		window.ActiveEventHandler = eventHandler;
		window.TimeoutDuration = timeoutDuration;
		Gui.GuiService.ShowWindow(window);
	}

	public void ShowMessageNonBlocking(string message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle")
	{
		MessageBoxNonBlockingWindow window = Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(true);
		window.Title = title;
		window.Message = message;
		window.ValidateTitle = validateTitle;
		window.CancelTitle = cancelTitle;
		window.Type = type;
		window.ActiveEventHandler = eventHandler;
		window.TimeoutDuration = 0;
		Gui.GuiService.ShowWindow(window);
	}

	/// <summary>
	/// Fills the box as a warning with a single OK button. With delayed, the window is shown by the
	/// next Update instead of now.
	/// </summary>
	public void ShowErrorMessageWithG2GButton(string message, bool delayed = false)
	{
		MessageBoxWindow window = Gui.GuiService.GetWindow<MessageBoxWindow>(true);
		window.Title = "%ErrorModalWindowTitle";
		window.Message = message;
		window.ValidateTitle = "%MessageBoxOkTitle";
		window.CancelTitle = string.Empty;
		window.AlternativeTitle = string.Empty;
		window.Type = MessageBoxType.WARNINGWITHG2G;
		window.ActiveEventHandler = null;
		window.TimeoutDuration = 0;
		if (delayed)
		{
			displayMessageBoxWindowNextUpdate = true;
		}
		else
		{
			Gui.GuiService.ShowWindow(window);
		}
	}

	/// <summary>
	/// Configures the shared rename window with the callbacks that receive edits and the final
	/// name, then shows it.
	/// </summary>
	public void RequestNewName(string message, string originalName, int maxChars, RenameModalWindow.RenameInputChanged onInputChanged, RenameModalWindow.RenameInputValidated onInputValidated)
	{
		RenameModalWindow window = Gui.GuiService.GetWindow<RenameModalWindow>(true);
		window.Message = message;
		window.OriginalName = originalName;
		window.OnInputChanged = onInputChanged;
		window.OnInputValidated = onInputValidated;
		window.MaxChars = maxChars;
		Gui.GuiService.ShowWindow(window);
	}

	/// <summary>
	/// Shows the error window only when it exists and is not already visible, so the first error
	/// stays on screen while later ones are dropped.
	/// </summary>
	public void ShowError(string logFlags, string logMessage, string stackTrace, LogType logType)
	{
		ErrorModalWindow window = GetWindow<ErrorModalWindow>(false);
		if ((bool)window && !window.Visible)
		{
			ShowWindow(window);
			window.Message = "[" + logFlags + "] " + logMessage;
			window.StackTrace = stackTrace;
		}
	}

	public void ShowAllAgeScreensBehind(IAgeScreen screen)
	{
		SetAllAgeScreensVisibilityBehind(screen, visibility: true);
	}

	public void HideAllAgeScreensBehind(IAgeScreen screen)
	{
		SetAllAgeScreensVisibilityBehind(screen, visibility: false);
	}

	public void EnableAllAgeScreensBehind(IAgeScreen screen)
	{
		SetAllAgeScreensEnabilityBehind(screen, enability: true);
	}

	public void DisableAllAgeScreensBehind(IAgeScreen screen)
	{
		SetAllAgeScreensEnabilityBehind(screen, enability: false);
	}

	/// <summary>
	/// Hides every modal window in back-to-front order, instantly when asked.
	/// </summary>
	public void HideAllModalWindows(bool instant = false)
	{
		for (int i = 0; i < guiWindowsFromBackToFront.Count; i++)
		{
			if (guiWindowsFromBackToFront[i] is GuiModalWindow)
			{
				HideWindow(guiWindowsFromBackToFront[i], instant);
			}
		}
	}

	public void DoQuickSave()
	{
		DoQuickSaveAction();
	}

	public void DoQuickLoad()
	{
		DoQuickLoadAction();
	}

	/// <summary>
	/// The notifier repository runs first so the player empire is known; Chroma runs after the
	/// panel service so the end-turn service is bound. GameReady is set last, so refreshes before
	/// that point skip window visibility.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return OnGameCreated_IGuiPlayerEmpireChangeNotifierRepositoryService();
		yield return base.OnGameCreated();
		yield return OnGameCreated_IGuiGamePanelService();
		yield return OnGameCreated_IChromaService();
		lastShownMarkerIndexByQuest.Clear();
		GameReady = true;
	}

	/// <summary>
	/// GameReady is cleared first, so the releasing steps that refresh windows already treat the
	/// game as gone; the steps then run in roughly the reverse order of OnGameCreated.
	/// </summary>
	protected override void OnGameReleasing()
	{
		GameReady = false;
		OnGameReleasing_IChromaService();
		OnGameReleasing_IGuiGamePanelService();
		base.OnGameReleasing();
		OnGameReleasing_IGuiPlayerEmpireChangeNotifierRepositoryService();
	}

	/// <summary>
	/// Handles a pending refresh, then the deferred quick-save chat message, then a deferred
	/// message box, each flag cleared before acting on it.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		Update_IGuiGamePanelService();
		if (dirtySendQuickSaveMessageToChat)
		{
			dirtySendQuickSaveMessageToChat = false;
			Gui.GuiService.SendMessageToChat(Gui.Localize("%QuickSaveCompleteTitle"));
		}
		if (displayMessageBoxWindowNextUpdate)
		{
			displayMessageBoxWindowNextUpdate = false;
			Gui.GuiService.ShowWindow<MessageBoxWindow>(false);
		}
	}

	/// <summary>
	/// Only direct children are searched, in child order, which sets the front-to-back order used
	/// by the Set…Behind methods.
	/// </summary>
	protected virtual void FindRootAgeScreens()
	{
		List<AgeScreen> rootAgeScreens = new List<AgeScreen>();
		int childCount = base.transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			AgeScreen component = base.transform.GetChild(i).GetComponent<AgeScreen>();
			if ((bool)component)
			{
				rootAgeScreens.Add(component);
			}
		}
		ageScreens = rootAgeScreens.ToArray();
	}

	/// <summary>
	/// Applies visibility to the screens that come before the given screen and stops at it. If the
	/// screen is not in the list, an assert is raised and every screen gets the value.
	/// </summary>
	protected virtual void SetAllAgeScreensVisibilityBehind(IAgeScreen screen, bool visibility)
	{
		Gui.AssertNotNull(ageScreens);
		for (int i = 0; i < ageScreens.Length; i++)
		{
			if (ageScreens[i] == screen)
			{
				return;
			}
			ageScreens[i].Root.Visible = visibility;
		}
		Gui.Assert(false);
		SetAllAgeScreensVisibility(visibility);
	}

	protected virtual void SetAllAgeScreensVisibility(bool visibility)
	{
		Gui.AssertNotNull(ageScreens);
		for (int i = 0; i < ageScreens.Length; i++)
		{
			ageScreens[i].Root.Visible = visibility;
		}
	}

	/// <summary>
	/// Same walk as SetAllAgeScreensVisibilityBehind, setting Enable instead of Visible.
	/// </summary>
	protected virtual void SetAllAgeScreensEnabilityBehind(IAgeScreen screen, bool enability)
	{
		Gui.AssertNotNull(ageScreens);
		for (int i = 0; i < ageScreens.Length; i++)
		{
			if (ageScreens[i] == screen)
			{
				return;
			}
			ageScreens[i].Root.Enable = enability;
		}
		Gui.Assert(false);
		SetAllAgeScreensEnability(enability);
	}

	protected virtual void SetAllAgeScreensEnability(bool enability)
	{
		Gui.AssertNotNull(ageScreens);
		for (int i = 0; i < ageScreens.Length; i++)
		{
			ageScreens[i].Root.Enable = enability;
		}
	}

	/// <summary>
	/// The host writes a QuickSave file through the serialization service, while a client asks the
	/// server for the game with a download message. Either way the time is recorded and the method
	/// returns; any refusal (cannot save, too soon, no serialization service) ends with a failure
	/// message in chat.
	/// </summary>
	private void DoQuickSaveAction()
	{
		StaticString failureFlag;
		if (Gui.CanSave(out failureFlag) && Time.time - lastQuickSaveTime > DelayBetweenQuickSaves)
		{
			IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
			if (gameSerializationService != null)
			{
				Session session = Services.GetService<ISessionService>().Session as Session;
				if (session.IsHosting)
				{
					string quickSaveFilePath = gameSerializationService.BuildSaveFilePath("QuickSave", true);
					gameSerializationService.SaveGame("%QuickSaveFileName", quickSaveFilePath, GameSaveOptions.QuickSave, OnQuickSaveCompletion, OnQuickSaveException);
				}
				else
				{
					Cyrotor.Unity.Messaging.Message message = new GameClientDownloadGameMessage(GameClientDownloadGameMessage.SaveType.OnUserRequest, "%QuickSaveFileName");
                    session.GameClient.SendMessageToServer(ref message);
				}
				lastQuickSaveTime = Time.time;
				Diagnostics.Log(Diagnostics.Flags.None | Diagnostics.Flags.Game | Diagnostics.Flags.Important, "Quick save done.");
				return;
			}
		}
		Gui.GuiService.SendMessageToChat(Gui.Localize("%QuickSaveFailedTitle"));
	}

	/// <summary>
	/// Clears the saving flag and leaves the chat message to the next Update.
	/// </summary>
	private void OnQuickSaveCompletion(string filePath)
	{
		Gui.GuiGameWindowService.IsSaving = false;
		dirtySendQuickSaveMessageToChat = true;
	}

	/// <summary>
	/// Logs the exception, clears the saving flag, and shows the error box on the next Update, with
	/// the exception message after the localized description.
	/// </summary>
	private void OnQuickSaveException(Exception e)
	{
		Gui.LogError("An exception was raised when quick saving.");
		Gui.LogException(e);
		Gui.GuiGameWindowService.IsSaving = false;
		Gui.GuiService.ShowErrorMessageWithG2GButton(Gui.Localize("%WarningSaveTestFailedDescription") + "\n\n\n" + e.Message, delayed: true);
	}

	/// <summary>
	/// Refused while either load dialog is visible. When loading is allowed, scan view is left
	/// first and then the quick load starts; failure messages go to chat only when a session
	/// exists.
	/// </summary>
	private void DoQuickLoadAction()
	{
		Cyrotor.Unity.Gui.GuiWindow window = GetWindow((StaticString)"LoadSaveModalWindow");
		Cyrotor.Unity.Gui.GuiWindow outGameLoadWindow = GetWindow((StaticString)"OutGameLoadModalWindow");
		if ((window != null && window.Visible) || (outGameLoadWindow != null && outGameLoadWindow.Visible))
		{
			if (Services.GetService<ISessionService>() is ISessionService sessionService && sessionService.Session != null)
			{
				Gui.GuiService.SendMessageToChat(Gui.Localize("%QuickLoadFailedTitle"));
			}
			return;
		}
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		StaticString failureFlag;
		if (Gui.CanLoad(out failureFlag))
		{
			if (Gui.GuiGameWindowService.IsInScanView)
			{
				Gui.GuiGameWindowService.ToggleScanView();
			}
			gameSerializationService.QuickLoadGame();
		}
		else if (Services.GetService<ISessionService>() is ISessionService sessionService && sessionService.Session != null)
		{
			Gui.GuiService.SendMessageToChat(Gui.Localize("%QuickLoadFailedTitle"));
		}
	}

	/// <summary>
	/// Posts transfer orders through the player's client controller: 200000 money and empire
	/// points, 999 manpower, and 999 of every luxury and strategic resource in the database.
	/// </summary>
	private void DoGiveResources()
	{
		if (Services.GetService<IPlayerControllerRepositoryService>() != null)
		{
			Empire playerEmpire = Gui.PlayerEmpire;
			OrderTransferResource order = new OrderTransferResource(playerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, 200000f);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			order = new OrderTransferResource(playerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 200000f);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			order = new OrderTransferResource(playerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireManpower, 999f);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			ResourceDefinition[] luxuryAndStrategicResources = Cyrotor.Unity.Framework.Databases.GetDatabase<ResourceDefinition>(false).GetValues().Where(delegate(ResourceDefinition resource)
			{
				if (resource.ResourceType != ResourceDefinition.Type.Luxury)
				{
					return resource.ResourceType == ResourceDefinition.Type.Strategic;
				}
				return true;
			})
				.ToArray();
			foreach (ResourceDefinition resourceDefinition in luxuryAndStrategicResources)
			{
				order = new OrderTransferResource(playerEmpire.Index, resourceDefinition.Name, 999f);
				Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// Starts the reveal coroutine for the active player's empire cast to MajorEmpire.
	/// </summary>
	private void DoRevealWholeGalaxyAction()
	{
		if (Services.GetService<IPlayerControllerRepositoryService>() is IPlayerControllerRepositoryService playerControllerRepositoryService)
		{
			Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			StartCoroutine(_DebugExploration.RevealAll(playerEmpire as MajorEmpire));
		}
	}

	private void DoRevealHomeSystemsAction()
	{
		if (Services.GetService<IPlayerControllerRepositoryService>() is IPlayerControllerRepositoryService playerControllerRepositoryService)
		{
			Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			StartCoroutine(_DebugExploration.RevealHomeSystems(playerEmpire as MajorEmpire));
		}
	}

	/// <summary>
	/// Flips full control and, when a session exists, reports the new state in chat.
	/// </summary>
	private void DoToggleFullControl()
	{
		DebugFullControlEnabled = !DebugFullControlEnabled;
		if (Services.GetService<ISessionService>() is ISessionService sessionService && sessionService.Session != null)
		{
			Gui.GuiService.SendMessageToChat("Full control is now " + (Gui.GuiService.DebugFullControlEnabled ? "ON" : "OFF"));
		}
	}

	/// <summary>
	/// Chains the reveal, resource and technology debug actions and then waits one second of scaled
	/// game time before dismissing every notification.
	/// </summary>
	private void DoFavorOfTheEndless()
	{
		DoRevealWholeGalaxyAction();
		DoGiveResources();
		DoUnlockTechnology("TechnologyDefinitionEmpireDevelopment1");
		DoUnlockTechnology("TechnologyDefinitionEmpireDevelopment5");
		DoUnlockTechnology("TechnologyDefinitionEmpireDevelopment17");
		DoUnlockTechnology("TechnologyDefinitionEmpireDevelopment12");
		StartCoroutine(DelayedDismissAllNotificationsCoroutine());
	}

	private IEnumerator DelayedDismissAllNotificationsCoroutine()
	{
		yield return new WaitForSeconds(1f);
		if (Gui.GuiNotificationService != null)
		{
			Gui.GuiNotificationService.DismissAllGuiNotifications();
		}
	}

	/// <summary>
	/// Posts an unlock order for the named technology through the player empire's client
	/// controller; nothing is posted when the empire has no DepartmentOfScience.
	/// </summary>
	private void DoUnlockTechnology(string technologyName)
	{
		DepartmentOfScience departmentOfScience = PlayerEmpire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience != null)
		{
			Order order = new OrderUnlockTechnology(departmentOfScience.Empire.Index, technologyName, false);
			((Empire)departmentOfScience.Empire).PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Forces a refresh of the active player's empire and logs its name.
	/// </summary>
	private void DoRefreshCurrentEmpireAction()
	{
		if (Services.GetService<IPlayerControllerRepositoryService>() is IPlayerControllerRepositoryService playerControllerRepositoryService)
		{
			Cyrotor.Unity.Game.Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire;
			empire.Refresh(false);
			Gui.LogDebug("Refreshed {0}.", empire.Name);
		}
	}

	/// <summary>
	/// Finds the target by empire Index rather than by array position. The current empire becomes
	/// Headless and the target Graphical before the target's client controller is made active;
	/// PlayerEmpire and the notifiers follow through
	/// PlayerControllerRepository_ActivePlayerControllerChange when that event is raised.
	/// </summary>
	private void DoSwitchToEmpireAction(int empireIndex)
	{
		IGameService currentGameService = Services.GetService<IGameService>();
		Gui.Assert(currentGameService != null);
		if (currentGameService.Game is Game game && game.Empires != null)
		{
			MajorEmpire majorEmpire = (MajorEmpire)(object)Gui.PlayerEmpire;
			MajorEmpire targetEmpire = Array.Find(game.Empires, (Empire match) => match.Index == empireIndex) as MajorEmpire;
			if (targetEmpire != null && targetEmpire.PlayerControllers.Client != null && targetEmpire != null)
			{
				majorEmpire.Player.Type = PlayerType.Headless;
				targetEmpire.Player.Type = PlayerType.Graphical;
				IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				Gui.Assert(playerControllerRepositoryService != null);
				playerControllerRepositoryService.SetActivePlayerController(targetEmpire.PlayerControllers.Client);
			}
		}
	}

	/// <summary>
	/// Ignores messages until the GUI and its windows are loaded, and reacts only to errors,
	/// exceptions and asserts, turning backslashes in the stack trace into forward slashes.
	/// </summary>
	private void MessageLoggedEventHandler(Diagnostics.LogMessage message)
	{
		if (!base.Loaded || !base.GuiWindowsLoaded)
		{
			return;
		}
		switch (message.LogType)
		{
		case LogType.Error:
		case LogType.Exception:
		case LogType.Assert:
			// Error windows appear only in builds below Public.
			if (Application.Version.Accessibility < Cyrotor.Accessibility.Public)
			{
				ShowError(message.Flags.ToString(), message.Message, message.ComputeStackTrace().Replace('\\', '/'), message.LogType);
			}
			break;
		}
	}

	/// <summary>
	/// Polls the download each frame, logs an error or plays the movie in a loop once it is ready,
	/// and in every case sets WWW to null at the end, which also ends the wait in the other
	/// overload.
	/// </summary>
	private IEnumerator LoadMovieTextureAsync(BackgroundMovieTextureRequest backgroundMovieTextureRequest)
	{
		Gui.AssertNotNull(backgroundMovieTextureRequest);
		Gui.AssertNotNull(backgroundMovieTextureRequest.WWW);
		while (!backgroundMovieTextureRequest.WWW.isDone)
		{
			yield return null;
		}
		if (!string.IsNullOrEmpty(backgroundMovieTextureRequest.WWW.error))
		{
			Age.LogError("WWW has raised an error: " + backgroundMovieTextureRequest.WWW.error);
		}
		else if (backgroundMovieTextureRequest.WWW != null && backgroundMovieTextureRequest.WWW.movie != null)
		{
			backgroundMovieTextureRequest.MovieTexture = backgroundMovieTextureRequest.WWW.movie;
			while (!backgroundMovieTextureRequest.MovieTexture.isReadyToPlay)
			{
				yield return null;
			}
			backgroundMovieTextureRequest.MovieTexture.Play();
			backgroundMovieTextureRequest.MovieTexture.loop = true;
		}
		backgroundMovieTextureRequest.WWW = null;
	}

	/// <summary>
	/// Waits while a download is still pending, then calls the action only if a movie texture
	/// exists, so after a failed download the action is never called.
	/// </summary>
	private IEnumerator LoadMovieTextureAsync(BackgroundMovieTextureRequest backgroundMovieTextureRequest, global::System.Action<Texture> action)
	{
		Gui.AssertNotNull(backgroundMovieTextureRequest);
		if (backgroundMovieTextureRequest.MovieTexture == null)
		{
			Gui.AssertNotNull(backgroundMovieTextureRequest.WWW);
			while (backgroundMovieTextureRequest.WWW != null && !backgroundMovieTextureRequest.WWW.isDone)
			{
				yield return null;
			}
		}
		if (action != null && backgroundMovieTextureRequest.MovieTexture != null)
		{
			action(backgroundMovieTextureRequest.MovieTexture);
		}
	}

	/// <summary>
	/// Rebuilds the Unity color list in place in the order of the visible empire colors, then the
	/// Chroma list in the same way.
	/// </summary>
	private void RefreshEmpireColors()
	{
		if (EmpireColors == null)
		{
			EmpireColors = new List<UnityEngine.Color>();
		}
		else
		{
			EmpireColors.Clear();
		}
		foreach (UnityEngine.Color visibleEmpireColor in Gui.GetVisibleEmpireColors())
		{
			EmpireColors.Add(visibleEmpireColor);
		}
		RefreshEmpireChromaColors();
	}

	/// <summary>
	/// A module added to the runtime reloads the GUI in a coroutine with the GUI exception
	/// callback; a removed module unloads it.
	/// </summary>
	private void RuntimeService_RuntimeChange(object sender, RuntimeChangeEventArgs e)
	{
		if (e.Action == RuntimeChangeAction.Added)
		{
			Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, Load(), Gui.CoroutineExceptionCb);
		}
		else if (e.Action == RuntimeChangeAction.Removed)
		{
			Unload();
		}
	}

	/// <summary>
	/// In high definition the resolution change is applied between switching high definition off
	/// and on again; otherwise it is applied directly.
	/// </summary>
	private void VideoOptionsService_ResolutionChange(object sender, VideoResolutionChangeEventArgs e)
	{
		if (AgeUtils.HighDefinition)
		{
			base.AgeManager.SwitchHighDefinition(false);
			global::AgeManager.Instance.OnResolutionChanged();
			base.AgeManager.SwitchHighDefinition(true);
		}
		else
		{
			global::AgeManager.Instance.OnResolutionChanged();
		}
	}

	/// <summary>
	/// Returns a cached texture first. Otherwise it searches the runtime modules in order for a
	/// .png at the requested path and blocks, yielding the thread, until it is read; the first
	/// match is named after the upper-cased file name, cached and registered. For example
	/// "Icons/Foo.dds" looks for "Icons/Foo.png" in each module folder and yields a texture named
	/// "FOO".
	/// </summary>
	private bool OnLoadDynamicTexture(string path, out Texture2D texture)
	{
		if (dynamicTexturesFromRuntimeModules.TryGetValue(path, out texture))
		{
			return true;
		}
		for (int i = 0; i < runtimeService.Runtime.RuntimeModules.Count; i++)
		{
			RuntimeModule runtimeModule = runtimeService.Runtime.RuntimeModules[i];
			if (runtimeModule.ResourcesFolder == null)
			{
				continue;
			}
			string fullPath = System.IO.Path.Combine(runtimeModule.ResourcesFolder.FullName, path);
			string pngPath = System.IO.Path.ChangeExtension(fullPath, "png");
			if (!File.Exists(pngPath))
			{
				continue;
			}
			Uri uri = new Uri(pngPath);
			WWW wWW = new WWW(uri.AbsoluteUri);
			while (!wWW.isDone)
			{
				Thread.Sleep(0);
			}
			if ((bool)wWW.texture)
			{
				texture = wWW.texture;
				texture.name = System.IO.Path.GetFileNameWithoutExtension(path).ToUpper();
				dynamicTexturesFromRuntimeModules.Add(path, texture);
				base.AgeManager.RegisterDynamicTexture(texture);
				return true;
			}
		}
		texture = null;
		return false;
	}

	/// <summary>
	/// Full registry keys for the persisted options, each formed as RegistryPathPrefix plus a name,
	/// for example "UserOptions/GUI/UserInterfaceSize".
	/// </summary>
	public static class Registers
	{
		public static StaticString UserInterfaceSize = new StaticString((string)RegistryPathPrefix + "UserInterfaceSize");

		/// <summary>
		/// Its name differs from the CustomInterfaceScale property, which is why
		/// BindServices_IGuiOptionsService reads this key separately.
		/// </summary>
		public static StaticString CustomInterfaceSize = new StaticString((string)RegistryPathPrefix + "CustomInterfaceSize");

		public static StaticString EmpireColorPalette = new StaticString((string)RegistryPathPrefix + "EmpireColorPalette");

		public static StaticString TooltipDisplayDelay = new StaticString((string)RegistryPathPrefix + "TooltipDisplayDelay");

		public static StaticString TooltipDetail = new StaticString((string)RegistryPathPrefix + "TooltipDetail");

		public static StaticString ProgressiveTooltipDelay = new StaticString((string)RegistryPathPrefix + "ProgressiveTooltipDelay");

		public static StaticString DisplayResearchKey = new StaticString((string)RegistryPathPrefix + "DisplayResearchKey");

		public static StaticString ExpandSystemPanels = new StaticString((string)RegistryPathPrefix + "ExpandSystemPanels");

		public static StaticString ExpandFleetPanels = new StaticString((string)RegistryPathPrefix + "ExpandFleetPanels");
	}

	/// <summary>
	/// WWW is set while the movie downloads and cleared when the download ends; MovieTexture is set
	/// only after a download with no error that produced a movie.
	/// </summary>
	private class BackgroundMovieTextureRequest
	{
		public WWW WWW;

		public MovieTexture MovieTexture;
	}
}
