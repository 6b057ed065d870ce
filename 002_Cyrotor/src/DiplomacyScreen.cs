/*
 * Shows a radial diagram of every major empire around a center empire, which is the player's own
 * unless swap mode has picked another, and opens negotiations or recenters when a sector is
 * clicked. Showing the screen goes through OnPlayerEmpireChanged and ChangeCenterEmpire to fill
 * otherGuiEmpires, then Refresh sorts that list and lays out empire sectors, leader cards and
 * alliance-wide relation sectors in that order. Leader cards and relation sectors look up the
 * empire sectors through empireSectorByGuiEmpire, so the empire sectors must be bound first. Game
 * events only set Dirty. Hover changes set dirtyHoverStatus, which the UpdateHoverStatus coroutine
 * reads each frame to dim or highlight the matching widgets.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class DiplomacyScreen : GuiScreen, IGameplayLockedScreen, IAnimationDataProvider

{
	public AgePrimitiveImage BackgroundImage;

	public Transform EmpireSectorPrefab;

	public Transform RelationStateSectorPrefab;

	public Transform LeaderCardPrefab;

	public AgeScreen AgeScreen;

	public AgeTransform EmpireSectorsContainer;

	public AgeTransform RelationStateSectorsContainer;

	public AgeTransform LeaderCardsContainer;

	public AgeTransform HoverSector;

	public AgeModifierSet HoverSectorModifierSet;

	public AgeTransform CenterRingIconDummy;

	public Transform DiplomacyAllianceSidePanelPrefab;

	public AgeControlToggle SwapModeToggle;

	public AgePrimitiveLabel CenterEmpireTitle;

	public AgeTransform CenterEmpireHologramAgeTransform;

	public HologramPortaitDisplay CenterEmpireHologram;

	/// <summary>
	/// Arc width of each empire sector when there are at most seven other empires.
	/// </summary>
	public float DefaultSectorAngle;

	/// <summary>
	/// Used only with more than seven other empires: it sets the gap kept at each end of the ring
	/// before the remaining degrees are split evenly.
	/// </summary>
	public float DefaultStartAngle;

	private DiplomacyAllianceSidePanel diplomacyAllianceSidePanel;

	private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

	private Cyrotor.WeakReference<IDiplomaticContractRepositoryService> privateDiplomaticContractRepositoryService;

	private Cyrotor.WeakReference<IAllianceRepositoryService> privateAllianceRepositoryService;

	private Cyrotor.WeakReference<IDiplomaticWarRepositoryService> warRepositoryService;

	/// <summary>
	/// Computed once per Refresh. realStartAngle centers the whole fan of sectors on the ring.
	/// </summary>
	private float realSectorAngle;

	private float realStartAngle;

	private float currentSectorAngle;

	/// <summary>
	/// Running cursor that RefreshEmpireSector advances by one sector width per bound sector,
	/// starting from realStartAngle.
	/// </summary>
	private float currentStartAngle;

	private NegotiationModalWindow negotiationModalWindow;

	private GuiEmpire privateHoveredGuiEmpire;

	/// <summary>
	/// Set by HoveredGuiEmpire and Refresh, and cleared by UpdateHoverStatus once dimming has been
	/// reapplied.
	/// </summary>
	private bool dirtyHoverStatus;

	/// <summary>
	/// Major empires other than the center one, kept in the comparer's order after each Refresh.
	/// </summary>
	private List<GuiEmpire> otherGuiEmpires = new List<GuiEmpire>();

	/// <summary>
	/// Runs of consecutive entries of otherGuiEmpires that share a non-null alliance. Each run gets
	/// one relation sector.
	/// </summary>
	private List<List<GuiEmpire>> guiEmpiresGroups = new List<List<GuiEmpire>>();

	/// <summary>
	/// These three maps are rebuilt on every Refresh and cleared on hide and on game release.
	/// UpdateHoverStatus expects all three to hold every entry of otherGuiEmpires.
	/// </summary>
	private Dictionary<GuiEmpire, EmpireSector> empireSectorByGuiEmpire = new Dictionary<GuiEmpire, EmpireSector>();

	private Dictionary<GuiEmpire, RelationStateSector> relationSectorByGuiEmpire = new Dictionary<GuiEmpire, RelationStateSector>();

	private Dictionary<GuiEmpire, LeaderCard> leaderCardsByGuiEmpire = new Dictionary<GuiEmpire, LeaderCard>();

	private DiplomacyScreen.EmpireByStateComparer empireByStateComparer = new DiplomacyScreen.EmpireByStateComparer();

	private DiplomacyScreen.LeaderCardComparer leaderCardComparer = new DiplomacyScreen.LeaderCardComparer();

	/// <summary>
	/// Trigger handed by GetAnimationDatas to the portrait of the hovered empire's leader card.
	/// </summary>
	private AnimationData animationData = new AnimationData
	{
		Name = (StaticString)"Select",
		Type = AnimationEventType.Trigger
	};

	public static readonly string WarExhaustGuiElementName = "WarExhaust";

	public static readonly string PressureGuiElementName = "Pressure";

	public Empire PlayerEmpire { get; private set; }

	public GuiEmpire PlayerGuiEmpire { get; private set; }

	/// <summary>
	/// The setter moves the four event subscriptions from the old department to the new one.
	/// Assigning null therefore detaches the screen from the previous player's events.
	/// </summary>
	public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
	{
		get
		{
			return this.privateDepartmentOfForeignAffairs;
		}
		private set
		{
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
				this.privateDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged -= this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
				this.privateDepartmentOfForeignAffairs.OnPressureReset -= this.DepartmentOfForeignAffairs_OnPressureReset;
				this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged -= this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
			}
			this.privateDepartmentOfForeignAffairs = value;
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
				this.privateDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged += this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
				this.privateDepartmentOfForeignAffairs.OnPressureReset += this.DepartmentOfForeignAffairs_OnPressureReset;
				this.privateDepartmentOfForeignAffairs.FactionPactCollectionChanged += this.DepartmentOfForeignAffairs_FactionPactCollectionChanged;
			}
		}
	}

	/// <summary>
	/// The screen becomes reachable once the player's department reports meeting at least one major
	/// empire.
	/// </summary>
	public bool IsAccessible
	{
		get
		{
			return this.DepartmentOfForeignAffairs.HasMetAnyMajorEmpire;
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoEmpireMet);
		}
	}

	public GuiEmpire CenterGuiEmpire { get; set; }

	/// <summary>
	/// The setter marks the hover state dirty even when the value is unchanged, so hovering the
	/// same empire again still triggers a dimming pass.
	/// </summary>
	public GuiEmpire HoveredGuiEmpire
	{
		get
		{
			return this.privateHoveredGuiEmpire;
		}
		set
		{
			if (value != this.privateHoveredGuiEmpire)
			{
				this.privateHoveredGuiEmpire = value;
			}
			this.dirtyHoverStatus = true;
		}
	}

	public bool InSwapMode { get; set; }

	public override bool HasVideoBackground
	{
		get
		{
			return false;
		}
	}

	public WindowGuiElement DiplomacyWindowGuiElement { get; private set; }

	/// <summary>
	/// The service setters follow the same pattern: unsubscribe through the old reference's Target,
	/// store the new reference, then subscribe to it. Each handler only sets Dirty.
	/// </summary>
	private Cyrotor.WeakReference<IDiplomaticContractRepositoryService> DiplomaticContractRepositoryService
	{
		get
		{
			return this.privateDiplomaticContractRepositoryService;
		}
		set
		{
			if (this.privateDiplomaticContractRepositoryService != null)
			{
				this.privateDiplomaticContractRepositoryService.Target.DiplomaticContractRepositoryChange -= this.DiplomaticContractRepositoryService_DiplomaticContractRepositoryChange;
				this.privateDiplomaticContractRepositoryService.Target.DiplomaticContractStateChange -= this.DiplomaticContractRepositoryService_DiplomaticContractStateChange;
			}
			this.privateDiplomaticContractRepositoryService = value;
			if (this.privateDiplomaticContractRepositoryService != null)
			{
				this.privateDiplomaticContractRepositoryService.Target.DiplomaticContractRepositoryChange += this.DiplomaticContractRepositoryService_DiplomaticContractRepositoryChange;
				this.privateDiplomaticContractRepositoryService.Target.DiplomaticContractStateChange += this.DiplomaticContractRepositoryService_DiplomaticContractStateChange;
			}
		}
	}

	private Cyrotor.WeakReference<IAllianceRepositoryService> AllianceRepositoryService
	{
		get
		{
			return this.privateAllianceRepositoryService;
		}
		set
		{
			if (this.privateAllianceRepositoryService != null)
			{
				this.privateAllianceRepositoryService.Target.OnAllianceCollectionChange -= this.AllianceRepositoryService_OnAllianceCollectionChange;
			}
			this.privateAllianceRepositoryService = value;
			if (this.privateAllianceRepositoryService != null)
			{
				this.privateAllianceRepositoryService.Target.OnAllianceCollectionChange += this.AllianceRepositoryService_OnAllianceCollectionChange;
			}
		}
	}

	private Cyrotor.WeakReference<IDiplomaticWarRepositoryService> WarRepositoryService
	{
		get
		{
			return this.warRepositoryService;
		}
		set
		{
			if (this.warRepositoryService != null)
			{
				this.warRepositoryService.Target.OnForceTruceStateChanged -= this.WarRepositoryService_OnForceTruceStateChanged;
				this.warRepositoryService.Target.OnWarCollectionChange -= this.WarRepositoryService_OnWarCollectionChange;
			}
			this.warRepositoryService = value;
			if (this.warRepositoryService != null)
			{
				this.warRepositoryService.Target.OnForceTruceStateChanged += this.WarRepositoryService_OnForceTruceStateChanged;
				this.warRepositoryService.Target.OnWarCollectionChange += this.WarRepositoryService_OnWarCollectionChange;
			}
		}
	}

	public event Action OnAnimationDataChanged;

	/// <summary>
	/// Picks one of four named GUI colors. A war relation between the two empires selects the
	/// war-exhaust palette, otherwise the pressure palette is used, and isPositive chooses blue
	/// over red.
	/// </summary>
	public static Color GetPressureColor(GuiEmpire watchingEmpire, GuiEmpire inspectedEmpire, bool isPositive)
	{
		bool isWarState = watchingEmpire.GetRelationStateWith(inspectedEmpire).IsWarState;
		Color result;
		if (isPositive)
		{
			result = ((!isWarState) ? Gui.GetColor("PressureColorPositiveBlue", false) : Gui.GetColor("WarExhaustColorPositiveBlue", false));
		}
		else
		{
			result = ((!isWarState) ? Gui.GetColor("PressureColorNegativeRed", false) : Gui.GetColor("WarExhaustColorNegativeRed", false));
		}
		return result;
	}

	/// <summary>
	/// While in swap mode, right-click or exit leaves swap mode and recenters on the player instead
	/// of reaching the base handler. ChangeCenterEmpire sets Dirty, so the next Refresh resyncs the
	/// toggle from InSwapMode.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		bool result;
		if (this.InSwapMode && (inputAction == InputAction.RightClick || inputAction == InputAction.Exit))
		{
			this.InSwapMode = false;
			this.ChangeCenterEmpire(this.PlayerEmpire);
			result = true;
		}
		else
		{
			result = base.HandleInput(inputAction);
		}
		return result;
	}

	/// <summary>
	/// Yields nothing when nothing is hovered. Otherwise it yields the "Select" trigger only to the
	/// receiver that belongs to the bound portrait of the hovered empire's leader card.
	/// </summary>
	public IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver)
	{
		if (this.HoveredGuiEmpire != null)
		{
			foreach (KeyValuePair<GuiEmpire, LeaderCard> kvp in this.leaderCardsByGuiEmpire)
			{
				if (kvp.Value.PortraitDisplay.IsBinded && kvp.Value.PortraitDisplay.Portrait.AnimationDataReceiver == receiver)
				{
					if (this.HoveredGuiEmpire.Index == kvp.Key.Index)
					{
						yield return this.animationData;
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Negotiation needs four things: the center is the player's own empire, the sector's empire is
	/// known, that empire is not eliminated, and swap mode is off.
	/// </summary>
	public bool CanNegotiateWith(EmpireSector empireSector)
	{
		return this.CenterGuiEmpire.Empire == Gui.PlayerEmpire && empireSector.IsKnown && !empireSector.InspectedGuiEmpire.Empire.HasBeenEliminated && !this.InSwapMode;
	}

	/// <summary>
	/// The alliance side panel is created after the base load. One frame is yielded before the
	/// window's GUI element is looked up by this type's full name to fetch the large background
	/// texture.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.diplomacyAllianceSidePanel = this.sidePanelsWindow.AddSidePanel<DiplomacyAllianceSidePanel>(this.DiplomacyAllianceSidePanelPrefab);
		yield return null;
		this.DiplomacyWindowGuiElement = (Gui.GetGuiElement(base.GetType().ToString()) as WindowGuiElement);
		Gui.AssertNotNull(this.DiplomacyWindowGuiElement);
		this.BackgroundImage.Image = Gui.GetTexture(this.DiplomacyWindowGuiElement, Gui.ImageSize.Large, null);
		yield break;
	}

	protected override void Unload()
	{
		this.DiplomacyWindowGuiElement = null;
		this.sidePanelsWindow.RemoveSidePanel(this.diplomacyAllianceSidePanel);
		this.diplomacyAllianceSidePanel = null;
		base.Unload();
	}

	/// <summary>
	/// Waits for each repository service in turn. Assigning through the properties also subscribes
	/// this screen to that service's events.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<IDiplomaticContractRepositoryService>(delegate(Cyrotor.WeakReference<IDiplomaticContractRepositoryService> serviceWeakRef)
		{
			this.DiplomaticContractRepositoryService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IAllianceRepositoryService>(delegate(Cyrotor.WeakReference<IAllianceRepositoryService> serviceWeakRef)
		{
			this.AllianceRepositoryService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IDiplomaticWarRepositoryService>(delegate(Cyrotor.WeakReference<IDiplomaticWarRepositoryService> serviceWeakRef)
		{
			this.WarRepositoryService = serviceWeakRef;
		});
		this.negotiationModalWindow = Gui.GuiService.GetWindow<NegotiationModalWindow>(true);
		yield break;
	}

	/// <summary>
	/// Nulling the service properties unsubscribes their handlers. Clearing the lists and maps and
	/// destroying the container children forces the next game to rebuild every widget.
	/// </summary>
	protected override void OnGameReleasing()
	{
		this.negotiationModalWindow = null;
		this.DiplomaticContractRepositoryService = null;
		this.AllianceRepositoryService = null;
		this.WarRepositoryService = null;
		this.HoveredGuiEmpire = null;
		this.otherGuiEmpires.Clear();
		this.guiEmpiresGroups.Clear();
		this.leaderCardsByGuiEmpire.Clear();
		this.LeaderCardsContainer.DestroyAllChildren();
		this.empireSectorByGuiEmpire.Clear();
		this.EmpireSectorsContainer.DestroyAllChildren();
		this.relationSectorByGuiEmpire.Clear();
		this.RelationStateSectorsContainer.DestroyAllChildren();
		base.OnGameReleasing();
	}

	/// <summary>
	/// Rebinds to the current player and always opens out of swap mode. The hover wedge starts at
	/// alpha 0, so the first hover fades it in rather than sweeping it. The hover coroutine started
	/// here stops on its own when the screen is no longer shown.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.OnPlayerEmpireChanged(Gui.PlayerEmpire);
		this.InSwapMode = false;
		this.HoverSectorModifierSet.ResetModifiers(true, true);
		this.HoverSector.Alpha = 0f;
		this.RefreshNow();
		base.StartCoroutine(this.UpdateHoverStatus());
		Gui.PlaySound(3016642632u);
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		// Flags another refresh once the show transition has finished.
		this.Dirty = true;
	}

	/// <summary>
	/// Unbinds every widget and empties the maps so nothing keeps stale empires while hidden. Dirty
	/// is cleared so no pending refresh stays queued.
	/// </summary>
	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.CenterEmpireHologram.Unbind();
		this.UnbindLeaderCards();
		foreach (EmpireSector empireSector in this.EmpireSectorsContainer.GetChildren<EmpireSector>(true))
		{
			empireSector.Unbind();
		}
		foreach (RelationStateSector relationStateSector in this.RelationStateSectorsContainer.GetChildren<RelationStateSector>(true))
		{
			relationStateSector.Unbind();
		}
		this.diplomacyAllianceSidePanel.Unbind();
		this.sidePanelsWindow.HideSidePanel(this.diplomacyAllianceSidePanel);
		this.Dirty = false;
		this.empireSectorByGuiEmpire.Clear();
		this.relationSectorByGuiEmpire.Clear();
		this.leaderCardsByGuiEmpire.Clear();
		this.HoveredGuiEmpire = null;
		Gui.PlaySound(2404102090u);
	}

	/// <summary>
	/// Does nothing beyond the base refresh while the negotiation window is open, so the diagram
	/// stays as it was behind the modal.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.negotiationModalWindow.Shown)
		{
			return;
		}
		this.CenterEmpireHologram.Unbind();
		this.UnbindLeaderCards();
		this.CenterEmpireTitle.Text = this.CenterGuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
		// The hologram is bound only when the player knows the center empire. If the model fails
		// to load, the hologram transform keeps its previous visibility.
		if (this.CenterEmpireHologramAgeTransform != null)
		{
			if (GuiEmpire.IsKnownByLookingPlayer(this.CenterGuiEmpire.Empire, Gui.PlayerEmpire))
			{
				GameObject gameObject = this.CenterGuiEmpire.GuiFaction.LoadModel(this.CenterGuiEmpire.Empire.HasBeenEliminated);
				if (gameObject != null)
				{
					this.CenterEmpireHologramAgeTransform.Visible = true;
					this.CenterEmpireHologram.Bind(gameObject, null, true, true, null, this.PlayerGuiEmpire.Empire, this.CenterGuiEmpire.Empire);
					// Converts the ring dummy's global position to camera space, then shifts the
					// hologram left by half its width and by its full height in y.
					Rect globalPosition = this.CenterRingIconDummy.GetGlobalPosition();
					Vector2 hologramPosition = this.AgeScreen.LocalToCameraPoint(globalPosition.position);
					hologramPosition.x -= 0.5f * this.CenterEmpireHologramAgeTransform.Width;
					hologramPosition.y -= this.CenterEmpireHologramAgeTransform.Height;
					this.CenterEmpireHologramAgeTransform.Position = new Rect(hologramPosition, this.CenterEmpireHologramAgeTransform.Position.size);
					this.CenterEmpireHologram.Refresh();
				}
			}
			else
			{
				this.CenterEmpireHologramAgeTransform.Visible = false;
			}
		}
		this.otherGuiEmpires.Sort(this.empireByStateComparer);
		// Example of the angle math. With five others and DefaultSectorAngle 40, the start is
		// (360-200)/2 = 80. With nine others and DefaultStartAngle 30, each sector is (360-60)/9 ≈
		// 33.3 and the start works out to 30 again.
		this.realSectorAngle = ((this.otherGuiEmpires.Count <= 7) ? this.DefaultSectorAngle : ((360f - this.DefaultStartAngle * 2f) / this.otherGuiEmpires.Count));
		this.currentSectorAngle = this.realSectorAngle;
		this.realStartAngle = (360f - this.realSectorAngle * this.otherGuiEmpires.Count) / 2f;
		this.currentStartAngle = this.realStartAngle;
		// The hover wedge spans half a sector on each side of zero, so setting its TiltAngle to a
		// sector's middle covers exactly that sector.
		AgePrimitiveSector component = this.HoverSector.GetComponent<AgePrimitiveSector>();
		Gui.AssertNotNull(component);
		component.MinAngle = this.realSectorAngle / 2f * -1f;
		component.MaxAngle = this.realSectorAngle / 2f;
		this.empireSectorByGuiEmpire.Clear();
		// Empire sectors must be bound before leader cards and relation sectors, because both of
		// those read empireSectorByGuiEmpire.
		this.EmpireSectorsContainer.ReserveChildren(this.otherGuiEmpires.Count, this.EmpireSectorPrefab, "EmpireSector");
		this.EmpireSectorsContainer.RefreshChildrenIList<GuiEmpire>(this.otherGuiEmpires, new AgeTransform.RefreshTableItem<GuiEmpire>(this.RefreshEmpireSector));
		// Sectors take input only while the game client state is ready.
		this.EmpireSectorsContainer.Enable = Gui.GuiGameWindowService.IsClientStateReady(Gui.GuiGameWindowService.CurrentGameClientStateType);
		this.leaderCardsByGuiEmpire.Clear();
		this.LeaderCardsContainer.ReserveChildren(this.otherGuiEmpires.Count, this.LeaderCardPrefab, "LeaderCard");
		this.LeaderCardsContainer.RefreshChildrenIList<GuiEmpire>(this.otherGuiEmpires, new AgeTransform.RefreshTableItem<GuiEmpire>(this.RefreshLeaderCard));
		// Leader card children are reordered by their sector's center angle, largest first.
		this.LeaderCardsContainer.Children.Sort(this.leaderCardComparer);
		// Depends on the sort above, which puts members of the same alliance next to each other.
		this.BuildListOfEmpiresGroups();
		this.relationSectorByGuiEmpire.Clear();
		this.RelationStateSectorsContainer.ReserveChildren(this.guiEmpiresGroups.Count, this.RelationStateSectorPrefab, "RelationStateSector");
		this.RelationStateSectorsContainer.RefreshChildrenIList<List<GuiEmpire>>(this.guiEmpiresGroups, new AgeTransform.RefreshTableItem<List<GuiEmpire>>(this.RefreshRelationStateSector));
		this.RelationStateSectorsContainer.ArrangeChildren(false);
		// The side panel is bound and shown only when the center empire has an alliance and the
		// panel is not already up or is hiding. Otherwise it is unbound and hidden if it was
		// shown.
		if (this.CenterGuiEmpire.Alliance != null)
		{
			if (!this.diplomacyAllianceSidePanel.Visible || this.diplomacyAllianceSidePanel.Hiding)
			{
				this.diplomacyAllianceSidePanel.Bind(this.CenterGuiEmpire);
				this.sidePanelsWindow.ShowSidePanel(this.diplomacyAllianceSidePanel);
			}
			this.diplomacyAllianceSidePanel.RefreshNow();
		}
		else if (this.CenterGuiEmpire.Alliance == null && this.diplomacyAllianceSidePanel.Shown)
		{
			this.diplomacyAllianceSidePanel.Unbind();
			this.sidePanelsWindow.HideSidePanel(this.diplomacyAllianceSidePanel);
		}
		this.SwapModeToggle.State = this.InSwapMode;
		this.SwapModeToggle.AgeTransform.FitToLastVisibleChildHorizontally();
		this.SwapModeToggle.AgeTransform.CenterOnParentHorizontally();
		// Widgets were just rebound, so dimming has to be reapplied on the coroutine's next frame.
		this.dirtyHoverStatus = true;
	}

	/// <summary>
	/// Resolution changes only matter while the screen is visible in the hierarchy.
	/// </summary>
	protected virtual void OnScreenResolutionChange(AgeScreen.ResolutionMessage message)
	{
		if (base.AgeTransform.IsVisibleInHierarchy())
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Input on the sectors follows client readiness on every state change. The start of a turn
	/// also forces a full redraw.
	/// </summary>
	protected override void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		this.EmpireSectorsContainer.Enable = Gui.GuiGameWindowService.IsClientStateReady(e.GameClientStateType);
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Binds the card to its already-bound empire sector and links the sector back to the card. Add
	/// throws on a duplicate key, which is why the map is cleared just before the table refresh.
	/// </summary>
	private void RefreshLeaderCard(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
	{
		LeaderCard component = tableItem.GetComponent<LeaderCard>();
		if (component != null)
		{
			component.Bind(this.CenterGuiEmpire, guiEmpire, this.empireSectorByGuiEmpire[guiEmpire], this.AgeScreen, this.InSwapMode, this, this);
			this.empireSectorByGuiEmpire[guiEmpire].BindLeaderCard(component);
			this.leaderCardsByGuiEmpire.Add(guiEmpire, component);
		}
	}

	/// <summary>
	/// Gives each sector the next arc from the cursor. For example, with start 80 and width 40, the
	/// first sector covers 80 to 120 and the second 120 to 160.
	/// </summary>
	private void RefreshEmpireSector(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
	{
		EmpireSector component = tableItem.GetComponent<EmpireSector>();
		if (component != null)
		{
			component.Highlight.ProjectionScreen = this.AgeScreen;
			component.Bind(this.CenterGuiEmpire, guiEmpire, this.currentStartAngle, this.currentStartAngle + this.currentSectorAngle, this);
			this.empireSectorByGuiEmpire.Add(guiEmpire, component);
			this.currentStartAngle += this.realSectorAngle;
		}
	}

	/// <summary>
	/// A group's arc runs from its first member's StartAngle to its last member's EndAngle. Groups
	/// are consecutive runs of the sorted list, so these sectors are adjacent. Only the first group
	/// shows its leading radial line.
	/// </summary>
	private void RefreshRelationStateSector(AgeTransform tableItem, List<GuiEmpire> guiEmpiresGroup, int index)
	{
		RelationStateSector component = tableItem.GetComponent<RelationStateSector>();
		if (component != null)
		{
			EmpireSector firstSector = this.empireSectorByGuiEmpire[guiEmpiresGroup[0]];
			EmpireSector lastSector = this.empireSectorByGuiEmpire[guiEmpiresGroup[guiEmpiresGroup.Count - 1]];
			component.Bind(this.CenterGuiEmpire, guiEmpiresGroup, firstSector.StartAngle, lastSector.EndAngle, this);
			component.FirstRadialLine.AgeTransform.Visible = (index == 0);
			for (int i = 0; i < guiEmpiresGroup.Count; i++)
			{
				// Every member of the group maps to the same relation sector.
				this.relationSectorByGuiEmpire.Add(guiEmpiresGroup[i], component);
			}
			this.currentStartAngle += this.realSectorAngle;
		}
	}

	private void UnbindLeaderCards()
	{
		LeaderCard[] leaderCards = this.LeaderCardsContainer.GetComponentsInChildren<LeaderCard>();
		if (leaderCards != null)
		{
			for (int i = 0; i < leaderCards.Length; i++)
			{
				leaderCards[i].Unbind();
			}
		}
	}

	/// <summary>
	/// Builds runs in one pass. Sorted [A(ally1), B(ally1), C(none), D(none)] gives
	/// [[A,B],[C],[D]], because an empire with no alliance never joins the previous run.
	/// </summary>
	private void BuildListOfEmpiresGroups()
	{
		this.guiEmpiresGroups.Clear();
		for (int i = 0; i < this.otherGuiEmpires.Count; i++)
		{
			if (this.guiEmpiresGroups.Count > 0 && this.guiEmpiresGroups[this.guiEmpiresGroups.Count - 1] != null && this.guiEmpiresGroups[this.guiEmpiresGroups.Count - 1].Count > 0 && this.guiEmpiresGroups[this.guiEmpiresGroups.Count - 1][0].Alliance != null && this.guiEmpiresGroups[this.guiEmpiresGroups.Count - 1][0].Alliance == this.otherGuiEmpires[i].Alliance)
			{
				this.guiEmpiresGroups[this.guiEmpiresGroups.Count - 1].Add(this.otherGuiEmpires[i]);
			}
			else
			{
				this.guiEmpiresGroups.Add(new List<GuiEmpire>
				{
					this.otherGuiEmpires[i]
				});
			}
		}
	}

	/// <summary>
	/// Minor empires and the center itself are excluded from the ring. Passing null leaves the ring
	/// empty and the center null, but still requests a refresh.
	/// </summary>
	private void ChangeCenterEmpire(Empire centerEmpire)
	{
		this.diplomacyAllianceSidePanel.Unbind();
		this.CenterGuiEmpire = null;
		this.otherGuiEmpires.Clear();
		if (centerEmpire != null)
		{
			this.CenterGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(centerEmpire);
			for (int i = 0; i < Gui.GuiWrapperProviderService.GuiEmpires.Count; i++)
			{
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GuiEmpires[i];
				if (guiEmpire.IsMajor && guiEmpire != this.CenterGuiEmpire)
				{
					this.otherGuiEmpires.Add(guiEmpire);
				}
			}
			if (this.diplomacyAllianceSidePanel != null)
			{
				this.diplomacyAllianceSidePanel.Bind(this.CenterGuiEmpire);
			}
		}
		this.Dirty = true;
	}

	/// <summary>
	/// The department is detached before the player is replaced, so events from the previous empire
	/// stop reaching this screen.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.DepartmentOfForeignAffairs = null;
		this.PlayerGuiEmpire = null;
		this.PlayerEmpire = playerEmpire;
		if (this.PlayerEmpire != null)
		{
			this.PlayerGuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.PlayerEmpire);
			this.DepartmentOfForeignAffairs = this.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			this.ChangeCenterEmpire(this.PlayerEmpire);
		}
	}

	/// <summary>
	/// In swap mode, clicking a known, living empire recenters the diagram on it. Outside swap
	/// mode, the click opens negotiation when CanNegotiateWith allows it.
	/// </summary>
	private void OnClickEmpireSector(EmpireSector empireSector)
	{
		if (this.InSwapMode)
		{
			bool hasBeenEliminated = empireSector.InspectedGuiEmpire.Empire.HasBeenEliminated;
			if (empireSector.IsKnown && !hasBeenEliminated)
			{
				this.ChangeCenterEmpire(empireSector.InspectedGuiEmpire.Empire);
				Gui.PlaySound(863361012u);
			}
		}
		else if (this.CanNegotiateWith(empireSector))
		{
			this.negotiationModalWindow.Bind(empireSector.WatchingGuiEmpire, empireSector.InspectedGuiEmpire);
			Gui.GuiService.ShowWindow(this.negotiationModalWindow, false);
		}
	}

	/// <summary>
	/// When the wedge is fully transparent, it fades in and snaps to the sector. Otherwise it
	/// animates its tilt from where it is, so it sweeps between sectors.
	/// </summary>
	private void OnHoverEmpireSector(EmpireSector empireSector)
	{
		GuiEmpire hoveredGuiEmpire = this.HoveredGuiEmpire;
		this.HoveredGuiEmpire = empireSector.InspectedGuiEmpire;
		float middleAngle = (empireSector.StartAngle + empireSector.EndAngle) * 0.5f;
		if (this.HoverSector.Alpha == 0f)
		{
			this.HoverSectorModifierSet.Animate("AgeTransform", "Alpha", 0f, 1f);
			this.HoverSector.TiltAngle = middleAngle;
		}
		else
		{
			this.HoverSectorModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
			this.HoverSectorModifierSet.AnimateTo("AgeTransform", "TiltAngle", middleAngle);
		}
		// Listeners are told to re-query GetAnimationDatas only when the hovered empire actually
		// changed.
		if (empireSector.InspectedGuiEmpire != null && hoveredGuiEmpire != empireSector.InspectedGuiEmpire && this.OnAnimationDataChanged != null)
		{
			this.OnAnimationDataChanged();
		}
	}

	/// <summary>
	/// Hover is cleared only if the sector no longer reports itself hovered.
	/// </summary>
	private void OnLeaveEmpireSector(EmpireSector empireSector)
	{
		if (!empireSector.Hovered)
		{
			this.HoverSectorModifierSet.AnimateTo("AgeTransform", "Alpha", 0f);
			this.HoveredGuiEmpire = null;
		}
	}

	/// <summary>
	/// InSwapMode still holds the old state here. Leaving swap mode recenters on the player before
	/// the new state is read from the toggle.
	/// </summary>
	private void OnSwitchSwapModeCb(GameObject obj = null)
	{
		if (this.InSwapMode)
		{
			this.ChangeCenterEmpire(Gui.PlayerEmpire);
		}
		this.InSwapMode = this.SwapModeToggle.State;
		this.Dirty = true;
	}

	/// <summary>
	/// Runs once per frame while the screen is shown and does work only when the hover state is
	/// dirty.
	/// </summary>
	private IEnumerator UpdateHoverStatus()
	{
		while (base.Shown)
		{
			if (this.dirtyHoverStatus)
			{
				// With nothing hovered, or in swap mode, every widget is undimmed and every
				// context menu is hidden.
				if (this.HoveredGuiEmpire == null || this.InSwapMode)
				{
					foreach (GuiEmpire key in this.otherGuiEmpires)
					{
						EmpireSector empireSector = this.empireSectorByGuiEmpire[key];
						LeaderCard leaderCard = this.leaderCardsByGuiEmpire[key];
						RelationStateSector relationStateSector = this.relationSectorByGuiEmpire[key];
						empireSector.DisableDimming(false);
						relationStateSector.DisableDimming(false);
						leaderCard.DisableDimming(false);
						leaderCard.HideContextMenu(true);
					}
				}
				else
				{
					EmpireSector hoveredSector;
					LeaderCard hoveredLeaderCard;
					// If the hovered empire has no sector or card yet, or its card lacks an
					// empire, nothing changes, but the flag is still cleared below.
					if (this.empireSectorByGuiEmpire.TryGetValue(this.HoveredGuiEmpire, out hoveredSector) && this.leaderCardsByGuiEmpire.TryGetValue(this.HoveredGuiEmpire, out hoveredLeaderCard) && hoveredLeaderCard.InspectedGuiEmpire != null && hoveredLeaderCard.InspectedGuiEmpire.Empire != null)
					{
						foreach (GuiEmpire otherGuiEmpire in this.otherGuiEmpires)
						{
							EmpireSector otherSector = this.empireSectorByGuiEmpire[otherGuiEmpire];
							LeaderCard otherLeaderCard = this.leaderCardsByGuiEmpire[otherGuiEmpire];
							RelationStateSector otherRelationSector = this.relationSectorByGuiEmpire[otherGuiEmpire];
							if (otherGuiEmpire.Index == this.HoveredGuiEmpire.Index)
							{
								otherLeaderCard.DisableDimming(false);
								otherSector.DisableDimming(false);
								otherRelationSector.DisableDimming(false);
								// The context menu appears only for a known empire that has not
								// been eliminated.
								if (hoveredSector.IsKnown && !hoveredLeaderCard.InspectedGuiEmpire.Empire.HasBeenEliminated)
								{
									otherLeaderCard.ShowContextMenu(true);
								}
								else
								{
									otherLeaderCard.HideContextMenu(true);
								}
							}
							else
							{
								otherLeaderCard.EnableDimming(false);
								otherSector.EnableDimming(false);
								// Other empires' relation sectors stay lit when they cover the
								// hovered empire's alliance group.
								if (!otherRelationSector.InspectedGuiEmpiresGroup.Contains(this.HoveredGuiEmpire))
								{
									otherRelationSector.EnableDimming(false);
								}
								else
								{
									otherRelationSector.DisableDimming(false);
								}
								otherLeaderCard.HideContextMenu(true);
							}
						}
					}
				}
				this.dirtyHoverStatus = false;
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// These handlers only set Dirty, so several events in a row lead to a single refresh.
	/// </summary>
	private void AllianceRepositoryService_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_OnPressureReset(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfForeignAffairs_FactionPactCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DiplomaticContractRepositoryService_DiplomaticContractRepositoryChange(object sender, DiplomaticContractRepositoryChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DiplomaticContractRepositoryService_DiplomaticContractStateChange(object sender, DiplomaticContractStateChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void WarRepositoryService_OnForceTruceStateChanged(object sender, ForceTruceStateChangedEventArgs e)
	{
		this.Dirty = true;
	}

	private void WarRepositoryService_OnWarCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Puts allied empires before unallied ones and larger alliances first, so an alliance of three
	/// comes before one of two. Equal sizes are ordered by localized alliance name. Empires in the
	/// same alliance, or both unallied, are ordered by Index.
	/// </summary>
	public class EmpireByStateComparer : IComparer<GuiEmpire>
	{
		public int Compare(GuiEmpire x, GuiEmpire y)
		{
			Alliance alliance = x.Alliance;
			int result;
			if (alliance != y.Alliance)
			{
				if (x.Alliance == null)
				{
					result = 1;
				}
				else if (y.Alliance == null)
				{
					result = -1;
				}
				else if (x.Alliance.EmpireCount != y.Alliance.EmpireCount)
				{
					result = -x.Alliance.EmpireCount.CompareTo(y.Alliance.EmpireCount);
				}
				else
				{
					result = x.Alliance.LocalizedName.CompareTo(y.Alliance.LocalizedName);
				}
			}
			else
			{
				result = x.Index.CompareTo(y.Index);
			}
			return result;
		}
	}

	/// <summary>
	/// Orders leader cards by their empire sector's center angle, largest first.
	/// </summary>
	public class LeaderCardComparer : IComparer<AgeTransform>
	{
		public int Compare(AgeTransform left, AgeTransform right)
		{
			LeaderCard leftCard = left.GetComponent<LeaderCard>();
			LeaderCard rightCard = right.GetComponent<LeaderCard>();
			return rightCard.EmpireSector.CenterAngle.CompareTo(leftCard.EmpireSector.CenterAngle);
		}
	}
}
