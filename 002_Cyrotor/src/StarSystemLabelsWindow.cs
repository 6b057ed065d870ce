/*
 * Keeps one pooled label per galaxy game node, pairing starSystemLabels[i] with gameNodes[i] after
 * the nodes are sorted by descending galaxy Y. OnGameCreated fills and binds that pool, then waits
 * for the encounter, layer and pirate services, whose setters hook their change events;
 * OnGameReleasing unbinds the labels and detaches those handlers. Each Refresh, and each frame the
 * camera has moved, recomputes culling from the galaxy entities, then visibility for the looking
 * empire and screen placement. Content updates only mark shown labels dirty. The player's
 * departments are swapped as a set, and all their events funnel into RefreshLabelsContent.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class StarSystemLabelsWindow : GuiWindow
{
    public float MinimumLabelWidth = 42f;
    public float MaximumLabelWidth = 84f;
    public float OffsetDueToMinorFactionButton = 24f;

    public Transform StarSystemLabelPrefab;

    public float StarPoleBottomOffsetFactor;
    public float LabelHeightFactor;
    public float MaximumPoleHeight;

    /// <summary>
    /// Assigned when Load's wait for the camera service completes and cleared in Unload. Label
    /// placement reads the camera through its Target.
    /// </summary>
    private WeakReference<ICameraService> cameraService;
    private WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;
    private WeakReference<ILayerService> privateLayerService;
    private IPiratesManagementService privatePirateService;
    private DepartmentOfScience privatePlayerDepartmentOfScience;
    private DepartmentOfCommerce privatePlayerDepartmentOfCommerce;
    private DepartmentOfTheTreasury privatePlayerDepartmentOfTheTreasury;
    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;
    private DepartmentOfInternalAffairs privateDepartmentOfInternalAffairs;
    /// <summary>
    /// True from OnGameReleasing until the end of the next OnGameCreated, so SpecificUpdate leaves
    /// labels and services alone while no game is bound.
    /// </summary>
    private bool gameHasBeenReleased;
    private GuiBlurBackground[] blurs;
    /// <summary>
    /// Label pool. It only grows, through InstantiateLabel, and persists between games so later
    /// games reuse earlier labels. Loops bounded by gameNodes.Count rely on it holding at least
    /// that many entries.
    /// </summary>
    private List<StarSystemLabel> starSystemLabels = new List<StarSystemLabel>();
    private List<GameNode> gameNodes = new List<GameNode>();
    /// <summary>
    /// Last camera position seen by SpecificUpdate. An unchanged position skips the per-frame
    /// culling and placement pass.
    /// </summary>
    private Vector3 previousCameraPosition = Vector3.zero;

    #region Game properties

    /// <summary>
    /// Each Real value scales its serialized field by the current upscale factor. At a factor of 2,
    /// the minimum label width of 42 becomes 84.
    /// </summary>
    public float RealStarPoleBottomOffsetFactor
    {
        get
        {
            return this.StarPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public float RealLabelHeightFactor
    {
        get
        {
            return this.LabelHeightFactor * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public float RealMaximumPoleHeight
    {
        get
        {
            return this.MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public float RealMinimumLabelWidth
    {
        get
        {
            return this.MinimumLabelWidth * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public float RealMaximumLabelWidth
    {
        get
        {
            return this.MaximumLabelWidth * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public float RealOffsetDueToMinorFactionButton
    {
        get
        {
            return this.OffsetDueToMinorFactionButton * AgeUtils.CurrentUpscaleFactor();
        }
    }

    /// <summary>
    /// Set only in OnPlayerEmpireChanged and null when the player empire is not a MajorEmpire.
    /// Labels receive it to decide what that empire can see.
    /// </summary>
    public MajorEmpire LookingEmpire { get; private set; }

    /// <summary>
    /// Last descriptor received from the layer service; it is forwarded to shown labels.
    /// </summary>
    public StaticString CurrentLayerDescriptor { get; private set; }

    public DepartmentOfScience PlayerDepartmentOfScience
    {
        get
        {
            return this.privatePlayerDepartmentOfScience;
        }
        // Each department setter detaches from the old instance before attaching to the new one.
        // Reassigning therefore never doubles a handler, and assigning null leaves no subscription
        // behind.
        set
        {
            if (this.privatePlayerDepartmentOfScience != null)
            {
                this.privatePlayerDepartmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            }
            this.privatePlayerDepartmentOfScience = value;
            if (this.privatePlayerDepartmentOfScience != null)
            {
                this.privatePlayerDepartmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }
        }
    }

    public DepartmentOfCommerce PlayerDepartmentOfCommerce
    {
        get
        {
            return this.privatePlayerDepartmentOfCommerce;
        }
        set
        {
            if (this.privatePlayerDepartmentOfCommerce != null)
            {
                this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
                this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged -= this.DepartmentOfCommerce_TradingCompanyStructureCreated;
            }
            this.privatePlayerDepartmentOfCommerce = value;
            if (this.privatePlayerDepartmentOfCommerce != null)
            {
                this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
                this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged += this.DepartmentOfCommerce_TradingCompanyStructureCreated;
            }
        }
    }

    public DepartmentOfTheTreasury PlayerDepartmentOfTheTreasury
    {
        get
        {
            return this.privatePlayerDepartmentOfTheTreasury;
        }
        set
        {
            if (this.privatePlayerDepartmentOfTheTreasury != null)
            {
                this.privatePlayerDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privatePlayerDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
            this.privatePlayerDepartmentOfTheTreasury = value;
            if (this.privatePlayerDepartmentOfTheTreasury != null)
            {
                this.privatePlayerDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privatePlayerDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }
    public DepartmentOfForeignAffairs PlayerDepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }
        set
        {
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }
            this.privateDepartmentOfForeignAffairs = value;
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }
        }
    }

    public DepartmentOfInternalAffairs PlayerDepartmentOfInternalAffairs
    {
        get
        {
            return this.privateDepartmentOfInternalAffairs;
        }
        set
        {
            if (this.privateDepartmentOfInternalAffairs != null)
            {
                // Both detaching and attaching go through the department's QuestJournal, so the
                // journal must exist whenever a non-null department is held or assigned.
                this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange -= this.DepartmentOfInternalAffairs_QuestJournalChange;
            }
            this.privateDepartmentOfInternalAffairs = value;
            if (this.privateDepartmentOfInternalAffairs != null)
            {
                this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange += this.DepartmentOfInternalAffairs_QuestJournalChange;
            }
        }
    }

    private WeakReference<IEncounterRepositoryService> EncounterRepositoryService
    {
        get
        {
            return this.privateEncounterRepositoryService;
        }
        // The weak-reference setters touch events only while the reference still has a live
        // Target. A collected service is replaced without unsubscribing.
        set
        {
            if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
            {
                this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
            }
            this.privateEncounterRepositoryService = value;
            if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
            {
                this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
            }
        }
    }

    private WeakReference<ILayerService> LayerService
    {
        get
        {
            return this.privateLayerService;
        }
        set
        {
            if (this.privateLayerService != null && this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
            }
            this.privateLayerService = value;
            if (this.privateLayerService != null && this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
            }
        }
    }

    private IPiratesManagementService PirateService
    {
        get
        {
            return this.privatePirateService;
        }
        set
        {
            if (this.privatePirateService != null)
            {
                this.privatePirateService.MarksByEmpireCollectionChanged -= this.PirateService_MarksByEmpireCollectionChanged;
            }
            this.privatePirateService = value;
            if (this.privatePirateService != null)
            {
                this.privatePirateService.MarksByEmpireCollectionChanged += this.PirateService_MarksByEmpireCollectionChanged;
            }
        }
    }

    #endregion

    #region GuiWindow overrides

    /// <summary>
    /// Waits for the base load and then the camera service before caching the blur backgrounds that
    /// OnBeginShow and OnBeginHide toggle.
    /// </summary>
    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();
        yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate (WeakReference<ICameraService> serviceWeakRef) { this.cameraService = serviceWeakRef; });
        this.blurs = GetComponentsInChildren<GuiBlurBackground>();
    }

    protected override void Unload()
    {
        this.cameraService = null;
        base.Unload();
    }

    /// <summary>
    /// Nodes are copied and sorted first, so each label index maps to the same sorted node. Labels
    /// are created only when the pool is shorter than the node list, and every bound label starts
    /// hidden until culling shows it.
    /// </summary>
    protected override System.Collections.IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        this.gameNodes.Clear();
        for (int i = 0; i < Gui.Game.Galaxy.GameNodes.Length; i++)
        {
            this.gameNodes.Add(Gui.Game.Galaxy.GameNodes[i]);
        }

        this.gameNodes.Sort(new StarSystemLabelComparer());
        for (int index = 0; index < this.gameNodes.Count; index++)
        {
            if (index >= this.starSystemLabels.Count)
            {
                this.InstantiateLabel();
            }

            this.starSystemLabels[index].Parent = this;
            this.starSystemLabels[index].BindStarSystemNode(this.gameNodes[index]);
            this.starSystemLabels[index].Hide();
        }

        // Each service setter subscribes as its service appears. The released flag clears only
        // after all three waits finish, so per-frame updates resume with every handler in place.
        yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>(delegate (WeakReference<IEncounterRepositoryService> serviceWeakRef) { this.EncounterRepositoryService = serviceWeakRef; });
        yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>(delegate (WeakReference<ILayerService> serviceWeakRef) { this.LayerService = serviceWeakRef; });
        yield return Gui.WaitForServiceThenAssign<IPiratesManagementService>(delegate (IPiratesManagementService service)
        {
            this.PirateService = service;
        });

        this.gameHasBeenReleased = false;
    }

    /// <summary>
    /// Unbinding first and then clearing gameNodes turns every loop bounded by gameNodes.Count into
    /// a no-op. Nulling the services detaches their handlers.
    /// </summary>
    protected override void OnGameReleasing()
    {
        for (int i = 0; i < this.starSystemLabels.Count; i++)
        {
            this.starSystemLabels[i].UnbindStarSystemNode();
        }

        this.gameNodes.Clear();
        this.LayerService = null;
        this.EncounterRepositoryService = null;
        this.PirateService = null;
        this.gameHasBeenReleased = true;
        base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        for (int i = 0; i < this.blurs.Length; i++)
        {
            this.blurs[i].AgeTransform.Visible = true;
        }

        // Marking the window dirty schedules a Refresh, which recomputes culling, placement and
        // content for the newly shown window.
        base.Dirty = true;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        for (int i = 0; i < this.blurs.Length; i++)
        {
            this.blurs[i].AgeTransform.Visible = false;
        }

        // Forcing every label to culled-out makes the following pass hide all of them, whatever
        // the galaxy culling says.
        this.MarkLabelsCulledOut();
        this.RefreshLabelsVisibilityAndPosition();
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Order matters here. Culling flags feed the visibility pass, and content dirtying reaches
        // only the labels that pass left shown.
        this.MarkLabelsCulling();
        this.RefreshLabelsVisibilityAndPosition();
        this.RefreshLabelsContent();
    }

    protected override void SpecificUpdate()
    {
        if (this.gameHasBeenReleased)
        {
            return;
        }

        base.SpecificUpdate();

        // Only camera movement triggers the culling and placement pass here. Content changes
        // arrive through Refresh and the event handlers.
        Vector3 currentCameraPosition = this.cameraService.Target.Camera.transform.position;
        if (this.previousCameraPosition == currentCameraPosition)
        {
            return;
        }

        this.previousCameraPosition = currentCameraPosition;
        this.MarkLabelsCulling();
        this.RefreshLabelsVisibilityAndPosition();
    }

    #endregion

    #region Level of Detail

    /// <summary>
    /// Culled-out labels are hidden outright. The rest decide their visibility against
    /// LookingEmpire, and only those left shown are repositioned and resized for the camera.
    /// </summary>
    private void RefreshLabelsVisibilityAndPosition()
    {
        for (int i = 0; i < this.gameNodes.Count; ++i)
        {
            StarSystemLabel starSystemLabel = this.starSystemLabels[i];
            if (starSystemLabel.CulledIn == false)
            {
                starSystemLabel.Hide();
                continue;
            }

            starSystemLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
            if (!starSystemLabel.Shown)
            {
                continue;
            }

            starSystemLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
        }
    }

    /// <summary>
    /// Only shown labels are marked dirty; hidden ones are skipped. If the pool is shorter than the
    /// node list, it logs a warning and stops at the first missing label.
    /// </summary>
    private void RefreshLabelsContent()
    {
        for (int i = 0; i < this.gameNodes.Count; ++i)
        {
            if (i >= this.starSystemLabels.Count)
            {
                Gui.LogWarning("Not enough star system labels to handle all game nodes.");
                break;
            }

            if (this.starSystemLabels[i].Shown == false)
            {
                continue;
            }

            this.starSystemLabels[i].Dirty = true;
        }
    }

    /// <summary>
    /// Reads each node's visibility from its galaxy entity's culling state, and a node with no
    /// entity or no GalaxyNode counts as culled out. When the factory service is unavailable, every
    /// label keeps its previous flag.
    /// </summary>
    private void MarkLabelsCulling()
    {
        IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        if (galaxyEntityFactoryService == null)
        {
            return;
        }

        int gameNodeCount = this.gameNodes.Count;
        for (int index = 0; index < gameNodeCount; ++index)
        {
            StarSystemLabel starSystemLabel = this.starSystemLabels[index];

            bool visible = false;
            GameObject gameObject;
            galaxyEntityFactoryService.TryGetValue(starSystemLabel.GameNode.GUID, out gameObject);
            GalaxyNode galaxyNode = gameObject != null ? gameObject.GetComponent<GalaxyNode>() : null;
            if (galaxyNode != null)
            {
                visible = ((IGalaxyEntityWithCulling)galaxyNode).Visible;
            }

            starSystemLabel.CulledIn = visible;
        }
    }

    private void MarkLabelsCulledOut()
    {
        for (int i = 0; i < this.gameNodes.Count; ++i)
        {
            this.starSystemLabels[i].CulledIn = false;
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Instantiates the prefab as a child of this window and appends it, so the new label's index
    /// equals the previous pool count.
    /// </summary>
    private StarSystemLabel InstantiateLabel()
    {
        StarSystemLabel component = base.AgeTransform.InstantiateChild<StarSystemLabel>(this.StarSystemLabelPrefab, "Child");
        this.starSystemLabels.Add(component);
        return component;
    }
    #endregion
    #region Event handler
    /// <summary>
    /// All five departments are cleared before the new empire is read, so handlers leave the old
    /// empire even when the new one is not a MajorEmpire. In that case LookingEmpire becomes null
    /// and no refresh is requested.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        PlayerDepartmentOfScience = null;
        PlayerDepartmentOfCommerce = null;
        PlayerDepartmentOfTheTreasury = null;
        PlayerDepartmentOfForeignAffairs = null;
        PlayerDepartmentOfInternalAffairs = null;
        this.LookingEmpire = playerEmpire as MajorEmpire;
        if (this.LookingEmpire != null)
        {
            PlayerDepartmentOfScience = this.LookingEmpire.GetAgency<DepartmentOfScience>();
            PlayerDepartmentOfCommerce = this.LookingEmpire.GetAgency<DepartmentOfCommerce>();
            PlayerDepartmentOfTheTreasury = this.LookingEmpire.GetAgency<DepartmentOfTheTreasury>();
            PlayerDepartmentOfForeignAffairs = this.LookingEmpire.GetAgency<DepartmentOfForeignAffairs>();
            PlayerDepartmentOfInternalAffairs = this.LookingEmpire.GetAgency<DepartmentOfInternalAffairs>();
            base.Dirty = true;
        }
    }

    /// <summary>
    /// Only shown labels receive the new descriptor here; hidden labels are skipped.
    /// </summary>
    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
        for (int index = 0; index < this.gameNodes.Count; index++)
        {
            if (this.starSystemLabels[index].Shown == false)
            {
                continue;
            }

            this.starSystemLabels[index].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
        }
    }

    private void PirateService_MarksByEmpireCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // Only attack-system pirate actions affect labels; any other element is ignored.
        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = e.Element as AttackSystemPirateDiplomaticAction;
        if (attackSystemPirateDiplomaticAction == null)
        {
            return;
        }

        // On add, the target colony identifies a single label: the first one whose main colonized
        // system has the same GUID. That label is dirtied only if shown, and the search ends
        // there.
        if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
        {
            ColonizedStarSystem colonizedStarSystem = attackSystemPirateDiplomaticAction.GetTargetColony();
            if (colonizedStarSystem != null)
            {
                for (int i = 0; i < this.gameNodes.Count; ++i)
                {
                    if (i >= this.starSystemLabels.Count)
                    {
                        Gui.LogWarning("Not enough star system labels to handle all game nodes.");
                        break;
                    }

                    if (this.starSystemLabels[i].MainColonizedStarSystem == null)
                    {
                        continue;
                    }

                    if (this.starSystemLabels[i].MainColonizedStarSystem.GUID == colonizedStarSystem.GUID)
                    {
                        if (this.starSystemLabels[i].Shown)
                        {
                            this.starSystemLabels[i].Dirty = true;
                        }

                        return;
                    }
                }
            }
        }
        else if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
        {
            // On removal the target is not looked up, so every shown label whose pirate mark group
            // is visible is dirtied to re-check its marks.
            for (int i = 0; i < this.gameNodes.Count; ++i)
            {
                if (i >= this.starSystemLabels.Count)
                {
                    Gui.LogWarning("Not enough star system labels to handle all game nodes.");
                    break;
                }

                if (this.starSystemLabels[i].MainColonizedStarSystem == null)
                {
                    continue;
                }

                if (!this.starSystemLabels[i].Shown || !this.starSystemLabels[i].PirateMarkGroup.Visible)
                {
                    continue;
                }

                this.starSystemLabels[i].Dirty = true;
            }
        }
    }

    /// <summary>
    /// Looks up the changed encounter and dirties the first shown label whose node is the
    /// encounter's orbit. GUIDs missing from the repository are ignored.
    /// </summary>
    private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
    {
        Encounter encounter;
        if (!this.EncounterRepositoryService.Target.TryGetValue(e.EncounterGUID, out encounter))
        {
            return;
        }

        for (int i = 0; i < this.gameNodes.Count; ++i)
        {
            if (this.starSystemLabels[i].GameNode.GUID != encounter.Orbit.GUID || !this.starSystemLabels[i].Shown)
            {
                continue;
            }

            this.starSystemLabels[i].Dirty = true;
            return;
        }
    }

    /// <summary>
    /// This handler and the department handlers below only re-dirty the content of shown labels.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement e)
    {
        this.RefreshLabelsContent();
    }
 
    private void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e)
    {
        this.RefreshLabelsContent();
    }
 
    private void DepartmentOfCommerce_TradingCompanyStructureCreated(object sender, TradingCompanyStructureCollectionChangedEventArgs e)
    {
        this.RefreshLabelsContent();
    }
 
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        this.RefreshLabelsContent();
    }
 
    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, System.EventArgs e)
    {
        this.RefreshLabelsContent();
    }

    private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        this.RefreshLabelsContent();
    }
    private void DepartmentOfInternalAffairs_QuestJournalChange(object sender, QuestJournalChangeEventArgs e)
    {
        this.RefreshLabelsContent();
    }

    /// <summary>
    /// Marks the window dirty so the next Refresh re-runs culling, placement and content.
    /// </summary>
    private void OnApplyHighDefinition(float scale)
    {
        base.Dirty = true;
    }

    #endregion

    #region StarSystemLabelComparer

    /// <summary>
    /// Orders nodes by descending galaxy Y. A left Y of 10 against a right Y of 3 gives -(1) = -1,
    /// so the Y 10 node sorts first. Equal Y returns 0, and List.Sort does not keep such nodes in
    /// their original order.
    /// </summary>
    private class StarSystemLabelComparer : IComparer<GameNode>
    {
        public int Compare(GameNode left, GameNode right)
        {
            GalaxyPosition leftPosition = left.GalaxyPosition;
            return -leftPosition.Y.CompareTo(right.GalaxyPosition.Y);
        }
    }

    #endregion
}
