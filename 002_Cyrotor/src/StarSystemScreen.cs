/*
 * Shows and manages one star system owned by the player. It binds to a star system node, looks up
 * the matching colonized system through a repository service, and follows that system's events.
 * Load builds three main panels (constructibles, queue, hangar) and registers six side panels on
 * the shared side-panels window. Each show binds the focused node if nothing is bound, and each
 * hide unbinds it. On show, the outpost or colony state of the system decides which side panels
 * appear, and only a colony gets the main panels. Input and buttons cycle through the empire's
 * colonized systems or return to the galaxy overview.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;

using UnityEngine;
using Cyrotor.Unity.View;

#endregion

public class StarSystemScreen : GuiWindow, IGuiGarrisonsHandler, IInputHandler, IConstructionObserver
{
    #region Properties

    public Transform StarSystemConstructiblePanelPrefab;
    public Transform StarSystemQueuePanelPrefab;
    public Transform StarSystemHangarPanelPrefab;

    public AgeTransform ConstructiblePanelContainer;
    public AgeTransform QueuePanelContainer;
    public AgeTransform HangarPanelContainer;
    public AgeControlButton PreviousSystemButton;
    public AgeControlButton NextSystemButton;

    public Transform ColonyInfoSidePanelPrefab;
    public Transform OutpostInfoSidePanelPrefab;
    public Transform ColonyPopulationSidePanelPrefab;
    public Transform ColonyHeroSidePanelPrefab;
    public Transform RepresentativesStarSystemSidePanelPrefab;
    public Transform SpaceportStarSystemSidePanelPrefab;

    public AgeTransform ConstructionFeedbackFrame;
    public AgePrimitiveImage ConstructionFeedbackImage;

    /// <summary>
    /// The node is set in BindStarSystemNode and cleared in UnbindStarSystemNode, so it is null
    /// whenever the screen is unbound.
    /// </summary>
    public StarSystemNode StarSystemNode { get; private set; }

    /// <summary>
    /// The setter always removes the old system's handlers and the education agency handler before
    /// storing the new value. Switching systems therefore never leaves handlers on the old one.
    /// Assigning the same system again unsubscribes and resubscribes it, so handlers are not
    /// doubled.
    /// </summary>
    public ColonizedStarSystem ColonizedStarSystem
    {
        get
        {
            return privateColonizedStarSystem;
        }
        private set
        {
            if (DepartmentOfEducation != null)
            {
                DepartmentOfEducation.ActiveHeroesCollectionChange -= DepartmentOfEducation_ActiveHeroesCollectionChange;
                DepartmentOfEducation = null;
            }

            if (privateColonizedStarSystem != null)
            {
                privateColonizedStarSystem.OnStarSystemStateChanged -= ColonizedStarSystem_OnStarSystemStateChanged;
                privateColonizedStarSystem.RecipeImprovementCollectionChange -= ColonizedStarSystem_RecipeImprovementCollectionChange;
            }

            privateColonizedStarSystem = value;

            if (privateColonizedStarSystem != null)
            {
                privateColonizedStarSystem.OnStarSystemStateChanged += ColonizedStarSystem_OnStarSystemStateChanged;
                privateColonizedStarSystem.RecipeImprovementCollectionChange += ColonizedStarSystem_RecipeImprovementCollectionChange;

                // DepartmentOfEducation is only looked up when the system has an empire.
                // OnBeginShow and the heroes handler read it later.
                if (privateColonizedStarSystem.Empire != null)
                {
                    DepartmentOfEducation = privateColonizedStarSystem.Empire.GetAgency<DepartmentOfEducation>();
                    DepartmentOfEducation.ActiveHeroesCollectionChange += DepartmentOfEducation_ActiveHeroesCollectionChange;
                }
            }
        }
    }


    /// <summary>
    /// Holds at most the current system's hangar. SelectHangarGarrison adds it and
    /// UnselectHangarGarrison clears it.
    /// </summary>
    public List<Garrison> Garrisons { get; private set; }

    public List<Garrison> SelectedGarrisons { get; private set; }

    private DepartmentOfEducation DepartmentOfEducation { get; set; }

    private SidePanelsWindow sidePanelsWindow;
    private ColonyInfoSidePanel colonyInfoSidePanel;
    private OutpostInfoSidePanel outpostInfoSidePanel;
    private ColonyPopulationSidePanel colonyPopulationSidePanel;
    private ColonyHeroSidePanel colonyHeroSidePanel;
    private RepresentativesStarSystemSidePanel representativesStarSystemSidePanel;
    private SpaceportSidePanel spaceportStarSystemSidePanel;
    /// <summary>
    /// colonyInfoSidePanel appears in both arrays, so outposts and colonies both show it.
    /// </summary>
    private SidePanel[] outpostRelatedSidePanels;
    private SidePanel[] colonyRelatedSidePanels;
    private StarSystemConstructiblePanel starSystemConstructiblePanel;
    private StarSystemQueuePanel starSystemQueuePanel;
    private StarSystemHangarPanel starSystemHangarPanel;
    private ColonizedStarSystem privateColonizedStarSystem;
    /// <summary>
    /// Held as a weak reference and assigned only through the ColonizedStarSystemRepository
    /// property, which moves the collection-changed subscription with it.
    /// </summary>
    private WeakReference<IColonizedStarSystemRepositoryService> privateColonizedStarSystemRepository;
    private WeakReference<IViewService> viewService;

    #endregion


    #region Gui Methods

    /// <summary>
    /// Returns true only when a switch was requested. It returns false during a running galaxy view
    /// transition, when the empire has no interior agency, or when it has one system or none. The
    /// index wraps at both ends: with 3 systems, backward from index 0 gives 2 and forward from
    /// index 2 gives (2+1)%3 = 0. If current is not in the list, IndexOf gives -1, so forward goes
    /// to index 0 and backward goes to the last index.
    /// </summary>
    public static bool CycleStarSystemHelper(IViewService viewService, ColonizedStarSystem current, bool forward)
    {
        if (StarSystemScreen.CanCycleStarSystem(viewService))
        {
            Empire empire = current.Empire;
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior == null || departmentOfTheInterior.ColonizedStarSystems.Count <= 1)
            {
                return false;
            }
            int currentIndex = departmentOfTheInterior.ColonizedStarSystems.IndexOf(current);
            int index = (!forward) ? ((currentIndex - 1 >= 0) ? (currentIndex - 1) : (departmentOfTheInterior.ColonizedStarSystems.Count - 1)) : ((currentIndex + 1) % departmentOfTheInterior.ColonizedStarSystems.Count);
            // The screen does not rebind here. It asks the window service for the management view
            // of the new system's node.
            Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(departmentOfTheInterior.ColonizedStarSystems[index].Node.GUID);
            Gui.PlaySound(0x103ABD5);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A drag in progress takes every input first, so Next, Previous and Exit cannot act until the
    /// drag ends. Exit and right-click report the input as handled even when the current view is
    /// not a galaxy view and nothing changes.
    /// </summary>
    public virtual bool HandleInput(StaticString inputAction)
    {
        // Cancel dragdrop
        DragDropWindow dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
        if (dragDropWindow.IsDragDropInProgress)
        {
            return dragDropWindow.HandleInput(inputAction);
        }

        // Next system
        if (inputAction == InputAction.Next)
        {
            // The cycle callbacks are called directly with no button object. They also set the
            // constructible panel to keep its filter when the switch succeeds.
            OnMoveToNextSystemCb(null);
            return true;

            // Previous system
        }
        else if (inputAction == InputAction.Previous)
        {
            OnMoveToPreviousSystemCb(null);
            return true;

            // Close
        }
        else if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            IViewService viewService = Services.GetService<IViewService>();
            if (viewService != null && viewService.CurrentView != null)
            {
                GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
                if (galaxyView != null)
                {
                    // Passing this node lets the overview level change start from the system being
                    // closed.
                    galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), true, this.StarSystemNode);
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Forces every child expander to one state. OnBeginShow calls this with the saved option, and
    /// OnExpandCb toggles that option.
    /// </summary>
    public void SetupFrameExpanders(bool expand)
    {
        GuiFrameExpander[] frameExpanders = GetComponentsInChildren<GuiFrameExpander>();
        for (int i = 0; i < frameExpanders.Length; i++)
        {
            GuiFrameExpander guiFrameExpander = frameExpanders[i];
            guiFrameExpander.ForceExpansion(expand);
        }
    }

    public void AddGarrison(Garrison garrison)
    {
    }

    public void RemoveGarrison(Garrison garrison)
    {
    }

    public void SelectGarrison(Garrison garrison)
    {
    }

    public void UnselectGarrison(Garrison garrison)
    {
    }

    public void SelectGarrisonRadioMode(Garrison garrison)
    {
    }

    public void CreateFleet(List<Ship> ships)
    {
        CreateFleet(ships, null);
    }

    /// <summary>
    /// A null hero becomes GameEntityGUID.Zero. The fleet position comes from the window service's
    /// focused node, not from StarSystemNode. The order is only posted here, so the GUI changes
    /// when the controller processes it.
    /// </summary>
    public void CreateFleet(List<Ship> ships, Hero hero)
    {
        List<GameEntityGUID> guids = ships.Select(ship => ship.GUID).ToList();

        // New Fleet
        PlayerController playerController = Gui.GetActivePlayerController();
        OrderTransferShips order = new OrderTransferShips(playerController.Empire.Index,
                                                          guids, hero != null ? hero.GUID : GameEntityGUID.Zero,
                                                          Gui.GuiGameWindowService.FocusedStarSystemNode.NodePosition);
        playerController.PostOrder(order);
    }

    public void ScrapShips(List<Ship> ships)
    {
        // An empty ship list posts no order.
        GameEntityGUID[] guids = ships.Select(ship => ship.GUID).ToArray();
        if (guids.Length > 0)
        {
            PlayerController playerController = Gui.GetActivePlayerController();
            OrderScrapShips order = new OrderScrapShips(playerController.Empire.Index, guids, true, false);
            playerController.PostOrder(order);
        }
    }

    public void SellShips(List<Ship> ships)
    {
        var tradingManagementService = Services.GetService<ITradingManagementService>();
        // The order is posted only when there are ships and the trading service allows the player
        // empire to sell ships.
        if (ships.Count > 0 && tradingManagementService.CanSellShips(Gui.PlayerEmpire, null))
        {
            GameEntityGUID[] guids = ships.Select(ship => ship.GUID).ToArray();
            if (guids.Length > 0)
            {
                PlayerController playerController = Gui.GetActivePlayerController();
                OrderSelloutTradableShips order = new OrderSelloutTradableShips(playerController.Empire.Index, guids);
                playerController.PostOrder(order);
            }
        }
    }

    public void OnDragStarted(ShipItem shipItemDragInitiator)
    {
    }

    public void OnDragCompleted()
    {
    }

    public bool IsDragInProgress()
    {
        return false;
    }

    public SpaceportSidePanel GetSpaceportSidePanel()
    {
        return this.spaceportStarSystemSidePanel;
    }

    /// <summary>
    /// Plays a fly-to animation from the source item to the queue panel. Modifier item 2 gets the
    /// start and end x values and item 3 the y values. Half the frame size is subtracted so the
    /// frame is centred on each point, and dividing by the upscale factor converts global pixels to
    /// layout units. For example, a source centre x of 400, a frame width of 100 and an upscale
    /// factor of 2 give (400 - 50) / 2 = 175. SpecificUpdate hides the frame once the modifiers
    /// stop.
    /// </summary>
    public void AcknowledgeConstruction(AgeTransform source, Texture2D image)
    {
        this.ConstructionFeedbackFrame.Visible = true;
        this.ConstructionFeedbackImage.Texture = image;
        AgeModifierSet set = this.ConstructionFeedbackFrame.AgeFirstModifierSet;

        // Move the feedback from the source item to the queue panel
        Rect sourcePosition = source.GetGlobalPosition();
        Rect queuePosition = this.starSystemQueuePanel.AgeTransform.GetGlobalPosition();
        set.ModifierItems[2].SetValue(0, (sourcePosition.center.x - 0.5f * this.ConstructionFeedbackFrame.Width) / AgeUtils.CurrentUpscaleFactor());
        set.ModifierItems[2].SetValue(1, (queuePosition.center.x - 0.5f * this.ConstructionFeedbackFrame.Width) / AgeUtils.CurrentUpscaleFactor());
        set.ModifierItems[3].SetValue(0, (sourcePosition.center.y - 0.5f * this.ConstructionFeedbackFrame.Height) / AgeUtils.CurrentUpscaleFactor());
        set.ModifierItems[3].SetValue(1, (queuePosition.center.y - 0.5f * this.ConstructionFeedbackFrame.Height) / AgeUtils.CurrentUpscaleFactor());

        ConstructionFeedbackFrame.StartAllModifiers(true, false);
    }
    #endregion

    #region GuiWindow classes

    protected override void Awake()
    {
        base.Awake();

        // Both lists must exist before the first bind, because SelectHangarGarrison adds to them.
        this.Garrisons = new List<Garrison>();
        this.SelectedGarrisons = new List<Garrison>();
    }

    /// <summary>
    /// The coroutine yields between steps so the panel creation is spread over several frames.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();

        #region ---- Constructibles, constructions and queue panels ----

        // ConstructiblePanel
        starSystemConstructiblePanel = ConstructiblePanelContainer.InstantiateChild<StarSystemConstructiblePanel>(StarSystemConstructiblePanelPrefab, "StarSystemConstructiblePanel");
        // The expand button's activation object becomes this window, not the panel that owns the
        // button.
        starSystemConstructiblePanel.ExpandButton.OnActivateObject = this.gameObject;

        // Lets the constructible panel report new constructions to this screen through the
        // construction observer interface.
        starSystemConstructiblePanel.ConstructionObserver = this;

        // ConstructionQueuePanel
        starSystemQueuePanel = QueuePanelContainer.InstantiateChild<StarSystemQueuePanel>(StarSystemQueuePanelPrefab, "StarSystemQueuePanel");
        starSystemQueuePanel.ExpandButton.OnActivateObject = this.gameObject;

        // SpaceshipPanel
        starSystemHangarPanel = HangarPanelContainer.InstantiateChild<StarSystemHangarPanel>(StarSystemHangarPanelPrefab, "StarSystemHangarPanel");
        starSystemHangarPanel.ExpandButton.OnActivateObject = this.gameObject;

        #endregion

        yield return null;

        #region ---- Side panels ----

        // Add the side panels
        sidePanelsWindow = Gui.GuiService.GetWindow<SidePanelsWindow>(true);
        // The side panels live in a separate shared window, so they are added there and removed
        // again in Unload.
        Gui.AssertNotNull(sidePanelsWindow);
        colonyInfoSidePanel = sidePanelsWindow.AddSidePanel<ColonyInfoSidePanel>(this.ColonyInfoSidePanelPrefab);
        yield return null;
        outpostInfoSidePanel = sidePanelsWindow.AddSidePanel<OutpostInfoSidePanel>(this.OutpostInfoSidePanelPrefab);
        yield return null;
        colonyPopulationSidePanel = sidePanelsWindow.AddSidePanel<ColonyPopulationSidePanel>(this.ColonyPopulationSidePanelPrefab);
        yield return null;
        colonyHeroSidePanel = sidePanelsWindow.AddSidePanel<ColonyHeroSidePanel>(this.ColonyHeroSidePanelPrefab);
        yield return null;
        representativesStarSystemSidePanel = sidePanelsWindow.AddSidePanel<RepresentativesStarSystemSidePanel>(this.RepresentativesStarSystemSidePanelPrefab);
        yield return null;
        spaceportStarSystemSidePanel = sidePanelsWindow.AddSidePanel<SpaceportSidePanel>(this.SpaceportStarSystemSidePanelPrefab);

        outpostRelatedSidePanels = new SidePanel[]
        {
            colonyInfoSidePanel,
            outpostInfoSidePanel,
        };

        colonyRelatedSidePanels = new SidePanel[]
        {
            colonyInfoSidePanel,
            colonyPopulationSidePanel,
            representativesStarSystemSidePanel,
            colonyHeroSidePanel,
            spaceportStarSystemSidePanel,
        };

        #endregion

        #region ---- Initialization of the three panels ---- 

        // ConstructiblesAsset
        starSystemConstructiblePanel.Load();
        // The panels start hidden. OnBeginShow shows them only for colonies.
        starSystemConstructiblePanel.Hide(true);

        // ConstructionsQueue
        starSystemQueuePanel.Load();
        starSystemQueuePanel.Hide(true);

        // StarSystemHangarPanel
        starSystemHangarPanel.GuiGarrisonsHandler = this;
        starSystemHangarPanel.Load();
        starSystemHangarPanel.Hide(true);

        #endregion
    }

    /// <summary>
    /// Each panel is unloaded before its container's children are destroyed. The side panels are
    /// removed from the shared window and their fields set to null, so nothing here points to them
    /// after unload.
    /// </summary>
    protected override void Unload()
    {
        #region ---- Disposal of the three panels ---- 

        starSystemHangarPanel.Unload();
        starSystemQueuePanel.Unload();
        starSystemConstructiblePanel.Unload();
        HangarPanelContainer.DestroyAllChildren();
        QueuePanelContainer.DestroyAllChildren();
        ConstructiblePanelContainer.DestroyAllChildren();

        #endregion

        sidePanelsWindow.RemoveSidePanel(colonyInfoSidePanel);
        sidePanelsWindow.RemoveSidePanel(outpostInfoSidePanel);
        sidePanelsWindow.RemoveSidePanel(colonyPopulationSidePanel);
        sidePanelsWindow.RemoveSidePanel(colonyHeroSidePanel);
        sidePanelsWindow.RemoveSidePanel(representativesStarSystemSidePanel);
        sidePanelsWindow.RemoveSidePanel(spaceportStarSystemSidePanel);
        colonyInfoSidePanel = null;
        outpostInfoSidePanel = null;
        colonyPopulationSidePanel = null;
        colonyHeroSidePanel = null;
        representativesStarSystemSidePanel = null;
        spaceportStarSystemSidePanel = null;

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        // Assigning through the property subscribes to the repository's collection-changed event
        // once the service exists.
        yield return Gui.WaitForServiceThenAssignWeakRef<IColonizedStarSystemRepositoryService>(serviceWeakRef => this.ColonizedStarSystemRepository = serviceWeakRef);
        yield return Gui.WaitForServiceThenAssignWeakRef<IViewService>(serviceWeakRef => this.viewService = serviceWeakRef);
    }

    protected override void OnGameReleasing()
    { 
        // Setting the repository to null unsubscribes from its event if the service is still
        // alive.
        this.viewService = null;
        this.ColonizedStarSystemRepository = null;

        base.OnGameReleasing();
    }

    /// <summary>
    /// Binds the focused node if nothing is bound, because OnBeginHide unbinds on every hide. If
    /// the screen is still unbound, or the system belongs to another empire, it returns before
    /// showing any panels.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.ConstructionFeedbackFrame.Visible = false;

        if (this.ColonizedStarSystem == null)
        {
            if (Gui.GuiGameWindowService.FocusedStarSystemNode != null)
            {
                this.BindStarSystemNode(Gui.GuiGameWindowService.FocusedStarSystemNode);
            }

            if (this.ColonizedStarSystem == null)
            {
                return;
            }
        }

        if (this.ColonizedStarSystem.Empire != Gui.PlayerEmpire)
        {
            return;
        }
        if (this.ColonizedStarSystem.State == StarSystemState.Outpost)
        {
            sidePanelsWindow.ShowSidePanels(outpostRelatedSidePanels);
        }
        else if (this.ColonizedStarSystem.State == StarSystemState.Colony)
        {
            sidePanelsWindow.ShowSidePanels(colonyRelatedSidePanels);
        }

        // The hero panel is hidden again after the colony set shows it whenever the empire has no
        // active heroes. The heroes handler shows it again later if heroes appear.
        if (this.DepartmentOfEducation.ActiveHeroes.Count == 0)
        {
            sidePanelsWindow.HideSidePanel(colonyHeroSidePanel);
        }

        sidePanelsWindow.ShowTransition();

        // If star system is a Colony, show Production and Queue panel
        if (this.ColonizedStarSystem.State == StarSystemState.Colony)
        {
            starSystemConstructiblePanel.Show();
            starSystemQueuePanel.Show();
            starSystemHangarPanel.Show();

            starSystemConstructiblePanel.RefreshNow();
            starSystemQueuePanel.RefreshNow();
            starSystemHangarPanel.RefreshNow();
        }
        else
        {
            starSystemConstructiblePanel.Hide(true);
            starSystemQueuePanel.Hide(true);
            starSystemHangarPanel.Hide(true);
        }

        IGuiOptionsService optionsService = Services.GetService<IGuiOptionsService>();
        // Restores the expanded or collapsed state saved by OnExpandCb.
        this.SetupFrameExpanders(optionsService.ExpandSystemPanels);

        // Refresh reads ColonizedStarSystem, so it must stay after the null return above.
        Refresh();

        this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
    }

    protected override void OnBeginHide(bool instant)
    {
        // The hide is made instant whenever another game screen is visible.
        instant |= Gui.GuiGameWindowService.IsAnyScreenVisible;

        base.OnBeginHide(instant);

        sidePanelsWindow.HideSidePanels(outpostRelatedSidePanels);
        sidePanelsWindow.HideSidePanels(colonyRelatedSidePanels);

        starSystemConstructiblePanel.Hide();
        starSystemQueuePanel.Hide();
        starSystemHangarPanel.Hide();

        // Unbinding here clears ColonizedStarSystem, so the next show binds from the focused node.
        UnbindStarSystemNode();
    }

    /// <summary>
    /// Cancels any drag still in progress so it cannot outlive the screen.
    /// </summary>
    protected override void OnEndHide()
    {
        DragDropWindow dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
        if (dragDropWindow.IsDragDropInProgress)
        {
            dragDropWindow.CancelDragDrop();
        }

        base.OnEndHide();
    }
    #endregion

    #region Binding and Refresh
    /// <summary>
    /// Looks up the player's colonized system at the node's position. If the repository is missing
    /// or already released, ColonizedStarSystem keeps its current value. An outpost also binds the
    /// constructible and queue panels, even though OnBeginShow keeps them hidden for outposts.
    /// </summary>
    protected void BindStarSystemNode(StarSystemNode starSystemNode)
    {
        Gui.AssertNotNull(starSystemNode);

        this.StarSystemNode = starSystemNode;

        if(this.ColonizedStarSystemRepository != null && this.ColonizedStarSystemRepository.Target != null)
        {
            this.ColonizedStarSystem = this.ColonizedStarSystemRepository.Target.GetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition);
        }

        if (this.ColonizedStarSystem != null)
        {
            colonyInfoSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
    
            if (this.ColonizedStarSystem.State == StarSystemState.Outpost)
            {
                outpostInfoSidePanel.Bind(this.ColonizedStarSystem);
                starSystemConstructiblePanel.Bind(this.ColonizedStarSystem);
                starSystemQueuePanel.Bind(this.ColonizedStarSystem);
            }

            if (this.ColonizedStarSystem.State == StarSystemState.Colony)
            {
                colonyPopulationSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
                colonyHeroSidePanel.Bind(this.StarSystemNode, this.ColonizedStarSystem);
                starSystemConstructiblePanel.Bind(this.ColonizedStarSystem);
                starSystemQueuePanel.Bind(this.ColonizedStarSystem);
                representativesStarSystemSidePanel.Bind(this.ColonizedStarSystem);
                spaceportStarSystemSidePanel.Bind(this.ColonizedStarSystem.Spaceport);
            }

            SelectHangarGarrison();
        }
    }

    /// <summary>
    /// The hangar panel is not unbound directly. Its garrison is dropped through
    /// UnselectHangarGarrison and the Remove event. Clearing ColonizedStarSystem last goes through
    /// its setter, which removes the system and education handlers.
    /// </summary>
    protected void UnbindStarSystemNode()
    {
        starSystemConstructiblePanel.Unbind();
        starSystemQueuePanel.Unbind();
        UnselectHangarGarrison();
        colonyInfoSidePanel.Unbind();
        outpostInfoSidePanel.Unbind();
        colonyPopulationSidePanel.Unbind();
        colonyHeroSidePanel.Unbind();
        representativesStarSystemSidePanel.Unbind();
        spaceportStarSystemSidePanel.Unbind();

        this.StarSystemNode = null;
        this.ColonizedStarSystem = null;
    }

    /// <summary>
    /// The previous and next buttons are enabled only with more than one colonized system, the same
    /// count at which CycleStarSystemHelper starts switching.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        DepartmentOfTheInterior departmentOfTheInterior = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        PreviousSystemButton.Enable = departmentOfTheInterior.ColonizedStarSystems.Count > 1;
        NextSystemButton.Enable = departmentOfTheInterior.ColonizedStarSystems.Count > 1;
    }
    #endregion

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();

        if (this.ConstructionFeedbackFrame.Visible && !this.ConstructionFeedbackFrame.ModifiersRunning)
        {
            this.ConstructionFeedbackFrame.Visible = false;
        }
    }

    #region selection

    /// <summary>
    /// Blocks cycling only while a galaxy view level transition is running. A view that is not a
    /// galaxy view does not block it.
    /// </summary>
    private static bool CanCycleStarSystem(IViewService viewService)
    {
        GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
        if (galaxyView != null && galaxyView.GalaxyViewLevelTransitionCurrent != null && galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The hangar is added to both lists and announced with an Add event, so listeners such as the
    /// hangar panel can pick it up.
    /// </summary>
    private void SelectHangarGarrison()
    {
       DepartmentOfDefense departmentOfDefense = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
       if (departmentOfDefense != null)
       {
            Hangar hangar = departmentOfDefense.GetHangar(this.ColonizedStarSystem);
            Garrisons.Add(hangar);
            SelectedGarrisons.Add(hangar);
            OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Add, hangar);
        }
    }

    /// <summary>
    /// Acts only when exactly one garrison is selected. It clears both lists before raising Remove
    /// for that garrison.
    /// </summary>
    private void UnselectHangarGarrison()
    {
        if (SelectedGarrisons.Count == 1)
        {
            Garrison hangar = SelectedGarrisons[0];

            this.Garrisons.Clear();
            this.SelectedGarrisons.Clear();

            OnSelectedGarrisonsCollectionChanged(CollectionChangeAction.Remove, hangar);
        }
    }

    public event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

    #endregion

    #region events cb

    /// <summary>
    /// Does nothing while hidden. It keeps the node, then rebinds it for the new player empire
    /// between an instant hide and a show.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire empire)
    {
        if (!Visible)
        {
            return;
        }

        // The node is copied first because UnbindStarSystemNode sets StarSystemNode to null.
        if (this.StarSystemNode != null)
        {
            StarSystemNode starSystemNode = this.StarSystemNode;

            Gui.GuiService.HideWindow(this, true);

            UnbindStarSystemNode();
            BindStarSystemNode(starSystemNode);

            Gui.GuiService.ShowWindow(this, false);
        }
    }

    /// <summary>
    /// The hide is instant only when a new node follows. A null node just unbinds and leaves the
    /// screen hidden. Passing visible as false binds the new node without showing the screen.
    /// </summary>
    private void OnFocusedStarSystemNodeChanged(StarSystemNode starSystemNode, bool visible = true)
    {
        Gui.GuiService.HideWindow(this, (starSystemNode != null));

        UnbindStarSystemNode();

        if (starSystemNode != null)
        {
            BindStarSystemNode(starSystemNode);
    
            if (visible)
            {
                Gui.GuiService.ShowWindow(this, false);
            }
        }
    }

    private void OnSelectedGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        // The null check skips raising the event when there are no subscribers.
        if (SelectedGarrisonsCollectionChanged != null)
        {
            SelectedGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    #endregion

    #region callbacks


    private bool CanPerformTransition()
    {
        GalaxyView galaxyView = viewService.Target.CurrentView as GalaxyView;
        if (galaxyView != null && galaxyView.GalaxyViewLevelTransitionCurrent != null && galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning)
        {
            return false;
        }
        return true;
    }

    private void OnMoveToPreviousSystemCb(GameObject obj = null)
    {
        if (CycleStarSystemHelper(viewService.Target, ColonizedStarSystem, false))
        {
            // The constructible panel's filter is kept only when a switch was actually requested.
            starSystemConstructiblePanel.KeepFilterForNextShow = true;
        }
    }

    private void OnMoveToNextSystemCb(GameObject obj = null)
    {
        if (CycleStarSystemHelper(viewService.Target, ColonizedStarSystem, true))
        {
            starSystemConstructiblePanel.KeepFilterForNextShow = true;
        }
    }

    /// <summary>
    /// Toggles each expander and flips the stored option, so the next show restores the same state
    /// through SetupFrameExpanders.
    /// </summary>
    private void OnExpandCb(GameObject obj = null)
    {
        GuiFrameExpander[] frameExpanders = GetComponentsInChildren<GuiFrameExpander>();
        for (int i = 0; i < frameExpanders.Length; i++)
        {
            GuiFrameExpander guiFrameExpander = frameExpanders[i];
            guiFrameExpander.ToggleExpansion();
        }

        IGuiOptionsService optionsService = Services.GetService<IGuiOptionsService>();
        optionsService.ExpandSystemPanels = !optionsService.ExpandSystemPanels;
    }

    /// <summary>
    /// Closing by the title button goes through the same path as the Exit input.
    /// </summary>
    private void OnTitleCloseCb(GameObject obj = null)
    {
        HandleInput(InputAction.Exit);
    }

    /// <summary>
    /// Reopens the screen so OnBeginShow picks the side panels for the new state. Any state other
    /// than Outpost or Colony leaves the screen hidden.
    /// </summary>
    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (!Visible || e.ColonizedStarSystem.Empire != Gui.PlayerEmpire)
        {
            return;
        }

        Gui.GuiService.HideWindow(this, true);
        if (e.State == StarSystemState.Outpost || e.State == StarSystemState.Colony)
        {
            Gui.GuiService.ShowWindow(this, false);
        }
    }

    /// <summary>
    /// Reacts only when the changed element is the bound system. The node is saved before unbinding
    /// so it can be rebound. A removal leaves the screen hidden and unbound.
    /// </summary>
    private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
        if (colonizedStarSystem == this.ColonizedStarSystem)
        {
            StarSystemNode starSystemNode = this.StarSystemNode;

            Gui.GuiService.HideWindow(this, true);

            UnbindStarSystemNode();
            if (e.Action != CollectionChangeAction.Remove)
            {
                BindStarSystemNode(starSystemNode);
                Gui.GuiService.ShowWindow(this, false);
            }
        }
    }

    /// <summary>
    /// Shows the spaceport panel as soon as a recipe improvement change makes it showable, without
    /// waiting for the next show.
    /// </summary>
    private void ColonizedStarSystem_RecipeImprovementCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (!spaceportStarSystemSidePanel.Shown && spaceportStarSystemSidePanel.CanBeShown())
        {
            sidePanelsWindow.ShowSidePanel(spaceportStarSystemSidePanel);
            spaceportStarSystemSidePanel.RefreshNow();
        }

    }

    /// <summary>
    /// Keeps the hero panel in step with the active hero count while the screen is visible. It
    /// hides the panel at zero heroes and shows and refreshes it when the first hero appears.
    /// </summary>
    private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, System.EventArgs e)
    {
        if (Visible)
        {
            if (this.DepartmentOfEducation.ActiveHeroes.Count == 0 && colonyHeroSidePanel.Visible)
            {
                sidePanelsWindow.HideSidePanel(colonyHeroSidePanel);
            }
            else if (this.DepartmentOfEducation.ActiveHeroes.Count > 0 && !colonyHeroSidePanel.Visible)
            {
                sidePanelsWindow.ShowSidePanel(colonyHeroSidePanel);
                colonyHeroSidePanel.RefreshNow();
            }
        }
    }

    #endregion
    /// <summary>
    /// Every assignment moves the collection-changed subscription from the old target, if it is
    /// still alive, to the new one.
    /// </summary>
    private WeakReference<IColonizedStarSystemRepositoryService> ColonizedStarSystemRepository
    {
        get
        {
            return this.privateColonizedStarSystemRepository;
        }
        set
        {
            if (this.privateColonizedStarSystemRepository != null && this.privateColonizedStarSystemRepository.Target != null)
            {
                this.privateColonizedStarSystemRepository.Target.OnColonizedStarSystemCollectionChanged -= this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
            }
            this.privateColonizedStarSystemRepository = value;
            if (this.privateColonizedStarSystemRepository != null && this.privateColonizedStarSystemRepository.Target != null)
            {
                this.privateColonizedStarSystemRepository.Target.OnColonizedStarSystemCollectionChanged += this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
            }
        }
    }
}
