/*
 * Runs the end-turn HUD window: the end-turn button and its keyboard shortcut, the turn counter,
 * the circular countdown arcs for the common, overtime and last-player timers, the global game
 * timer, idle-fleet cycling, the multiplayer sync indicator, the ring of competitor slots and the
 * alliance request toggle. OnGameCreated waits for each game service in turn and assigns it
 * through a property setter that moves event subscriptions from the old service to the new one;
 * OnGameReleasing assigns null so the same setters unsubscribe. Most event handlers only set Dirty
 * rather than redrawing, while the end-turn timer handler stores the timer type, end time and
 * duration that the arc and out-of-time code read later. SpecificUpdate runs every frame while
 * shown and drives hover, the global timer text, the timer dots and the red out-of-time mode.
 */
using Cyrotor.Unity.Input;
using Cyrotor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndTurnWindow : GuiWindow, IInputHandler
{
	private const float DelayBeforeShowingPlayersListPanel = 1f;

	private const int CompetitorThresholdForPolarAngle = 8;

	private const float CompetitorCircularTablePolarStartAngleMin = 368f;

	private const float CompetitorCircularTablePolarStartAngleMax = 390f;

	private const float CompetitorCircularTablePolarSpacingMin = -13f;

	private const float CompetitorCircularTablePolarSpacingMax = -11f;

	public AgeControlButton EndTurnButton;

	public GuiTutorialDisablerTarget EndTurnDisabler;

	public AgeControlButton GameMenuButton;

	public AgeControlButton ApplyMovementsButton;

	public AgeControlButton NextIdleFleetButton;

	public AgeModifierSet NextIdleFleetBlinkingAnimation;

	public AgeControlButton DesyncButton;

	public AgeControlToggle RequestToggle;

	public AgePrimitiveImage ToggleIconCrossed;

	public AgePrimitiveLabel EndTurnTitle;

	public AgePrimitiveLabel TurnLabel;

	public AgePrimitiveLabel GlobalTimerLabel;

	public AgePrimitiveArc CommonTimerArc;

	public AgePrimitiveArc OvertimeTimerArc;

	public AgePrimitiveArc LastPlayerTimerArc;

	public AgePrimitiveImage CommonTimerDot;

	public AgePrimitiveImage OvertimeTimerDot;

	public AgePrimitiveImage LastPlayerTimerDot;

	public AgeTransform EndingTurnAnimation;

	public AgeTransform TurnEndedAnimation1;

	public AgeTransform TurnEndedAnimation2;

	public AgePrimitiveImage ChampagneCap;

	public AgePrimitiveImage FourTriangles;

	public AgePrimitiveLabel IdleFleetsCountLabel;

	public AgeTransform CompetitorsCircularTable;

	public Transform CompetitorOrbitalPrefab;

	public PlayersListPanel PlayersListPanel;

	public RequestsListPanel RequestsListPanel;

	public AgeTransform SyncGroup;

	public AgePrimitiveImage SyncIcon;

	public AgeTooltip SyncTooltip;

	private CoordinationRequestLabelsWindow coordinationRequestLabelsWindow;

	private FleetsScreen fleetsScreen;

	/// <summary>
	/// Idle fleets of PlayerEmpire, refilled by FleetsScreen.GetIdleFleets and sorted with
	/// idleFleetsComparer, so fleets on the same node sit next to each other when cycled.
	/// </summary>
	private List<Fleet> idleFleets = new List<Fleet>();

	private EndTurnWindow.IdleFleetsComparer idleFleetsComparer = new EndTurnWindow.IdleFleetsComparer();

	/// <summary>
	/// Index into idleFleets of the last fleet returned by GetNextIdleFleet. It is not reset when
	/// the list is refilled; GetNextIdleFleet wraps it to 0 once it runs past the end.
	/// </summary>
	private int nextIdleFleetId;

	private Session session;

	private LobbySlot playerLobbySlot;

	private GameClient gameClient;

	/// <summary>
	/// Read from the lobby's GlobalTimer setting in OnBeginShow; SpecificUpdate rewrites the global
	/// timer label only while this is set.
	/// </summary>
	private bool useGlobalTimer;

	/// <summary>
	/// Length in seconds of the timer named by currentTimerType, taken from the last
	/// EndTurnTimeChanged event.
	/// </summary>
	private double currentTimerDuration;

	/// <summary>
	/// Game.Time at which the current timer runs out; time left is always computed as this minus
	/// Game.Time.
	/// </summary>
	private double currentTimerEndTime;

	/// <summary>
	/// Copied from currentTimerDuration only while the timer type is None, so it keeps the common
	/// timer's length while an overtime or last-player timer runs. It is the full-circle reference
	/// when those arcs are scaled.
	/// </summary>
	private double commonTimerDuration;

	/// <summary>
	/// Set on entering the red out-of-time mode. It is also the loop condition of
	/// PlayCountdownBeeps, so clearing it stops the beeps within one second.
	/// </summary>
	private bool inOutOfTimeMode;

	/// <summary>
	/// None until the first EndTurnTimeChanged event; RefreshEndTurnTimer also resets it to None
	/// outside Turn_Main and Turn_Finished.
	/// </summary>
	private GameTimerType currentTimerType = GameTimerType.None;

	private Empire privatePlayerEmpire;

	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	private Cyrotor.WeakReference<ISynchronizationService> privateSynchronizationService;

	private Cyrotor.WeakReference<IPlayerRepositoryService> privatePlayerRepositoryService;

	private Cyrotor.WeakReference<IAIClientService> privateAIService;

	private Cyrotor.WeakReference<Cyrotor.Unity.Session.ISessionService> privateSessionService;

	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> privateEventService;

	private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

	private Cyrotor.WeakReference<IGuiGameWindowService> privateGuiGameWindowService;

	/// <summary>
	/// Normal tint of the common arc and its dot; the overtime arc uses blue and both switch to red
	/// in out-of-time mode.
	/// </summary>
	private static Color greenColor = Gui.ColorFrom255Based(82, 206, 143, 255);

	private static Color blueColor = Gui.ColorFrom255Based(52, 177, 255, 255);

	private static Color redColor = Gui.ColorFrom255Based(255, 97, 97, 255);

	private IAllianceRepositoryService privateAllianceRepositeryService;

	private ICoordinationRequestRepositoryService coordinationRequestRepositeryService;

	private ILayerService privateLayerService;

	/// <summary>
	/// Caches for the modifier items that animate arc angles and alpha, each filled on first use by
	/// the matching property below.
	/// </summary>
	private AgeModifierItem privateCommonTimerMaxAngleModifierItem;

	private AgeModifierItem privateOvertimeTimerMaxAngleModifierItem;

	private AgeModifierItem privateLastPlayerTimerMaxAngleModifierItem;

	private AgeModifierItem privateEndTurnTitleAlphaModifierItem;

	private AgeModifierItem privatePlayersListPanelAlphaModifierItem;

	/// <summary>
	/// Reused by Refresh to collect competitor slots whose unready icon is showing; cleared at the
	/// start of each pass.
	/// </summary>
	private List<CompetitorOrbitalSlot> unreadySlots = new List<CompetitorOrbitalSlot>();

	/// <summary>
	/// Player empire whose departments this window listens to. The setter detaches the three
	/// collection handlers from the old empire's departments and attaches them to the new one; each
	/// department is looked up and null-checked on its own. Setting the same empire again removes
	/// before adding, so handlers are never doubled.
	/// </summary>
	public Empire PlayerEmpire
	{
		get
		{
			return this.privatePlayerEmpire;
		}
		set
		{
			if (this.privatePlayerEmpire != null)
			{
				DepartmentOfLabour departmentOfLabour = this.privatePlayerEmpire.GetAgency<DepartmentOfLabour>();
				if (departmentOfLabour != null)
				{
					departmentOfLabour.EntityActionsChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfLabour_EntityActionsChanged);
				}
				DepartmentOfDefense departmentOfDefense = this.privatePlayerEmpire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.FleetsCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfDefense_FleetsCollectionChange);
				}
				DepartmentOfEducation departmentOfEducation = this.privatePlayerEmpire.GetAgency<DepartmentOfEducation>();
				if (departmentOfEducation != null)
				{
					departmentOfEducation.ActiveHeroesCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfEducation_ActiveHeroesCollectionChange);
				}
			}
			this.privatePlayerEmpire = value;
			if (this.privatePlayerEmpire != null)
			{
				DepartmentOfLabour departmentOfLabour = this.privatePlayerEmpire.GetAgency<DepartmentOfLabour>();
				if (departmentOfLabour != null)
				{
					departmentOfLabour.EntityActionsChanged += new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfLabour_EntityActionsChanged);
				}
				DepartmentOfDefense departmentOfDefense = this.privatePlayerEmpire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.FleetsCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfDefense_FleetsCollectionChange);
				}
				DepartmentOfEducation departmentOfEducation = this.privatePlayerEmpire.GetAgency<DepartmentOfEducation>();
				if (departmentOfEducation != null)
				{
					departmentOfEducation.ActiveHeroesCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfEducation_ActiveHeroesCollectionChange);
				}
			}
		}
	}

	/// <summary>
	/// Set false at Turn_Begin on the host and true on other clients;
	/// IAIService_CurrentStateChanged sets it true when the AI client reaches Sleeping.
	/// </summary>
	public bool AreAIsReady
	{
		get;
		set;
	}

	/// <summary>
	/// False when no alliance service is assigned. The lookup uses Gui.PlayerEmpire, not the
	/// PlayerEmpire property.
	/// </summary>
	public bool IsPlayerInAlliance
	{
		get
		{
			return this.AllianceRepositeryService != null && this.AllianceRepositeryService.FindAllianceOf(Gui.PlayerEmpire) != null;
		}
	}

	/// <summary>
	/// Mirrors RequestToggle.State and is pushed to the coordination request repository whenever it
	/// changes here.
	/// </summary>
	public bool CanSeeRequest
	{
		get;
		private set;
	}

	/// <summary>
	/// Looks up the MaxAngle modifier on the arc's AgeModifierSet on first access. When the lookup
	/// returns null the field stays null, so the lookup is tried again on the next access. The next
	/// four properties follow the same pattern for their own controls.
	/// </summary>
	private AgeModifierItem CommonTimerMaxAngleModifierItem
	{
		get
		{
			if (this.privateCommonTimerMaxAngleModifierItem == null)
			{
				this.privateCommonTimerMaxAngleModifierItem = this.CommonTimerArc.GetComponent<AgeModifierSet>().GetModifierItem("AgePrimitiveArc", "MaxAngle");
				Gui.AssertNotNull(this.privateCommonTimerMaxAngleModifierItem);
			}
			return this.privateCommonTimerMaxAngleModifierItem;
		}
	}

	private AgeModifierItem OvertimeTimerMaxAngleModifierItem
	{
		get
		{
			if (this.privateOvertimeTimerMaxAngleModifierItem == null)
			{
				this.privateOvertimeTimerMaxAngleModifierItem = this.OvertimeTimerArc.GetComponent<AgeModifierSet>().GetModifierItem("AgePrimitiveArc", "MaxAngle");
				Gui.AssertNotNull(this.privateOvertimeTimerMaxAngleModifierItem);
			}
			return this.privateOvertimeTimerMaxAngleModifierItem;
		}
	}

	private AgeModifierItem LastPlayerTimerMaxAngleModifierItem
	{
		get
		{
			if (this.privateLastPlayerTimerMaxAngleModifierItem == null)
			{
				this.privateLastPlayerTimerMaxAngleModifierItem = this.LastPlayerTimerArc.GetComponent<AgeModifierSet>().GetModifierItem("AgePrimitiveArc", "MaxAngle");
				Gui.AssertNotNull(this.privateLastPlayerTimerMaxAngleModifierItem);
			}
			return this.privateLastPlayerTimerMaxAngleModifierItem;
		}
	}

	private AgeModifierItem EndTurnTitleAlphaModifierItem
	{
		get
		{
			if (this.privateEndTurnTitleAlphaModifierItem == null)
			{
				this.privateEndTurnTitleAlphaModifierItem = this.EndTurnTitle.GetComponent<AgeModifierSet>().GetModifierItem("AgeTransform", "Alpha");
				Gui.AssertNotNull(this.privateEndTurnTitleAlphaModifierItem);
			}
			return this.privateEndTurnTitleAlphaModifierItem;
		}
	}

	private AgeModifierItem PlayersListPanelAlphaModifierItem
	{
		get
		{
			if (this.privatePlayersListPanelAlphaModifierItem == null)
			{
				this.privatePlayersListPanelAlphaModifierItem = this.PlayersListPanel.GetComponent<AgeModifierSet>().GetModifierItem("AgeTransform", "Alpha");
				Gui.AssertNotNull(this.privatePlayersListPanelAlphaModifierItem);
			}
			return this.privatePlayersListPanelAlphaModifierItem;
		}
	}

	/// <summary>
	/// Weak reference to the end-turn service. The setter unsubscribes both handlers from the old
	/// target if it is still alive, then subscribes them on the new one, so assigning null detaches
	/// this window. The other weak service properties below use the same swap pattern for their own
	/// events.
	/// </summary>
	public Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
				this.privateEndTurnService.Target.EndTurnTimeChanged -= new EventHandler<EndTurnTimeChangedEventArgs>(this.IEndTurnService_EndTurnTimeChanged);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.IEndTurnService_GameClientStateChange);
				this.privateEndTurnService.Target.EndTurnTimeChanged += new EventHandler<EndTurnTimeChangedEventArgs>(this.IEndTurnService_EndTurnTimeChanged);
			}
		}
	}

	public Cyrotor.WeakReference<ISynchronizationService> SynchronizationService
	{
		get
		{
			return this.privateSynchronizationService;
		}
		set
		{
			if (this.privateSynchronizationService != null && this.privateSynchronizationService.Target != null)
			{
				this.privateSynchronizationService.Target.SynchronizationStateChanged -= new EventHandler<SynchronizationStateChangedArgs>(this.ISynchronizationService_SynchronizationStateChanged);
			}
			this.privateSynchronizationService = value;
			if (this.privateSynchronizationService != null && this.privateSynchronizationService.Target != null)
			{
				this.privateSynchronizationService.Target.SynchronizationStateChanged += new EventHandler<SynchronizationStateChangedArgs>(this.ISynchronizationService_SynchronizationStateChanged);
			}
		}
	}

	public Cyrotor.WeakReference<IPlayerRepositoryService> PlayerRepositoryService
	{
		get
		{
			return this.privatePlayerRepositoryService;
		}
		set
		{
			if (this.privatePlayerRepositoryService != null && this.privatePlayerRepositoryService.Target != null)
			{
				this.privatePlayerRepositoryService.Target.OnChange -= new EventHandler<PlayerRepositoryChangeEventArgs>(this.IPlayerRepositoryService_OnChange);
			}
			this.privatePlayerRepositoryService = value;
			if (this.privatePlayerRepositoryService != null && this.privatePlayerRepositoryService.Target != null)
			{
				this.privatePlayerRepositoryService.Target.OnChange += new EventHandler<PlayerRepositoryChangeEventArgs>(this.IPlayerRepositoryService_OnChange);
			}
		}
	}

	public Cyrotor.WeakReference<IAIClientService> AIService
	{
		get
		{
			return this.privateAIService;
		}
		set
		{
			if (this.privateAIService != null && this.privateAIService.Target != null)
			{
				this.privateAIService.Target.CurrentClientStateChanged -= new EventHandler<AIClientStateChangedEventArgs>(this.IAIService_CurrentStateChanged);
			}
			this.privateAIService = value;
			if (this.privateAIService != null && this.privateAIService.Target != null)
			{
				this.privateAIService.Target.CurrentClientStateChanged += new EventHandler<AIClientStateChangedEventArgs>(this.IAIService_CurrentStateChanged);
			}
		}
	}

	public Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> EventService
	{
		get
		{
			return this.privateEventService;
		}
		set
		{
			if (this.privateEventService != null && this.privateEventService.Target != null)
			{
				this.privateEventService.Target.EventRaised -= new EventHandler<Cyrotor.Unity.Event.EventRaisedEventArgs>(this.EventService_EventRaised);
			}
			this.privateEventService = value;
			if (this.privateEventService != null && this.privateEventService.Target != null)
			{
				this.privateEventService.Target.EventRaised += new EventHandler<Cyrotor.Unity.Event.EventRaisedEventArgs>(this.EventService_EventRaised);
			}
		}
	}

	public Cyrotor.WeakReference<Cyrotor.Unity.Session.ISessionService> SessionService
	{
		get
		{
			return this.privateSessionService;
		}
		set
		{
			if (this.privateSessionService != null && this.privateSessionService.Target != null)
			{
				this.privateSessionService.Target.SessionChange -= new EventHandler<Cyrotor.Unity.Session.SessionChangeEventArgs>(this.SessionService_SessionChange);
			}
			this.privateSessionService = value;
			if (this.privateSessionService != null && this.privateSessionService.Target != null)
			{
				this.privateSessionService.Target.SessionChange += new EventHandler<Cyrotor.Unity.Session.SessionChangeEventArgs>(this.SessionService_SessionChange);
			}
		}
	}

	public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			if (this.privateEncounterRepositoryService != null && this.privateSessionService.Target != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= new EventHandler<EncounterRepositoryChangeEventArgs>(this.EncounterRepositoryService_EncounterRepositoryChange);
			}
			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null && this.privateSessionService.Target != null)
			{
				this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += new EventHandler<EncounterRepositoryChangeEventArgs>(this.EncounterRepositoryService_EncounterRepositoryChange);
			}
		}
	}

	public Cyrotor.WeakReference<IGuiGameWindowService> GuiGameWindowService
	{
		get
		{
			return this.privateGuiGameWindowService;
		}
		set
		{
			if (this.privateGuiGameWindowService != null && this.privateGuiGameWindowService.Target != null)
			{
				this.privateGuiGameWindowService.Target.SavingStatusChanged -= new EventHandler(this.IGuiGameWindowService_SavingStatusChanged);
				this.privateGuiGameWindowService.Target.ScreenVisibilityChanged -= new EventHandler(this.IGuiGameWindowService_ScreenVisibilityChanged);
			}
			this.privateGuiGameWindowService = value;
			if (this.privateGuiGameWindowService != null && this.privateGuiGameWindowService.Target != null)
			{
				this.privateGuiGameWindowService.Target.SavingStatusChanged += new EventHandler(this.IGuiGameWindowService_SavingStatusChanged);
				this.privateGuiGameWindowService.Target.ScreenVisibilityChanged += new EventHandler(this.IGuiGameWindowService_ScreenVisibilityChanged);
			}
		}
	}

	/// <summary>
	/// Held as a plain reference, unlike the weak service references; the setter swaps the alliance
	/// collection handler in the same way.
	/// </summary>
	public IAllianceRepositoryService AllianceRepositeryService
	{
		get
		{
			return this.privateAllianceRepositeryService;
		}
		set
		{
			if (this.privateAllianceRepositeryService != null)
			{
				this.privateAllianceRepositeryService.OnAllianceCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.IAllianceRepositoryService_OnAllianceCollectionChange);
			}
			this.privateAllianceRepositeryService = value;
			if (this.privateAllianceRepositeryService != null)
			{
				this.privateAllianceRepositeryService.OnAllianceCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.IAllianceRepositoryService_OnAllianceCollectionChange);
			}
		}
	}

	public ILayerService LayerService
	{
		get
		{
			return this.privateLayerService;
		}
		set
		{
			if (this.privateLayerService != null)
			{
				this.privateLayerService.LayerDescriptorChanged -= new EventHandler<LayerDescriptorChangedEventArgs>(this.PrivateLayerService_LayerDescriptorChanged);
			}
			this.privateLayerService = value;
			if (this.privateLayerService != null)
			{
				this.privateLayerService.LayerDescriptorChanged += new EventHandler<LayerDescriptorChangedEventArgs>(this.PrivateLayerService_LayerDescriptorChanged);
			}
		}
	}

	/// <summary>
	/// Collects failure reasons first. When the player is in no alliance the tooltip shows the
	/// formatted reason; otherwise it offers to show or hide requests according to CanSeeRequest.
	/// </summary>
	public string RequestToggleTooltipContent
	{
		get
		{
			List<FailureInfo> list = new List<FailureInfo>();
			if (!this.IsPlayerInAlliance)
			{
				FailureInfo.Add(FailureFlags.RequestEmpireNotInAnAlliance, list);
			}
			if (list.Count > 0)
			{
				return Gui.FormatFailureInfos(list);
			}
			return (!this.CanSeeRequest) ? Gui.Localize("%CoordinationToolsButtonRequestsShowTooltip") : Gui.Localize("%CoordinationToolsButtonRequestsHideTooltip");
		}
	}

	/// <summary>
	/// Handles only the EndTurn action. Returns true only when an end of turn was attempted, so a
	/// blocked shortcut returns false and other handlers can still see the input. The shortcut
	/// needs the window service to allow it, the tutorial disabler not to block the button, a live
	/// end-turn service, and that service's CanEndTurn.
	/// </summary>
	public bool HandleInput(Cyrotor.StaticString inputAction)
	{
		if (inputAction == InputAction.EndTurn)
		{
			if (Gui.GuiGameWindowService.CanEndTurnByShortcut && !this.EndTurnDisabler.IsTargetDisabled() && this.EndTurnService != null && this.EndTurnService.Target != null && this.EndTurnService.Target.CanEndTurn())
			{
				Cyrotor.Unity.View.ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
				Gui.AssertNotNull(cursorService);
				// Puts the galaxy cursor back before ending the turn, the same step OnEndTurnCb
				// takes for the button.
				if (cursorService != null && cursorService.CurrentCursor != null && cursorService.CurrentCursor.GetType() != typeof(GalaxyCursor))
				{
					cursorService.ChangeCursor(typeof(GalaxyCursor), new object[0]);
				}
				this.EndTurnService.Target.TryToEndTurn();
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// After the base load, caches the fleets screen and request labels window used by idle-fleet
	/// selection and request toggles. Pixel snapping is turned off for the three dots, which
	/// RefreshTimersDots moves along the arcs each frame.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(true);
		this.coordinationRequestLabelsWindow = Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
		this.CommonTimerDot.AgeTransform.PixelPerfect = false;
		this.OvertimeTimerDot.AgeTransform.PixelPerfect = false;
		this.LastPlayerTimerDot.AgeTransform.PixelPerfect = false;
		yield break;
	}

	protected override void Unload()
	{
		this.fleetsScreen = null;
		this.coordinationRequestLabelsWindow = null;
		base.Unload();
	}

	/// <summary>
	/// Services are awaited one after another. The end-turn and session services come first because
	/// the session, lobby slot and game client are read right after them.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate (Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			this.EndTurnService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<Cyrotor.Unity.Session.ISessionService>(delegate (Cyrotor.WeakReference<Cyrotor.Unity.Session.ISessionService> serviceWeakRef)
		{
			this.SessionService = serviceWeakRef;
		});
		this.session = (this.SessionService.Target.Session as Session);
		this.playerLobbySlot = Gui.GetPlayerLobbySlot(this.session);
		this.gameClient = (GameClient)this.session.GameClient;
		// The synchronization service is awaited only in multiplayer; in single-player
		// SynchronizationService stays unset.
		if (this.session.SessionMode != SessionMode.Single)
		{
			yield return Gui.WaitForServiceThenAssignWeakRef<ISynchronizationService>(delegate (Cyrotor.WeakReference<ISynchronizationService> serviceWeakRef)
			{
				this.SynchronizationService = serviceWeakRef;
			});
		}
		yield return Gui.WaitForServiceThenAssignWeakRef<IPlayerRepositoryService>(delegate (Cyrotor.WeakReference<IPlayerRepositoryService> serviceWeakRef)
		{
			this.PlayerRepositoryService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IAIClientService>(delegate (Cyrotor.WeakReference<IAIClientService> serviceWeakRef)
		{
			this.AIService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<Cyrotor.Unity.Event.IEventService>(delegate (Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> serviceWeakRef)
		{
			this.EventService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>(delegate (Cyrotor.WeakReference<IEncounterRepositoryService> serviceWeakRef)
		{
			this.EncounterRepositoryService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IGuiGameWindowService>(delegate (Cyrotor.WeakReference<IGuiGameWindowService> serviceWeakRef)
		{
			this.GuiGameWindowService = serviceWeakRef;
		});
		this.AllianceRepositeryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		this.LayerService = Cyrotor.Unity.Framework.Services.GetService<ILayerService>();
		this.coordinationRequestRepositeryService = Cyrotor.Unity.Framework.Services.GetService<ICoordinationRequestRepositoryService>();
		// Pushes the current toggle state, which OnGameReleasing leaves false, to the request
		// repository.
		this.coordinationRequestRepositeryService.SetRequestToggle(this.CanSeeRequest);
		this.SyncGroup.Visible = (this.session.SessionMode != SessionMode.Single);
		// The competitor ring and sync group appear only outside single-player sessions.
		this.CompetitorsCircularTable.Visible = (this.session != null && this.session.SessionMode != SessionMode.Single);
		if (this.CompetitorsCircularTable.Visible)
		{
			this.BindCompetitorOrbitalSlots();
		}
		// Raises the apply-movements and idle-fleet buttons by 16 pixels times the upscale factor
		// when the ring is shown, so they clear it; with no ring the offset is 0.
		this.ApplyMovementsButton.AgeTransform.PixelOffsetBottom = ((!this.CompetitorsCircularTable.Visible) ? 0f : (16f * AgeUtils.CurrentUpscaleFactor()));
		this.NextIdleFleetButton.AgeTransform.PixelOffsetBottom = this.ApplyMovementsButton.AgeTransform.PixelOffsetBottom;
		// Starts the sync indicator at Unset until the synchronization service reports a state.
		this.RefreshSyncState(SynchronizationState.Unset);
		this.CommonTimerArc.AgeTransform.Visible = false;
		this.OvertimeTimerArc.AgeTransform.Visible = false;
		this.LastPlayerTimerArc.AgeTransform.Visible = false;
		this.PlayersListPanel.OnGameCreated();
		// Both panels start hidden instantly and the request toggle starts off and disabled until
		// RefreshRequest finds an alliance.
		this.PlayersListPanel.Hide(true);
		this.RequestsListPanel.OnGameCreated();
		this.RequestsListPanel.Hide(true);
		this.RequestToggle.State = false;
		this.RequestToggle.Enable = false;
		// The OnRefresh callback is set only for a disabler not yet initialized, and registration
		// happens only once, so a second game does not register it twice.
		if (this.EndTurnDisabler != null)
		{
			if (!this.EndTurnDisabler.Initialized)
			{
				this.EndTurnDisabler.OnRefresh = new GuiTutorialDisablerTarget.OnRefreshAuto(this.EndTurnDisabler_OnRefresh);
			}
			if (!this.EndTurnDisabler.IsRegistered)
			{
				this.EndTurnDisabler.Register();
			}
		}
		yield break;
	}

	/// <summary>
	/// Tears down what OnGameCreated set up. Assigning null to each service property runs its
	/// setter, which removes this window's event handlers.
	/// </summary>
	protected override void OnGameReleasing()
	{
		if (this.EndTurnDisabler != null)
		{
			this.EndTurnDisabler.Unregister();
			this.EndTurnDisabler.OnRefresh = null;
		}
		this.RequestToggle.State = false;
		this.RequestToggle.Enable = false;
		this.CanSeeRequest = this.RequestToggle.State;
		this.PlayersListPanel.OnGameReleasing();
		this.RequestsListPanel.OnGameReleasing();
		this.SynchronizationService = null;
		this.EndTurnService = null;
		this.PlayerRepositoryService = null;
		this.GuiGameWindowService = null;
		this.EncounterRepositoryService = null;
		this.AIService = null;
		this.AllianceRepositeryService = null;
		this.coordinationRequestRepositeryService = null;
		this.gameClient = null;
		this.playerLobbySlot = null;
		this.session = null;
		this.SessionService = null;
		this.LayerService = null;
		this.useGlobalTimer = false;
		// Unbinds slots under the same condition OnGameCreated used to bind them; Visible still
		// holds the value from that game.
		if (this.CompetitorsCircularTable.Visible)
		{
			this.UnbindCompetitorOrbitalSlots();
		}
		this.Dirty = false;
		base.OnGameReleasing();
	}

	/// <summary>
	/// Marks the window dirty and redraws the arcs from the stored timer data; the global timer
	/// setting is read again on every show.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
		if (this.session != null)
		{
			this.RefreshEndTurnTimer();
			this.useGlobalTimer = this.session.GetLobbyData<bool>(LobbyData.GameSettings.GlobalTimer, false);
			this.GlobalTimerLabel.Visible = this.useGlobalTimer;
		}
	}

	/// <summary>
	/// Clearing the flag ends the beep coroutine's loop when the window is hidden.
	/// </summary>
	protected override void OnEndHide()
	{
		this.inOutOfTimeMode = false;
		base.OnEndHide();
	}

	/// <summary>
	/// Skipped entirely in the release and disconnected states.
	/// </summary>
	protected override void Refresh()
	{
		if (!this.IsStateTypeValid(Gui.GuiGameWindowService.CurrentGameClientStateType))
		{
			return;
		}
		base.Refresh();
		// With a disabler, the button's Enable is set inside EndTurnDisabler_OnRefresh; without
		// one it is set here.
		if (this.EndTurnDisabler != null)
		{
			this.EndTurnDisabler.Refresh();
		}
		else
		{
			this.EndTurnButton.AgeTransform.Enable = this.CanEndTurn();
		}
		this.UpdateApplyMovementsButton(this.CanEndTurn());
		// The service turn is shown plus one, so turn 0 is displayed as 1.
		this.TurnLabel.Text = "[currentTurn]" + (this.EndTurnService.Target.Turn + 1).ToString();
		this.TurnLabel.Visible = !Gui.GuiGameWindowService.IsSaving;
		this.RefreshEndTurnTimer();
		this.RefreshEndTurnLabel();
		this.RefreshRequest();
		// Refreshes every competitor slot, collects those showing the unready icon, and stops the
		// blinking on slots that are ready.
		if (this.CompetitorsCircularTable.Visible)
		{
			this.unreadySlots.Clear();
			foreach (CompetitorOrbitalSlot competitorOrbitalSlot in this.CompetitorsCircularTable.GetChildren<CompetitorOrbitalSlot>(true))
			{
				competitorOrbitalSlot.Refresh();
				if (competitorOrbitalSlot.UnreadyIcon.Visible)
				{
					this.unreadySlots.Add(competitorOrbitalSlot);
				}
				else if (competitorOrbitalSlot.BlinkingModifierSet.ModifiersRunning)
				{
					competitorOrbitalSlot.BlinkingModifierSet.ResetModifiers(true, true);
				}
			}
			Type currentGameClientStateType = Gui.GuiGameWindowService.CurrentGameClientStateType;
			if (currentGameClientStateType == typeof(GameClientState_Turn_Main) || currentGameClientStateType == typeof(GameClientState_Turn_Finished))
			{
				// A slot is made to blink only when exactly one competitor is still unready during
				// Turn_Main or Turn_Finished.
				if (this.unreadySlots.Count == 1)
				{
					this.unreadySlots[0].BlinkingModifierSet.StartModifiers(true);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing while hidden.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (!base.Shown)
		{
			return;
		}
		// Hover is a circle test: the cursor counts as over the button when its distance to the
		// button centre is under half the button width, for example within 50 pixels of a
		// 100-pixel button.
		if ((AgeManager.Instance.Cursor - this.EndTurnButton.AgeTransform.GetGlobalPosition().center).magnitude < this.EndTurnButton.AgeTransform.Width * 0.5f)
		{
			// Inside the circle the players list fades in after a 1-second start delay; outside it
			// hides with no delay.
			this.PlayersListPanelAlphaModifierItem.StartDelay = 1f;
			this.PlayersListPanel.Show();
		}
		else
		{
			this.PlayersListPanelAlphaModifierItem.StartDelay = 0f;
			this.PlayersListPanel.Hide();
			this.PlayersListPanelAlphaModifierItem.CurrentTime--;
		}
		if (this.useGlobalTimer)
		{
			this.RefreshGlobalTimer();
		}
		this.RefreshTimersDots();
		this.RefreshOutOfTimeAnimations();
	}

	/// <summary>
	/// Only the session is read again; playerLobbySlot and gameClient keep the values taken in
	/// OnGameCreated.
	/// </summary>
	protected virtual void SessionService_SessionChange(object sender, Cyrotor.Unity.Session.SessionChangeEventArgs e)
	{
		this.session = (this.SessionService.Target.Session as Session);
	}

	/// <summary>
	/// Creates one slot per player from the prefab and binds each through
	/// RefreshCompetitorOrbitalSlot.
	/// </summary>
	private void BindCompetitorOrbitalSlots()
	{
		System.Collections.Generic.IList<Player> list = this.PlayerRepositoryService.Target.AsReadOnlyList();
		// Up to 8 players start at 368 degrees with steps of -13, so 8 slots run from 368 to 277.
		// More players start at 390 with steps of -11, so 12 slots run from 390 to 269.
		if (list.Count <= 8)
		{
			this.CompetitorsCircularTable.PolarStartAngle = 368f;
			this.CompetitorsCircularTable.PolarSpacing = -13f;
		}
		else
		{
			this.CompetitorsCircularTable.PolarStartAngle = 390f;
			this.CompetitorsCircularTable.PolarSpacing = -11f;
		}
		this.CompetitorsCircularTable.ReserveChildren(list.Count, this.CompetitorOrbitalPrefab, "Competitor");
		this.CompetitorsCircularTable.RefreshChildrenIList<Player>(list, new AgeTransform.RefreshTableItem<Player>(this.RefreshCompetitorOrbitalSlot));
		this.CompetitorsCircularTable.ResetAllModifiers(false, false, true);
	}

	private void UnbindCompetitorOrbitalSlots()
	{
		foreach (CompetitorOrbitalSlot competitorOrbitalSlot in this.CompetitorsCircularTable.GetChildren<CompetitorOrbitalSlot>(true))
		{
			competitorOrbitalSlot.Unbind();
		}
	}

	/// <summary>
	/// Binds the player to the slot; a child without a CompetitorOrbitalSlot component is left
	/// unbound.
	/// </summary>
	private void RefreshCompetitorOrbitalSlot(AgeTransform item, Player player, int index)
	{
		CompetitorOrbitalSlot component = item.GetComponent<CompetitorOrbitalSlot>();
		if (component != null)
		{
			component.Bind(player, this.CompetitorsCircularTable);
		}
	}

	/// <summary>
	/// Enabled only when the turn can end and DepartmentOfTransportation reports at least one
	/// movable fleet; PlayerEmpire is read only on that path.
	/// </summary>
	private void UpdateApplyMovementsButton(bool canEndTurn)
	{
		if (!canEndTurn)
		{
			this.ApplyMovementsButton.Enable = false;
		}
		else
		{
			DepartmentOfTransportation departmentOfTransportation = this.PlayerEmpire.GetAgency<DepartmentOfTransportation>();
			int numberOfMovableFleets = departmentOfTransportation.GetNumberOfMovableFleets();
			this.ApplyMovementsButton.Enable = (numberOfMovableFleets > 0);
		}
	}

	/// <summary>
	/// Does nothing until a player empire is set.
	/// </summary>
	private void UpdateIdleFleetsCollectionAndButton(Fleet fleetToSelect = null)
	{
		if (this.PlayerEmpire == null)
		{
			return;
		}
		FleetsScreen.GetIdleFleets(this.PlayerEmpire, ref this.idleFleets);
		this.idleFleets.Sort(this.idleFleetsComparer);
		bool hasIdleFleets = this.idleFleets.Count > 0;
		// Counts 0 to 9 are shown exactly; 10 or more read "9+".
		if (this.idleFleets.Count < 10)
		{
			this.IdleFleetsCountLabel.Text = this.idleFleets.Count.ToString();
		}
		else
		{
			this.IdleFleetsCountLabel.Text = "9+";
		}
		// The requested fleet is selected only if it is still idle after the list is rebuilt.
		if (fleetToSelect != null && this.idleFleets.Contains(fleetToSelect))
		{
			this.SelectIdleFleet(fleetToSelect);
		}
		this.IdleFleetsCountLabel.Visible = hasIdleFleets;
		this.NextIdleFleetButton.Enable = hasIdleFleets;
		// With no idle fleets both animations are reset; when fleets exist and the blink is not
		// running, both are started, so a running blink is not restarted.
		if (!hasIdleFleets)
		{
			this.NextIdleFleetBlinkingAnimation.ResetModifiers(false, true);
			this.IdleFleetsCountLabel.AgeModifierSet.ResetModifiers(false, true);
		}
		if (!this.NextIdleFleetBlinkingAnimation.ModifiersRunning && hasIdleFleets)
		{
			this.NextIdleFleetBlinkingAnimation.StartModifiers(true);
			this.IdleFleetsCountLabel.AgeModifierSet.StartModifiers(true);
		}
	}

	/// <summary>
	/// Redraws the three timer arcs from the stored timer type, end time and durations.
	/// </summary>
	private void RefreshEndTurnTimer()
	{
		if (this.session == null)
		{
			Gui.LogError("Could not find any session while refreshing the end turn timer.");
			return;
		}
		Type currentGameClientStateType = Gui.GuiGameWindowService.CurrentGameClientStateType;
		// Outside Turn_Main and Turn_Finished the timer type goes back to None and all three arcs
		// are paused and hidden. The next EndTurnTimeChanged therefore compares its type against
		// None.
		if (currentGameClientStateType != typeof(GameClientState_Turn_Main) && currentGameClientStateType != typeof(GameClientState_Turn_Finished))
		{
			this.currentTimerType = GameTimerType.None;
			this.LastPlayerTimerMaxAngleModifierItem.PauseAnimation();
			this.OvertimeTimerMaxAngleModifierItem.PauseAnimation();
			this.CommonTimerMaxAngleModifierItem.PauseAnimation();
			this.LastPlayerTimerArc.AgeTransform.Visible = false;
			this.OvertimeTimerArc.AgeTransform.Visible = false;
			this.CommonTimerArc.AgeTransform.Visible = false;
			return;
		}
		double timeLeft = this.currentTimerEndTime - Game.Time;
		// The last-player arc is a share of the common timer's length: with a 120-second common
		// timer and 30 seconds left it spans 90 degrees. If no common duration was recorded it
		// uses the full 360.
		this.LastPlayerTimerArc.AgeTransform.Visible = (this.currentTimerType == GameTimerType.LastPlayer && timeLeft > 0.0);
		if (this.LastPlayerTimerArc.AgeTransform.Visible)
		{
			float lastPlayerMaxAngle = 360f;
			if (this.commonTimerDuration > 0.0)
			{
				lastPlayerMaxAngle = 360f * (float)(timeLeft / this.commonTimerDuration);
			}
			this.RefreshTimerAnimation(this.LastPlayerTimerMaxAngleModifierItem, lastPlayerMaxAngle, 0f, (float)this.currentTimerDuration, (float)timeLeft, true);
		}
		// The overtime arc shows while the overtime timer runs with time left, or during the
		// common timer (type None) when the lobby has overtime mode and this slot still has
		// overtime banked.
		this.OvertimeTimerArc.AgeTransform.Visible = ((this.currentTimerType == GameTimerType.Overtime && timeLeft > 0.0) || (this.currentTimerType == GameTimerType.None && this.session.GetLobbyData<bool>(LobbyData.GameSettings.OvertimeMode, false) && this.playerLobbySlot.OvertimeGameTimer > 0.0));
		if (this.OvertimeTimerArc.AgeTransform.Visible)
		{
			if (currentGameClientStateType == typeof(GameClientState_Turn_Main))
			{
				// The overtime slice is the banked share of overtime plus common time: 30 seconds
				// of overtime against a 90-second common timer gives 360 × 30/120 = 90 degrees. It
				// is animated only while overtime is the running timer, and paused in
				// Turn_Finished.
				float overtimeMaxAngle = 360f * (float)(this.playerLobbySlot.OvertimeGameTimer / (this.playerLobbySlot.OvertimeGameTimer + this.commonTimerDuration));
				this.OvertimeTimerArc.MinAngle = 0f;
				this.OvertimeTimerArc.MaxAngle = overtimeMaxAngle;
				if (this.currentTimerType == GameTimerType.Overtime)
				{
					this.RefreshTimerAnimation(this.OvertimeTimerMaxAngleModifierItem, overtimeMaxAngle, 0f, (float)this.currentTimerDuration, (float)timeLeft, true);
				}
			}
			else if (currentGameClientStateType == typeof(GameClientState_Turn_Finished))
			{
				this.OvertimeTimerMaxAngleModifierItem.PauseAnimation();
			}
		}
		// The common arc shows only for type None with time left. It spans from the end of the
		// overtime slice, or 0 without one, to 360; with a 90-degree slice it covers 90 to 360 and
		// is animated toward 90.
		this.CommonTimerArc.AgeTransform.Visible = (this.currentTimerType == GameTimerType.None && timeLeft > 0.0);
		if (this.CommonTimerArc.AgeTransform.Visible)
		{
			float commonMinAngle = (!this.OvertimeTimerArc.AgeTransform.Visible) ? 0f : this.OvertimeTimerArc.MaxAngle;
			this.CommonTimerArc.MinAngle = commonMinAngle;
			this.CommonTimerArc.MaxAngle = 360f;
			this.RefreshTimerAnimation(this.CommonTimerMaxAngleModifierItem, 360f, commonMinAngle, (float)this.currentTimerDuration, (float)timeLeft, true);
		}
		this.RefreshTimersDots();
	}

	/// <summary>
	/// Value slot 0 is the minimum angle and slot 1 the maximum. When started, the animation plays
	/// in reverse and its current time is moved to timeLeft, so playback matches the remaining time
	/// instead of the full duration.
	/// </summary>
	private void RefreshTimerAnimation(AgeModifierItem timerMaxAngleModifierItem, float maxAngle, float minAngle, float duration, float timeLeft, bool startAnimation)
	{
		timerMaxAngleModifierItem.SetValue(0, minAngle);
		timerMaxAngleModifierItem.SetValue(1, maxAngle);
		timerMaxAngleModifierItem.Duration = duration;
		if (startAnimation)
		{
			timerMaxAngleModifierItem.StartAnimationReverse();
			timerMaxAngleModifierItem.CurrentTime = timeLeft;
		}
	}

	/// <summary>
	/// Picks the title and animations by client state: waiting in Turn_Finished, the main title in
	/// Turn_Main or GameLaunchedAndReady, and starting or ending titles in every other state.
	/// </summary>
	private void RefreshEndTurnLabel()
	{
		Type currentGameClientStateType = Gui.GuiGameWindowService.CurrentGameClientStateType;
		if (currentGameClientStateType == typeof(GameClientState_Turn_Finished))
		{
			this.EndTurnTitle.Text = "%EndTurnWaitingTitle";
			this.EndingTurnAnimation.Visible = false;
			this.EndingTurnAnimation.ResetAllModifiers(true, false, true);
			this.ChampagneCap.AgeTransform.ResetAllModifiers(true, false, true);
			this.FourTriangles.AgeTransform.ResetAllModifiers(true, false, true);
			// The waiting title's modifiers start only if not already running, so repeated
			// refreshes do not restart them.
			if (!this.EndTurnTitle.AgeTransform.ModifiersRunning)
			{
				this.EndTurnTitle.AgeTransform.StartAllModifiers(true, false);
			}
		}
		else if (currentGameClientStateType == typeof(GameClientState_Turn_Main) || currentGameClientStateType == typeof(GameClientState_GameLaunchedAndReady))
		{
			this.EndTurnTitle.Text = "%EndTurnMainTitle";
			this.EndingTurnAnimation.Visible = false;
			this.EndingTurnAnimation.ResetAllModifiers(true, false, true);
			this.ChampagneCap.AgeTransform.ResetAllModifiers(true, false, true);
			this.FourTriangles.AgeTransform.ResetAllModifiers(false, false, true);
			this.EndTurnTitle.AgeTransform.ResetAllModifiers(true, false, true);
		}
		else
		{
			// Turn_Begin restarts both turn-ended animations and plays a sound each time this runs
			// in that state.
			if (currentGameClientStateType == typeof(GameClientState_Turn_Begin))
			{
				this.TurnEndedAnimation1.ResetAllModifiers(true, false, true);
				this.TurnEndedAnimation1.StartAllModifiers(true, false);
				this.TurnEndedAnimation2.ResetAllModifiers(true, false, true);
				this.TurnEndedAnimation2.StartAllModifiers(true, false);
				Gui.PlaySound(2577026333u);
				this.EndTurnTitle.Text = "%EndTurnStartingTitle";
			}
			else
			{
				this.EndTurnTitle.Text = "%EndTurnEndingTitle";
			}
			// The ending animation is started only when it becomes visible, so later refreshes in
			// the same state do not restart it.
			if (!this.EndingTurnAnimation.Visible)
			{
				this.EndingTurnAnimation.Visible = true;
				this.EndingTurnAnimation.StartAllModifiers(true, false);
				this.ChampagneCap.AgeTransform.StartAllModifiers(true, false);
			}
			this.EndTurnTitle.AgeTransform.ResetAllModifiers(true, false, true);
		}
		this.EndTurnTitle.Visible = !Gui.GuiGameWindowService.IsSaving;
	}

	private void RefreshGlobalTimer()
	{
		if (this.gameClient == null)
		{
			Gui.LogError("Could not find any game client while refreshing the global timer.");
			return;
		}
		// Remaining time is clamped at 0. For 3725 seconds: hours 1, minutes 2, seconds 5, and the
		// hours format gets 1 and 2. 125 seconds uses the minutes format with 2, and 45 seconds
		// uses the seconds format.
		double remainingTime = System.Math.Max(this.gameClient.GlobalGameTimer.Duration - this.gameClient.GlobalGameTimer.ElapsedTime, 0.0);
		int hours = (int)(remainingTime / 3600.0);
		int minutes = (int)(remainingTime % 3600.0 / 60.0);
		int seconds = (int)(remainingTime % 60.0);
		if (hours > 0)
		{
			this.GlobalTimerLabel.Text = Gui.Localize("%GlobalTimerFormatWithHours", new object[]
			{
				hours,
				minutes
			});
		}
		else if (minutes > 0)
		{
			this.GlobalTimerLabel.Text = Gui.Localize("%GlobalTimerFormatWithMinutes", new object[]
			{
				minutes
			});
		}
		else
		{
			this.GlobalTimerLabel.Text = Gui.Localize("%GlobalTimerFormatWithSeconds", new object[]
			{
				seconds
			});
		}
		this.GlobalTimerLabel.Visible = !Gui.GuiGameWindowService.IsSaving;
	}

	/// <summary>
	/// Places each visible arc's dot at that arc's current MaxAngle, radius parameter 1.
	/// </summary>
	private void RefreshTimersDots()
	{
		if (this.CommonTimerArc.AgeTransform.Visible)
		{
			this.CommonTimerDot.AgeTransform.SetPolarCoordinates(this.CommonTimerArc.MaxAngle, 1f, false);
		}
		if (this.OvertimeTimerArc.AgeTransform.Visible)
		{
			this.OvertimeTimerDot.AgeTransform.SetPolarCoordinates(this.OvertimeTimerArc.MaxAngle, 1f, false);
		}
		if (this.LastPlayerTimerArc.AgeTransform.Visible)
		{
			this.LastPlayerTimerDot.AgeTransform.SetPolarCoordinates(this.LastPlayerTimerArc.MaxAngle, 1f, false);
		}
	}

	/// <summary>
	/// Plays one beep per second for as long as inOutOfTimeMode stays set; it is started once each
	/// time red mode is entered.
	/// </summary>
	protected virtual IEnumerator PlayCountdownBeeps()
	{
		while (this.inOutOfTimeMode)
		{
			Gui.PlaySound(502788058u);
			yield return Cyrotor.Coroutine.WaitForSeconds(1f);
		}
		yield break;
	}

	private void RefreshOutOfTimeAnimations()
	{
		Type currentGameClientStateType = Gui.GuiGameWindowService.CurrentGameClientStateType;
		// Leaving Turn_Main ends red mode once: arc and dot colours go back to green and blue, the
		// triangles take the champagne cap's tint, and the title alpha animation is reset.
		if (currentGameClientStateType != typeof(GameClientState_Turn_Main))
		{
			if (this.inOutOfTimeMode)
			{
				this.inOutOfTimeMode = false;
				this.CommonTimerArc.TintColor = EndTurnWindow.greenColor;
				this.CommonTimerDot.TintColor = EndTurnWindow.greenColor;
				this.OvertimeTimerArc.TintColor = EndTurnWindow.blueColor;
				this.OvertimeTimerDot.TintColor = EndTurnWindow.blueColor;
				this.FourTriangles.TintColor = this.ChampagneCap.TintColor;
				this.FourTriangles.AgeTransform.ResetAllModifiers(false, false, true);
				this.EndTurnTitleAlphaModifierItem.Reset(false);
			}
		}
		else
		{
			// Returns early while the timer type is None, so red mode is entered only during an
			// overtime or last-player timer.
			if (this.currentTimerType == GameTimerType.None)
			{
				return;
			}
			double timeLeft = this.currentTimerEndTime - Game.Time;
			if (this.CommonTimerArc.AgeTransform.Visible && this.OvertimeTimerArc.AgeTransform.Visible)
			{
				timeLeft += this.playerLobbySlot.OvertimeGameTimer;
			}
			// Red mode begins when the last-player arc is showing or under 10 seconds remain.
			// Nothing in this branch leaves it; that happens on a state change or in OnEndHide.
			if (this.LastPlayerTimerArc.AgeTransform.Visible || timeLeft < 10.0)
			{
				// The guard makes the tint change, animations and beep coroutine start only once
				// per entry.
				if (!this.inOutOfTimeMode)
				{
					this.inOutOfTimeMode = true;
					this.CommonTimerArc.TintColor = EndTurnWindow.redColor;
					this.CommonTimerDot.TintColor = EndTurnWindow.redColor;
					this.OvertimeTimerArc.TintColor = EndTurnWindow.redColor;
					this.OvertimeTimerDot.TintColor = EndTurnWindow.redColor;
					this.FourTriangles.TintColor = EndTurnWindow.redColor;
					this.FourTriangles.AgeTransform.StartAllModifiers(true, false);
					this.EndTurnTitleAlphaModifierItem.StartAnimation();
					Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayCountdownBeeps(), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
				}
			}
		}
	}

	private void RefreshSyncState(SynchronizationState state)
	{
		// The extended element key is "SyncStatus" followed by the state name, for example
		// SyncStatusUnset. When no element is found the tooltip gets fallback text and the icon
		// turns black.
		string key = "SyncStatus" + state.ToString();
		Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(key);
		if (extendedGuiElement != null)
		{
			this.SyncTooltip.Content = extendedGuiElement.Description;
			this.SyncIcon.TintColor = extendedGuiElement.Color;
		}
		else
		{
			this.SyncTooltip.Content = "Unknown multiplayer status";
			this.SyncIcon.TintColor = Color.black;
		}
		// The desync button is enabled only for the host, and only on a checksum mismatch.
		this.DesyncButton.Enable = (state == SynchronizationState.ChecksumMismatch && this.session != null && this.session.IsHosting);
	}

	/// <summary>
	/// Outside an alliance the toggle is disabled and turned off and the list toggles are disabled.
	/// The list toggles are re-enabled only when the labels window accepts the current layer, the
	/// player is in an alliance, and no screen is visible.
	/// </summary>
	private void RefreshRequest()
	{
		if (!this.IsPlayerInAlliance)
		{
			this.RequestToggle.Enable = false;
			this.RequestToggle.State = false;
			this.RequestsListPanel.ChangeEnableToggles(false);
		}
		else
		{
			this.RequestToggle.Enable = true;
		}
		if (this.coordinationRequestLabelsWindow != null && this.coordinationRequestLabelsWindow.CanShowRequestsDependingOnLayer(this.LayerService.LayerDescriptorCurrent) && this.IsPlayerInAlliance && !this.privateGuiGameWindowService.Target.IsAnyScreenVisible)
		{
			this.RequestsListPanel.ChangeEnableToggles(true);
		}
		// Copies the toggle state into CanSeeRequest and the repository; the crossed icon shows
		// whenever the toggle is disabled or off.
		this.CanSeeRequest = this.RequestToggle.State;
		this.coordinationRequestRepositeryService.SetRequestToggle(this.CanSeeRequest);
		this.ToggleIconCrossed.Visible = (!this.RequestToggle.Enable || !this.RequestToggle.State);
		this.RefreshToggleRequestTooltip();
		// Hides the requests panel if the player is no longer in an alliance while it is open.
		if (!this.IsPlayerInAlliance && this.RequestsListPanel.Shown)
		{
			this.RequestsListPanel.Hide();
		}
	}

	private void RefreshToggleRequestTooltip()
	{
		// Releases the old tooltip data before setting new content, then rebuilds the panel's own
		// toggle tooltips.
		this.RequestToggle.AgeTransform.AgeTooltip.ReleaseData();
		this.RequestToggle.AgeTransform.AgeTooltip.Content = this.RequestToggleTooltipContent;
		this.RequestsListPanel.BuildToggleTooltips();
	}

	/// <summary>
	/// End-turn button callback. It puts the galaxy cursor back and asks the service to end the
	/// turn; the button's Enable comes from CanEndTurn.
	/// </summary>
	private void OnEndTurnCb()
	{
		Cyrotor.Unity.View.ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
		Gui.AssertNotNull(cursorService);
		if (cursorService != null && cursorService.CurrentCursor != null && cursorService.CurrentCursor.GetType() != typeof(GalaxyCursor))
		{
			cursorService.ChangeCursor(typeof(GalaxyCursor), new object[0]);
		}
		if (this.EndTurnService != null && this.EndTurnService.Target != null)
		{
			this.EndTurnService.Target.TryToEndTurn();
		}
	}

	/// <summary>
	/// Asks for confirmation before the desync return; OnReturnToLobbyConfirmed handles the answer.
	/// </summary>
	private void OnDesyncStatusClickCb()
	{
		Gui.GuiService.ShowMessage("%ReturnToLobbyAfterDesyncDescription", MessageBoxType.INFORMATIVE, new MessageBoxResultEventArgs.EventHandler(this.OnReturnToLobbyConfirmed), "%ReturnToLobbyAfterDesyncTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnReturnToLobbyConfirmed(object sender, MessageBoxResultEventArgs e)
	{
		// On Ok, clears this player's Ready flag and writes Rematch as the game sync state in the
		// lobby data.
		if (e.Result == MessageBoxResult.Ok && this.session != null)
		{
			this.session.SetLobbyData(LobbyData.Ready, false);
			this.session.SetLobbyData(LobbyData.GameSyncState, SynchronizationState.Rematch.ToString());
		}
	}

	private void OnGameMenuCb(GameObject control)
	{
		Gui.GuiService.ShowWindow<GameMenuModalWindow>(false);
	}

	/// <summary>
	/// Shows or hides the requests panel by its current visibility. The toggle state is copied and
	/// pushed only when the sender carries both a toggle and a tooltip component.
	/// </summary>
	private void OnToggleRequestCb(GameObject obj)
	{
		if (this.RequestsListPanel.AgeTransform.Visible)
		{
			this.RequestsListPanel.Hide();
		}
		else
		{
			this.RequestsListPanel.Show();
		}
		if (obj != null && obj.GetComponent<AgeControlToggle>() != null && obj.GetComponent<AgeTooltip>() != null)
		{
			this.CanSeeRequest = this.RequestToggle.State;
			this.RefreshToggleRequestTooltip();
			this.coordinationRequestRepositeryService.SetRequestToggle(this.CanSeeRequest);
			this.ToggleIconCrossed.Visible = !this.CanSeeRequest;
		}
	}

	/// <summary>
	/// Posts an OrderMoveIdleFleets for the player empire through its client player controller.
	/// </summary>
	private void OnApplyMovementsCb(GameObject control)
	{
		Empire playerEmpire = Gui.PlayerEmpire;
		Order order = new OrderMoveIdleFleets(playerEmpire.Index);
		playerEmpire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnNextIdleFleetCb(GameObject control)
	{
		this.SelectIdleFleet(this.GetNextIdleFleet());
	}

	/// <summary>
	/// Returns null for an empty list. The index is incremented before use, so starting from 0 with
	/// 3 fleets the calls return indices 1, 2, 0, 1 and so on.
	/// </summary>
	private Fleet GetNextIdleFleet()
	{
		if (this.idleFleets.Count < 1)
		{
			return null;
		}
		this.nextIdleFleetId++;
		if (this.nextIdleFleetId >= this.idleFleets.Count)
		{
			this.nextIdleFleetId = 0;
		}
		return this.idleFleets[this.nextIdleFleetId];
	}

	/// <summary>
	/// If the fleet sits in a visible docking slot, the view moves to galaxy overview at that slot.
	/// The fleet is selected at once when the open fleets screen already holds it; otherwise a
	/// coroutine waits for the view change. Without a docking slot, the fleets screen selects it
	/// directly.
	/// </summary>
	private void SelectIdleFleet(Fleet nextIdleFleet)
	{
		if (nextIdleFleet != null)
		{
			IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IVisibleDockingSlotRepositoryService>();
			Gui.AssertNotNull(visibleDockingSlotRepositoryService);
			DockingSlotCursorTarget dockingSlotWithFleet = visibleDockingSlotRepositoryService.GetDockingSlotWithFleet(nextIdleFleet);
			if (dockingSlotWithFleet != null)
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(dockingSlotWithFleet.transform.position);
				if (this.fleetsScreen.Shown && this.fleetsScreen.Garrisons.Contains(nextIdleFleet))
				{
					this.fleetsScreen.SelectIdleFleet(nextIdleFleet);
				}
				else
				{
					Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.SelectFleetWhenViewReady(dockingSlotWithFleet, nextIdleFleet), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
				}
			}
			else
			{
				this.fleetsScreen.SelectIdleFleet(nextIdleFleet);
			}
		}
	}

	/// <summary>
	/// Polls once per frame until the galaxy view reaches the overview level, then selects the
	/// docking slot with the cursor and the fleet in the fleets screen.
	/// </summary>
	private IEnumerator SelectFleetWhenViewReady(DockingSlotCursorTarget dockingSlotCursorTarget, Fleet fleet)
	{
		IViewService viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
		Gui.AssertNotNull(viewService);
		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		while (!(galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview))
		{
			yield return null;
		}
		Cyrotor.Unity.View.ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
		Gui.AssertNotNull(cursorService);
		cursorService.Select(dockingSlotCursorTarget);
		this.fleetsScreen.SelectIdleFleet(fleet);
		yield break;
	}

	/// <summary>
	/// True only when a live end-turn service allows it, the player is not an eliminated major
	/// empire, and no save is in progress; false without a service.
	/// </summary>
	private bool CanEndTurn()
	{
		if (this.EndTurnService != null && this.EndTurnService.Target != null)
		{
			bool canEndTurn = this.EndTurnService.Target.CanEndTurn();
			MajorEmpire majorEmpire = Gui.PlayerEmpire as MajorEmpire;
			if (majorEmpire != null)
			{
				canEndTurn &= (!majorEmpire.HasBeenEliminated);
			}
			canEndTurn &= (!Gui.GuiGameWindowService.IsSaving);
			return canEndTurn;
		}
		return false;
	}

	/// <summary>
	/// The release and disconnected states are the only ones rejected; Refresh and the state-change
	/// handler skip their work in them.
	/// </summary>
	private bool IsStateTypeValid(Type type)
	{
		return type != typeof(GameClientState_Release) && type != typeof(GameClientState_DisconnectedFromServer);
	}

	/// <summary>
	/// Assigns the empire through the property, which rewires its department handlers, then
	/// rebuilds the idle-fleet list when the empire is set.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.PlayerEmpire = playerEmpire;
		if (this.PlayerEmpire != null)
		{
			this.Dirty = true;
			this.UpdateIdleFleetsCollectionAndButton(null);
		}
	}

	private void OnSwitchOtherEmpirePopupCb(GameObject control)
	{
		Gui.Log("OnSwitchOtherEmpirePopupCb");
	}

	/// <summary>
	/// When a sleep action is added to a fleet in the idle list, the next fleet in the list is
	/// chosen so cycling continues. With [A, B, C] and C put to sleep, the index is (2 + 1) % 3 =
	/// 0, giving A. A single-fleet list selects nothing.
	/// </summary>
	private void DepartmentOfLabour_EntityActionsChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
		Fleet fleetToSelect = null;
		if (e.Action == System.ComponentModel.CollectionChangeAction.Add && (e.Element is SleepFleetAction || e.Element is SleepForThisTurnFleetAction))
		{
			FleetAction fleetAction = e.Element as FleetAction;
			Game.AssertNotNull(fleetAction);
			Fleet fleet = fleetAction.Initiator as Fleet;
			for (int i = 0; i < this.idleFleets.Count; i++)
			{
				if (this.idleFleets[i] == fleet)
				{
					if (this.idleFleets.Count > 1)
					{
						int nextIndex = (i + 1) % this.idleFleets.Count;
						fleetToSelect = this.idleFleets[nextIndex];
					}
					break;
				}
			}
		}
		// The rebuilt list no longer holds the sleeping fleet; the chosen fleet is selected only
		// if it is still idle.
		this.UpdateIdleFleetsCollectionAndButton(fleetToSelect);
	}

	private void DepartmentOfDefense_FleetsCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
		this.UpdateIdleFleetsCollectionAndButton(null);
	}

	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Ignores the release and disconnected states.
	/// </summary>
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (this.IsStateTypeValid(e.GameClientStateType))
		{
			// At Turn_Begin the host marks AIs as not ready until the AI client reports Sleeping;
			// other clients treat them as ready at once.
			if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
			{
				if (this.session != null && this.session.IsHosting)
				{
					this.AreAIsReady = false;
				}
				else
				{
					this.AreAIsReady = true;
				}
			}
			if (this.PlayerEmpire != null)
			{
				this.Dirty = true;
				this.UpdateIdleFleetsCollectionAndButton(null);
			}
		}
	}

	/// <summary>
	/// Stores the new timer data. The common duration is updated only for type None, keeping it as
	/// the scale for the overtime and last-player arcs.
	/// </summary>
	private void IEndTurnService_EndTurnTimeChanged(object sender, EndTurnTimeChangedEventArgs e)
	{
		this.currentTimerDuration = e.Duration;
		this.currentTimerEndTime = e.EndTime;
		GameTimerType gameTimerType = this.currentTimerType;
		this.currentTimerType = e.TimerType;
		if (this.currentTimerType == GameTimerType.None)
		{
			this.commonTimerDuration = this.currentTimerDuration;
		}
		if (base.Shown)
		{
			this.RefreshEndTurnTimer();
			// Plays a sound only when the timer type actually changes to LastPlayer or Overtime
			// during Turn_Main while the window is shown.
			if (this.currentTimerType != gameTimerType && Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_Main))
			{
				if (this.currentTimerType == GameTimerType.LastPlayer)
				{
					Gui.PlaySound(2204954666u);
				}
				else if (this.currentTimerType == GameTimerType.Overtime)
				{
					Gui.PlaySound(3017889292u);
				}
			}
		}
	}

	private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		// Updates the sync icon, tooltip and desync button for the new state.
		this.RefreshSyncState(e.SyncState);
		if (e.SyncState == SynchronizationState.ChecksumMismatchCoolingOffPeriod)
		{
			throw new System.NotImplementedException(e.SyncState.ToString());
		}
	}

	private void IPlayerRepositoryService_OnChange(object sender, PlayerRepositoryChangeEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Sleeping is the state that marks the AIs ready; DirtyFromAI is set on every AI state change.
	/// </summary>
	private void IAIService_CurrentStateChanged(object sender, AIClientStateChangedEventArgs e)
	{
		if (e.NewState == AIClientState.Sleeping)
		{
			this.AreAIsReady = true;
		}
		base.DirtyFromAI = true;
	}

	private void EventService_EventRaised(object sender, Cyrotor.Unity.Event.EventRaisedEventArgs e)
	{
		// Only non-discreet garrison changes of this window's player empire rebuild the idle-fleet
		// list; any battle setup only marks the window dirty.
		EventGarrisonCompositionChanged eventGarrisonCompositionChanged = e.RaisedEvent as EventGarrisonCompositionChanged;
		if (eventGarrisonCompositionChanged != null && eventGarrisonCompositionChanged.Empire == this.PlayerEmpire && !eventGarrisonCompositionChanged.Discreet)
		{
			this.Dirty = true;
			this.UpdateIdleFleetsCollectionAndButton(null);
		}
		EventBattleSetup eventBattleSetup = e.RaisedEvent as EventBattleSetup;
		if (eventBattleSetup != null)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Reports the end-turn button as the disabler's target with no tooltip, and sets the button's
	/// Enable from CanEndTurn; Refresh relies on this when a disabler exists.
	/// </summary>
	private void EndTurnDisabler_OnRefresh(out AgeTransform target, out AgeTooltip tooltip)
	{
		target = this.EndTurnButton.AgeTransform;
		tooltip = null;
		this.EndTurnButton.AgeTransform.Enable = this.CanEndTurn();
	}

	private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Marks dirty only while shown; OnBeginShow sets Dirty anyway when the window next appears.
	/// </summary>
	private void IGuiGameWindowService_SavingStatusChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// While any screen is visible the request list toggles are disabled and reset; otherwise they
	/// are enabled. The request toggle itself is re-enabled only for players in an alliance.
	/// </summary>
	private void IGuiGameWindowService_ScreenVisibilityChanged(object sender, EventArgs e)
	{
		if (this.privateGuiGameWindowService.Target.IsAnyScreenVisible)
		{
			this.RequestsListPanel.ChangeEnableToggles(false);
			this.RequestsListPanel.ResetToggles();
		}
		else
		{
			this.RequestsListPanel.ChangeEnableToggles(true);
		}
		if (this.IsPlayerInAlliance)
		{
			this.RequestToggle.Enable = true;
		}
		this.RefreshToggleRequestTooltip();
	}

	private void IAllianceRepositoryService_OnAllianceCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		// On a Refresh action while the toggle is off, if the player empire's GUID is the last
		// entry of the alliance's AllianceEmpiresGuids, the toggle is switched on and the requests
		// panel opened.
		if (e.Action == System.ComponentModel.CollectionChangeAction.Refresh && !this.RequestToggle.State)
		{
			Alliance alliance = e.Element as Alliance;
			if (alliance != null && alliance.EmpireCount > 0 && alliance.AllianceEmpiresGuids[alliance.EmpireCount - 1] == this.PlayerEmpire.GUID)
			{
				this.RequestToggle.State = true;
				this.CanSeeRequest = this.RequestToggle.State;
				this.RefreshToggleRequestTooltip();
				this.coordinationRequestRepositeryService.SetRequestToggle(this.CanSeeRequest);
				this.ToggleIconCrossed.Visible = !this.CanSeeRequest;
				this.RequestsListPanel.Show();
			}
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Sets the list toggles by whether the labels window accepts the target layer. RefreshRequest
	/// then runs, and it re-checks the current layer through LayerService.
	/// </summary>
	private void PrivateLayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		if (this.coordinationRequestLabelsWindow != null && !this.coordinationRequestLabelsWindow.CanShowRequestsDependingOnLayer(e.TargetLayerDescriptor))
		{
			this.RequestsListPanel.ChangeEnableToggles(false);
		}
		else
		{
			this.RequestsListPanel.ChangeEnableToggles(true);
		}
		this.RefreshRequest();
	}

	/// <summary>
	/// Orders fleets by node index, with GUID breaking ties. Fleets on nodes 5, 2 and 5 come out as
	/// the node-2 fleet first, then the two node-5 fleets by GUID.
	/// </summary>
	private class IdleFleetsComparer : IComparer<Fleet>
	{
		public int Compare(Fleet x, Fleet y)
		{
			if (x.NodePosition.NodeIndex == y.NodePosition.NodeIndex)
			{
				return x.GUID.CompareTo(y.GUID);
			}
			NodePosition nodePosition = x.NodePosition;
			return nodePosition.NodeIndex.CompareTo(y.NodePosition.NodeIndex);
		}
	}
}
