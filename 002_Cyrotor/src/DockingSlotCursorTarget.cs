/*
 * Represents the docked fleets of one empire at one game node as a single selectable and
 * highlightable target. Init sets the empire and node and finds the hangar at that node; AddFleet
 * and ClearFleet fill the fleet list and raise GalaxyGarrisonsCollectionChanged. The slot's model
 * comes from the non-labelled fleet with the highest visual score, tinted with the empire colour
 * and a GPU colour slot index taken in Awake. Each frame, raid and root effects are created or
 * destroyed from the state of the unlabelled fleets. Selection is kept in step with the linked
 * hangar target, and a first selection by the active player's empire makes unexplored links from
 * the node blink. Release frees the colour slot and the feedback, and drops the references that
 * Init set.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using UnityEngine;

using CursorTargetBase = Cyrotor.Unity.View.CursorTarget;
using Diagnostics = Cyrotor.Diagnostics;

#endregion


public class DockingSlotCursorTarget : CursorTarget, IGalaxyGarrisonContainer, IComparable<DockingSlotCursorTarget>, IComparable, IEmpireProvider
{
    #region Class Data

    /// <summary>
    /// Key sent to the mouse cursor service while this slot is highlighted.
    /// </summary>
    private static readonly StaticString ClassNameMouseKey = "DockingSlotCursorTarget";
    private static readonly string DockedFleetMapping = "ClassDockedFleet.Body";
    /// <summary>
    /// Shared across all slots. It gives each instance a distinct id in order of first sighting in
    /// Awake, which CompareTo uses.
    /// </summary>
    private static ObjectIDGenerator comparisonIdGenerator = new ObjectIDGenerator();

    #endregion

    #region Fields

    public Transform QuestMarkerAnchor;

    private GameObject raidSystemFXObject;
    private GameObject rootSystemFXObject;

    [SerializeField]
    private GameObject selectorGameObject;

    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;
    private IGPUColorEvolutionService colorEvolutionService;
    private bool loaded;
    private long comparisonId;
    private GameObject visualObject;
    private GameObject visualPrefab;
    private ReadOnlyCollection<GalaxyFleet> readOnlyGalaxyFleets;
    private GalaxyGarrison galaxyHangar;
    /// <summary>
    /// GPU colour slot index, or -1 when no slot is held; the -1 guard stops the slot being freed
    /// twice by Release and OnDestroy.
    /// </summary>
    private int statusColorIndex = -1;
    private List<GalaxyFleet> galaxyFleets = new List<GalaxyFleet>();
    private List<GalaxyFleet> additionalGalaxyFleets = new List<GalaxyFleet>();

    #endregion

    #region Properties

    public event CollectionChangeEventHandler GalaxyGarrisonsCollectionChanged;
    public Empire Empire { get; private set; }
    public GameNode GameNode { get; private set; }

    /// <summary>
    /// Looked up lazily because the hangar can be created after Init; each get tries again while
    /// none has been found.
    /// </summary>
    public GalaxyGarrison GalaxyHangar
    {
        get
        {
            if (this.galaxyHangar == null)
            {
                this.RetrieveGalaxyHangar();
            }

            return this.galaxyHangar;
        }
    }

    /// <summary>
    /// The hangar's cursor target, or null when there is no hangar or a docked fleet carries an
    /// attached mothership.
    /// </summary>
    public IGalaxyGarrisonContainer LinkedContainer
    {
        get
        {
            if (this.GalaxyHangar == null ||
                this.ContainsAttachedMothership)
            {
                return null;
            }
            return this.GalaxyHangar.GetComponent<GalaxyHangarCursorTarget>();
        }
    }

    /// <summary>
    /// True if any docked fleet has a mothership that reports IsAttached; non-fleet garrisons are
    /// skipped.
    /// </summary>
    public bool ContainsAttachedMothership
    {
        get
        {
            for (int i = 0; i < this.galaxyFleets.Count; i++)
            {
                Fleet fleet = this.galaxyFleets[i].Garrison as Fleet;
                if (fleet != null)
                {
                    Mothership mothership = Mothership.GetMothershipInFleet(fleet);
                    if (mothership != null && mothership.IsAttached)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public bool ContainsAutomatedFleets
    {
        get
        {
            for (int i = 0; i < this.GalaxyFleets.Count; i++)
            {
                if (this.GalaxyFleets[i].Fleet.IsAutomated)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public ReadOnlyCollection<GalaxyFleet> GalaxyFleets
    {
        get
        {
            // Built once and cached. The read-only wrapper reads the live list, so later AddFleet
            // or ClearFleet calls show through it.
            return this.readOnlyGalaxyFleets ?? (this.readOnlyGalaxyFleets = this.galaxyFleets.AsReadOnly());
        }
    }

    /// <summary>
    /// Lazy order: docked fleets, then the hangar unless an attached mothership is present, then
    /// additional fleets. The hangar lookup runs during enumeration.
    /// </summary>
    public IEnumerable<GalaxyGarrison> GalaxyGarrisons
    {
        get
        {
            for (int i = 0; i < this.galaxyFleets.Count; i++)
            {
                yield return this.galaxyFleets[i];
            }

            if (!this.ContainsAttachedMothership)
            {
                if (this.galaxyHangar == null)
                {
                    this.RetrieveGalaxyHangar();
                }

                if (this.galaxyHangar != null)
                {
                    yield return this.galaxyHangar;
                }
            }

            for (int i = 0; i < this.additionalGalaxyFleets.Count; i++)
            {
                yield return this.additionalGalaxyFleets[i];
            }
        }
    }

    public FleetDockingDiplomaticGroup DiplomaticGroup { get; set; }
    #endregion

    #region Methods

    public void Init(Empire empire, GameNode gameNode)
    {
        this.Empire = empire;
        this.GameNode = gameNode;
        // Empire and GameNode must be set before this lookup, which reads both without null
        // checks.
        this.RetrieveGalaxyHangar();
    }

    public void AddFleet(GalaxyFleet galaxyFleet)
    {
        this.galaxyFleets.Add(galaxyFleet);
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Add, galaxyFleet);
    }

    public void AddAdditionalFleet(GalaxyFleet galaxyFleet)
    {
    }

    public void ClearFleet()
    {
        this.galaxyFleets.Clear();
        this.additionalGalaxyFleets.Clear();
        // A Refresh event with a null element tells listeners to rebuild from the whole
        // collection.
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Refresh, null);
    }

    public bool HasAnyGalaxyFleetToDisplay()
    {
        // True as soon as one fleet has its label hidden; RefreshVisual applies the same test.
        return this.GetFirstGalaxyFleetToDisplay() != null;
    }

    /// <summary>
    /// Chooses among fleets that still exist and have no visible label. Ties keep the earlier
    /// fleet: scores 2, 5, 5 pick the second. With no candidate, the current model is removed.
    /// </summary>
    public void RefreshVisual()
    {
        float highestScore = float.MinValue;
        Fleet firstFleetToDisplay = null;
        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            if (this.galaxyFleets[i] && !this.galaxyFleets[i].IsLabelVisible)
            {
                Fleet fleet = this.galaxyFleets[i].Fleet;
                float score = fleet.GetHighestVisualScore();
                if (score > highestScore)
                {
                    highestScore = score;
                    firstFleetToDisplay = fleet;
                }
            }
        }

        if (firstFleetToDisplay != null)
        {
            this.UpdateVisual(firstFleetToDisplay);
        }
        else
        {
            this.ClearVisual();
        }
    }

    public void SetVisible(bool labelVisible, bool meshVisible)
    {
        // Holds the active state before the change. Registration follows label visibility, while
        // the object is only active when both label and mesh are visible.
        bool statusChange = this.gameObject.activeSelf;
        this.gameObject.SetActive(labelVisible && meshVisible);
        this.RefreshVisual();
        if (!statusChange && labelVisible)
        {
            IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IVisibleDockingSlotRepositoryService>();
            Gui.AssertNotNull(visibleDockingSlotRepositoryService);
            visibleDockingSlotRepositoryService.Register(this);
        }
        else if (statusChange && !labelVisible)
        {
            IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IVisibleDockingSlotRepositoryService>();
            Gui.AssertNotNull(visibleDockingSlotRepositoryService);
            visibleDockingSlotRepositoryService.Unregister(this);
        }
    }

    /// <summary>
    /// Validates the fleet for selection.
    /// </summary>
    /// <returns><c>true</c> if the  selection is validated, <c>false</c> otherwise.</returns>
    public override bool ValidateSelection()
    {
        // Any automated fleet in the slot blocks selection, whatever the base would decide.
        if (this.ContainsAutomatedFleets)
        {
            return false;
        }

        return base.ValidateSelection();
    }

    /// <summary>
    /// Validates the fleet for highlight.
    /// </summary>
    /// <returns><c>true</c> if the fleet highlight is validated, <c>false</c> otherwise.</returns>
    public override bool ValidateHighlight()
    {
        // Same rule as selection: automated fleets make the slot non-highlightable.
        if (this.ContainsAutomatedFleets)
        {
            return false;
        }

        return base.ValidateHighlight();
    }

    public void OnHangarSelectionChanged(bool selected)
    {
        // Passes the current Selected as the previous state, so the hangar's change is applied to
        // this slot's feedback and side effects.
        this.OnSelectionChanged(this.Selected, selected);
    }
    public override int CompareTo(object obj)
    {
        DockingSlotCursorTarget dockingSlotCursorTarget = obj as DockingSlotCursorTarget;
        if (dockingSlotCursorTarget == null)
        {
            // Any object that is not a docking slot, null included, compares as smaller, so this
            // slot sorts after it.
            return 1;
        }

        return this.CompareTo(dockingSlotCursorTarget);
    }
    public int CompareTo(DockingSlotCursorTarget other)
    {
        // Orders slots by the id given in Awake, so sorting follows the order in which slots first
        // woke.
        return this.comparisonId.CompareTo(other.comparisonId);
    }

    public override void Release()
    {
        // Freed here as well as in OnDestroy; resetting to -1 keeps the second path from freeing
        // the slot again.
        if (this.statusColorIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
        }
        if (this.highlightAndSelectionFeedback != null)
        {
            this.highlightAndSelectionFeedback.Release();
            this.highlightAndSelectionFeedback = null;
        }
        this.colorEvolutionService = null;
        this.galaxyHangar = null;
        this.GameNode = null;
        this.Empire = null;
        this.DestroyRaidSystemFXObject();

        base.Release();
    }

    protected void CreateOrRegenerateRaidSystemFXIFN()
    {
        IGalaxyEntityMappingService galaxyEntityMappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        if (galaxyEntityMappingService == null)
        {
            return;
        }

        // Created at most once; UpdateRaidSystemFXState also only calls this when no effect
        // exists.
        if (this.raidSystemFXObject == null)
        {
            this.raidSystemFXObject = galaxyEntityMappingService.Instantiate("ClassRaidSystemFX");
            this.raidSystemFXObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;
            this.raidSystemFXObject.transform.parent = this.transform;
            // Attached under the slot with an identity local transform, so the effect sits exactly
            // on it.
            this.raidSystemFXObject.transform.localPosition = Vector3.zero;
            this.raidSystemFXObject.transform.localScale = Vector3.one;
            this.raidSystemFXObject.transform.localRotation = Quaternion.identity;
        }
    }

    protected void UpdateRaidSystemFXState()
    {
        // No effect updates before Init or after Release, when Empire is null.
        if (this.Empire == null)
        {
            return;
        }

        bool raidSystemFXRequired = false;

        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            // Fleets showing their own label are ignored; only fleets folded into the slot can
            // require the effect.
            if (this.galaxyFleets[i].IsLabelVisible)
            {
                continue;
            }

            if (this.galaxyFleets[i].Fleet != null && this.galaxyFleets[i].Fleet.IsLeeching)
            {
                raidSystemFXRequired = true;
                break;
            }
        }

        // Creates the effect when it is needed and missing, and destroys it when it is present and
        // no longer needed; otherwise nothing changes.
        if (raidSystemFXRequired && this.raidSystemFXObject == null)
        {
            this.CreateOrRegenerateRaidSystemFXIFN();
        }
        else if (!raidSystemFXRequired && this.raidSystemFXObject != null)
        {
            this.DestroyRaidSystemFXObject();
        }
    }

    protected void DestroyRaidSystemFXObject()
    {
        if (this.raidSystemFXObject != null)
        {
            DestroyImmediate(this.raidSystemFXObject);
            this.raidSystemFXObject = null;
        }
    }

    protected void CreateOrRegenerateRootSystemFXIFN()
    {
        IGalaxyEntityMappingService galaxyEntityMappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        if (galaxyEntityMappingService == null)
        {
            return;
        }

        if (this.rootSystemFXObject == null)
        {
            this.rootSystemFXObject = galaxyEntityMappingService.Instantiate("ClassRootSystemFX");
            this.rootSystemFXObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;
            this.rootSystemFXObject.transform.parent = this.transform;
            this.rootSystemFXObject.transform.localPosition = Vector3.zero;
            this.rootSystemFXObject.transform.localScale = Vector3.one;
            this.rootSystemFXObject.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Same scheme as the raid effect, driven by rooting fleets and the root effect object.
    /// </summary>
    protected void UpdateRootSystemFXState()
    {
        if (this.Empire == null)
        {
            return;
        }

        bool raidSystemFXRequired = false;

        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            if (this.galaxyFleets[i].IsLabelVisible)
            {
                continue;
            }

            if (this.galaxyFleets[i].Fleet != null && this.galaxyFleets[i].Fleet.IsRooting)
            {
                raidSystemFXRequired = true;
                break;
            }
        }

        if (raidSystemFXRequired && this.rootSystemFXObject == null)
        {
            this.CreateOrRegenerateRootSystemFXIFN();
        }
        else if (!raidSystemFXRequired && this.rootSystemFXObject != null)
        {
            this.DestroyRootSystemFXObject();
        }
    }

    protected void DestroyRootSystemFXObject()
    {
        if (this.rootSystemFXObject != null)
        {
            DestroyImmediate(this.rootSystemFXObject);
            this.rootSystemFXObject = null;
        }
    }


    /// <summary>
    /// Invoked when the behaviour is awaken.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Resolves the feedback component early; later highlight and selection handlers call
        // LoadIFN again, which does nothing once loaded.
        this.LoadIFN();

        bool firstTime;
        // firstTime is not read; only the id is kept.
        this.comparisonId = DockingSlotCursorTarget.comparisonIdGenerator.GetId(this, out firstTime);

        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
        // Takes a predefined colour slot; UpdateVisual encodes its index into the model's material
        // data.
        this.statusColorIndex = this.colorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.statusColorIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
        }
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        this.LoadIFN();
        if (highlighted)
        {
            // While highlighted, the slot's key drives the mouse cursor rules; on unhighlight
            // every key this target added is withdrawn.
            this.AddMouseKey(ClassNameMouseKey);
        }
        else
        {
            this.RemoveMouseKeyAdded();
        }

        // Unity's object truth test, so a destroyed feedback component is skipped as well as a
        // missing one.
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Highlighted = highlighted;
        }
    }

    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        base.OnSelectionChanged(previouslySelected, selected);

        this.LoadIFN();

        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Selected = selected;
        }

        // Link blinking happens only on the change to selected, not on repeated selection events.
        if (!previouslySelected && selected)
        {
            // ONLY FOR PLAYERS' EMPIRES

            IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
            // -1 when there is no active player empire; together with the empireIndex >= 0 check
            // this limits blinking to the player's own slots.
            int playerControllerEmpireIndex = (playerControllerRepositoryService != null) && (playerControllerRepositoryService.ActivePlayerController != null) && (playerControllerRepositoryService.ActivePlayerController.Empire != null) ? playerControllerRepositoryService.ActivePlayerController.Empire.Index : -1;
            int empireIndex = (this.Empire != null) ? this.Empire.Index : -1;

            GameNode gameNode = this.GameNode;
            if ((empireIndex == playerControllerEmpireIndex) && (gameNode != null) && (gameNode.Links != null) && (empireIndex >= 0))
            {
                List<Link> gameNodeLinks = gameNode.Links;
                int gameNodeLinkCount = gameNodeLinks.Count;
                for (int i = 0; i < gameNodeLinkCount; i++)
                {
                    Link link = gameNodeLinks[i];
                    GameNode extremity1 = link.ExtremityNode1;
                    GameNode extremity2 = link.ExtremityNode2;
                    // A link counts as explored when the first end's entry for this empire is
                    // non-zero and the second end is not Unrevealed; the others blink.
                    bool linkExplored = (extremity1.Exploration[empireIndex] != 0) && (extremity2.Exploration[empireIndex] != EntityExploration.State.Unrevealed);
                    if (!linkExplored)
                    {
                        GalaxyLink galaxylink = GalaxyEntity.GetGalaxyEntity(link) as GalaxyLink;
                        if (galaxylink != null)
                        {
                            galaxylink.RequestBlink();
                        }
                    }
                }
            }
        }
        if (this.GalaxyHangar != null && !this.ContainsAttachedMothership)
        {
            GalaxyHangarCursorTarget galaxyHangarCursorTarget = this.GalaxyHangar.GetComponent<GalaxyHangarCursorTarget>();
            // Forwards only when the hangar's state differs, so repeated notifications between
            // slot and hangar stop once both agree.
            if (galaxyHangarCursorTarget.Selected != selected)
            {
                galaxyHangarCursorTarget.OnDockingSlotSelectionChanged(selected);
            }
        }
    }

    protected virtual void Update()
    {
        // Effects are re-evaluated each frame because fleet states and label visibility can change
        // at any time.
        this.UpdateRaidSystemFXState();
        this.UpdateRootSystemFXState();
    }

    private void RetrieveGalaxyHangar()
    {
        // Hangar path: the empire's defense agency, then its hangar at this node, then the galaxy
        // object registered under the hangar's GUID. A miss at any step leaves the field null.
        DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
        if (departmentOfDefense != null)
        {
            Hangar hangar = departmentOfDefense.GetHangar(this.GameNode.NodePosition);
            if (hangar != null)
            {
                IGalaxyEntityFactoryService galaxyEntityFactoryService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>();
                GameObject galaxyHangarGameObject;
                if (galaxyEntityFactoryService.TryGetValue(hangar.GUID, out galaxyHangarGameObject))
                {
                    this.galaxyHangar = galaxyHangarGameObject.GetComponent<GalaxyGarrison>();
                }
            }
        }
    }

    private void OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        // Raised only when there are subscribers.
        if (this.GalaxyGarrisonsCollectionChanged != null)
        {
            this.GalaxyGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    private void LoadIFN()
    {
        if (!this.loaded)
        {
            // Requires the serialized selector object to be assigned; the component read here may
            // be absent, which the later truth tests handle.
            this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
            this.loaded = true;
        }
    }

    private GalaxyFleet GetFirstGalaxyFleetToDisplay()
    {
        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            if (!this.galaxyFleets[i].IsLabelVisible)
            {
                return this.galaxyFleets[i];
            }
        }
        return null;
    }

    private void ClearVisual()
    {
        if (this.visualObject != null)
        {
            DestroyImmediate(this.visualObject);
            this.visualObject = null;
        }

        this.visualPrefab = null;
    }

    private void UpdateVisual(IGameEntity gameEntity)
    {
        // gameEntity is passed by RefreshVisual as the chosen fleet.
        View.AssertNotNull(gameEntity);

        IGalaxyEntityMappingService galaxyEntityMappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(galaxyEntityMappingService);

        IGalaxyEntityMappingOverride galaxyEntityMappingOverride = gameEntity as IGalaxyEntityMappingOverride;
        InterpreterContext interpreterContext = null;
        // Any interpreter context the entity provides is handed to the prefab lookup; the result
        // of TryResolve is not checked.
        galaxyEntityMappingOverride.TryResolve(out interpreterContext);
        GameObject prefab = galaxyEntityMappingService.GetPrefab(gameEntity, DockingSlotCursorTarget.DockedFleetMapping, interpreterContext);
        // The same prefab means the model already matches, so nothing is rebuilt and the colours
        // are not reapplied.
        if (prefab == this.visualPrefab)
        {
            return;
        }

        if (this.visualObject != null)
        {
            DestroyImmediate(this.visualObject);
            this.visualObject = null;
        }

        this.visualPrefab = prefab;
        if (this.visualPrefab != null)
        {
            this.visualObject = Instantiate(this.visualPrefab);
            this.visualObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;
            Transform t = this.visualObject.transform;
            t.parent = this.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;

            float scale = 1f;
            if (gameEntity is Fleet)
            {
                // Fleets scale their model by their ScaleMultiplier property; other entities keep
                // scale 1.
                scale = ((Fleet)gameEntity).GetPropertyValue(SimulationProperties.Fleet.ScaleMultiplier);
            }
            t.localScale = Vector3.one * scale;
        }

        Empire empire = this.Empire;
        Color iconColor = Color.white;
        if (empire != null)
        {
            iconColor = empire.Color;
        }
        const int ByteMask = 255;
        const int ShortMask = 65280;
        // Splits the slot index into two bytes: index 300 gives red 44 and green 1. Bits above the
        // low 16 are dropped.
        Color32 encodedInfoColor = new Color32((byte)(this.statusColorIndex & ByteMask), (byte)((this.statusColorIndex & ShortMask) >> 8), 0, 0);
        if (this.visualObject != null)
        {
            // Includes inactive children, so renderers that become active later already carry the
            // colours.
            DashedMeshRenderer[] dashedMeshRenderers = this.visualObject.GetComponentsInChildren<DashedMeshRenderer>(true);
            for (int i = 0; i < dashedMeshRenderers.Length; i++)
            {
                dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, encodedInfoColor);
                dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, iconColor);
            }
        }
    }
    #endregion
}
