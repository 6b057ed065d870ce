/*
 * Drives one planet's label in the star system screen, through a bind, show, refresh and unbind
 * cycle: BindPlanet attaches the planet, its population rings and department event handlers, and
 * UnbindPlanet detaches all of them and clears the tutorial keys. Refresh rebuilds every section
 * from current game state: FIDSI values, resource deposits, improvement status, outpost progress
 * and the action buttons. The department handlers and order callbacks only set Dirty and do no
 * drawing themselves. A per-frame coroutine started in OnEndShow swaps the simple and focused
 * population rings as the cursor or a population drag moves. Button callbacks post game orders, or
 * pass the click to the owning window with SendMessage.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Cyrotor.Xna.Simulation;

/// <summary>
/// Label for one planet in the system management view; it also acts as a drop target for population
/// drags through IDragDropTarget.
/// </summary>
public class PlanetLabel_SystemManagement : PlanetLabel, IDragDropTarget
{
    /// <summary>
    /// Localization keys for the outpost tooltip and the bottom caption; RefreshOutpostProgress
    /// picks one of the three caption keys from the sign of the next population change.
    /// </summary>
    public static string OutpostColonizationTooltipDescription = "%StarSystemOutpostHelpDescription";
    public static string OutpostColonizationCaptionProgressTitle = "%OutpostColonizationCaptionProgressTitle";
    public static string OutpostColonizationCaptionRegressTitle = "%OutpostColonizationCaptionRegressTitle";
    public static string OutpostColonizationCaptionStagnantTitle = "%OutpostColonizationCaptionStagnantTitle";

    public const float PopMarkersStartAngle = -120f;
    public const float PopMarkerAngle = 24f;
    /// <summary>
    /// Longest planet name, in characters, that the rename dialog accepts.
    /// </summary>
    public const int PlanetNameMaxChars = 15;
    /// <summary>
    /// Time in seconds for a full hover fade from 0 to 1; UpdateHover scales it by the distance
    /// still left to cover.
    /// </summary>
    public const float HoverDuration = 0.2f;
    /// <summary>
    /// Spacing applied to the income table once it grows taller than the gap above the simple
    /// population ring; the default spacing comes from the widget setup.
    /// </summary>
    public const float IncomeTableVerticalSpacingReduced = -2f;

    public AgeTransform VerticalLineTop;
    public AgeTransform IncomeTable;
    public FidsiEnumerator FidsiEnumerator;
    public Transform FidsiScoreLinePrefab;
    public AgeTransform FidsiScoreTable;

    public AgeTransform PlanetRenameButton;
    public AgePrimitiveLabel PlanetTitle;
    public AgeTransform PlanetTypeGroup;
    public AgePrimitiveLabel PlanetType;
    public AgeTransform PlanetSizeGroup;
    public AgePrimitiveLabel PlanetSize;
    public AgeTransform PlanetGameplayTypeTable;
    public Transform PlanetGameplayTypePrefab;
    public AgeTransform PlanetAnomaliesTable;
    public Transform PlanetAnomalyItemPrefab;
    public AgeTransform PlanetCuriositiesTable;
    public Transform PlanetCuriosityItemPrefab;
    public Transform ResourceDepositPrefab;
    public AgeTransform ResourceDepositsGroup;
    public PlanetDepletionStatusItem PlanetDepletionStatusItem;

    public PlanetPopulationEnumeratorRadial PlanetPopulationEnumeratorSimple;
    public PlanetPopulationEnumeratorRadial PlanetPopulationEnumeratorFocused;

    public AgePrimitiveLabel PlanetStatus;
    public AgeTransform MouseCatchingBackground;

    public AgeTransform BottomGroup;
    public AgeTransform ImprovementStatus;
    public AgeTooltip ImprovementTooltip;
    public AgePrimitiveImage ImprovementImage;
    public AgePrimitiveLabel ImprovementTitle;
    public AgePrimitiveLabel ImprovementNoneLabel;
    public AgePrimitiveLabel ImprovementConstructingLabel;

    public AgePrimitiveLabel OutpostOwnerLabel;

    public AgeTransform PlanetButtonsContainer;
    public AgeTransform PlanetButtonsTable;
    public AgeControlButton ColonizeButton;
    public AgeControlButton TerraformButton;
    public AgeControlButton BuildInfrastructureButton;
    public AgeControlButton ReduceAnomalyButton;

    public AgeTransform OutpostGroup;
    public GrowthGaugeItem GrowthLine;
    public AgeTransform OutpostActionsTable;
    public AgeControlScrollView OutpostActionsScrollView;
    public Transform OutpostActionItemPrefab;
    public AgeTransform ActionsLine;
    public AgeControlToggle DecolonizeToggle;
    public AgePrimitiveLabel OutpostBottomCaption;
    
    public GuiHighlightBaseTarget PlanetPopulationHighlightTarget;
    public GuiHighlightBaseTarget PlanetLabelHighlightTarget;
    public GuiHighlightBaseTarget OutpostActionHighlightTarget;
    public GuiHighlightBaseTarget ColonizeStateHighlightTarget;
    
    public GuiValueController HoverValueController;
    public AgeModifierSet HoverModifierSet;

    /// <summary>
    /// Scratch list that RefreshPlanetGameplayTypes clears and refills on each call, so its
    /// contents match the last refresh only.
    /// </summary>
    private List<Cyrotor.StaticString> planetGameplayTypeNames = new List<StaticString>();
    /// <summary>
    /// Running outpost actions keyed by their definition. RefreshOutpostProgress fills it just
    /// before the outpost action table refresh reads it and clears it right after, so it is empty
    /// between refreshes.
    /// </summary>
    private Dictionary<OutpostActionDefinition, OutpostAction> outpostActionByDefinition = new Dictionary<OutpostActionDefinition, OutpostAction>();

    private DepartmentOfIndustry departmentOfIndustry;
    private DepartmentOfLabour departmentOfLabour;
    private DepartmentOfTheTreasury departmentOfTheTreasury;

    /// <summary>
    /// Both hold the owning window, set in BindPlanet and cleared in UnbindPlanet; the build button
    /// callbacks send their click messages to buildClient.
    /// </summary>
    private GameObject dragClient;
    private GameObject buildClient;

    private IColonizedStarSystemRepositoryService colonizedStarSystemRepository;

    private bool hovered;

    /// <summary>
    /// Shared failure list. Each method that uses it clears it first, so it only ever holds the
    /// reasons from the most recent check.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    private List<string> fidsiSymbols = new List<string>();
    /// <summary>
    /// Last planet state given to the colonize state highlight target; the target is specified
    /// again only when the state changes.
    /// </summary>
    private PlanetLabel.PlanetState previousState;
    /// <summary>
    /// Each tutorial key is non-null exactly while it is registered with the tutorial service; it
    /// is set when the key is added and reset to null when it is removed.
    /// </summary>
    private string colonizeButtonTutorialKey;
    private string colonizedByMeTutorialKey;

    /// <summary>
    /// Gets or sets the DepartmentOfIndustry reference of the current player.
    /// </summary>
    public DepartmentOfIndustry PlayerDepartmentOfIndustry
    {
        get
        {
            return this.departmentOfIndustry;
        }
        set
        {
            // Detaches the three construction handlers from the previous department before
            // switching, so the label never listens to two departments at once. Setting null, as
            // UnbindPlanet does, just detaches.
            if (this.departmentOfIndustry != null)
            {
                this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(this.DepartmentOfIndustry_ConstructionChange);
            }

            // The same handler is registered for the three constructible types: colonization,
            // curiosity expeditions and planet improvements.
            this.departmentOfIndustry = value;

            if (this.departmentOfIndustry != null)
            {
                this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(this.DepartmentOfIndustry_ConstructionChange);
                this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(this.DepartmentOfIndustry_ConstructionChange);
            }
        }
    }

    /// <summary>
    /// Gets or sets the DepartmentOfLabour reference of the current planet owner.
    /// </summary>
    public DepartmentOfLabour PlanetOwnerDepartmentOfLabour
    {
        get
        {
            return this.departmentOfLabour;
        }
        set
        {
            // Same swap pattern as the industry setter: detach from the old department, then
            // attach to the new one if it is not null.
            if (this.departmentOfLabour != null)
            {
                this.departmentOfLabour.EntityActionsChanged -= this.DepartmentOfLabour_EntityActionsChanged;
            }

            this.departmentOfLabour = value;

            if (this.departmentOfLabour != null)
            {
                this.departmentOfLabour.EntityActionsChanged += this.DepartmentOfLabour_EntityActionsChanged;
            }
        }
    }

    /// <summary>
    /// Gets or sets the DepartmentOfTheTreasury reference of the current planet owner.
    /// </summary>
    public DepartmentOfTheTreasury PlanetOwnerDepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            // Both treasury events only set Dirty. The old department is detached first so that a
            // replaced department stops triggering refreshes.
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }

            this.departmentOfTheTreasury = value;

            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    /// <summary>
    /// Gets or sets the constructible panel that can cause this lavel to lose its focus.
    /// </summary>
    public PlanetConstructiblePanel ConstructiblePanel { get; set; }

    /// <summary>
    /// Gets the FIDS parameters associated with this label.
    /// </summary>
    public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

    /// <summary>
    /// Cache the planet's colonization constructible referenced on this label.
    /// </summary>
    public PlanetColonizationConstructibleElement ColonizationConstructible { get; set; }

    /// <summary>
    /// Renaming is allowed only once the client state is ready, only for planets that are not
    /// unique, and only for a planet in a system at Colony state owned by the player; outposts and
    /// foreign planets return false.
    /// </summary>
    private bool CanRename
    {
        get
        {
            if (!Gui.GuiGameWindowService.IsCurrentClientStateReady())
            {
                return false;
            }

            if (Planet.IsUnique)
            {
                return false;
            }

            // Empires are compared by Index here rather than by reference.
            if (Planet.IsColonized && Planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony && Planet.ColonizedPlanet.ColonizedStarSystem.Empire.Index == Gui.PlayerEmpire.Index)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A drag begins: the label refreshes, and only a planet colonized by the player keeps its
    /// simple population ring visible during the drag.
    /// </summary>
    void IDragDropTarget.OnDragDropStarted()
    {
        Refresh();

        if (ColonizedPlanet == null || ColonizedPlanet.Empire != Gui.PlayerEmpire)
        {
            PlanetPopulationEnumeratorSimple.Hide();
        }
    }

    /// <summary>
    /// Reports hover while the cursor lies inside the label's global rectangle, so the whole label
    /// counts as the drop area, not just the planet image.
    /// </summary>
    void IDragDropTarget.OnDragDropUpdated(out bool isHovered)
    {
        isHovered = this.globalPosition.Contains(AgeManager.Instance.Cursor);
    }

    /// <summary>
    /// Shows the simple ring again if neither ring is visible, so a cancelled drag leaves one ring
    /// shown. It also resets the focused ring's drag state and sets Dirty.
    /// </summary>
    void IDragDropTarget.OnDragDropCancelled()
    {
        if (!PlanetPopulationEnumeratorSimple.Shown && !PlanetPopulationEnumeratorFocused.Shown)
        {
            PlanetPopulationEnumeratorSimple.Show();
        }

        PlanetPopulationEnumeratorFocused.ResetDragDropInteraction();

        Dirty = true;
    }

    /// <summary>
    /// The five symbols are matched by position to the FIDSI property order that BindScoreLine
    /// uses: index 0 is food, 4 is prestige.
    /// </summary>
    public override void Load()
    {
        base.Load();

        fidsiSymbols.Clear();
        fidsiSymbols.Add("[foodColored]");
        fidsiSymbols.Add("[industryColored]");
        fidsiSymbols.Add("[dustColored]");
        fidsiSymbols.Add("[scienceColored]");
        fidsiSymbols.Add("[prestigeColored]");

        // Sets StrictVisibility on the score table, as Refresh does later for BottomGroup.
        FidsiScoreTable.StrictVisibility = true;

        // Cached once; BindScoreLine and RefreshScoreLine read the FIDS thresholds from it.
        FidsiParametersGuiElement = Gui.GetGuiElement(new StaticString("FidsiParameters")) as FidsiParametersGuiElement;
    }

    // this = planet label
    public override void BindPlanet(Planet planet, float planetRadiusFactor)
    {
        // The size group is hidden on every bind, so RefreshPlanetBasicInfo skips the size text.
        PlanetSizeGroup.Visible = false;
        // Held until UnbindPlanet clears it after base.UnbindPlanet; RefreshOutpostProgress uses
        // it to look up foreign outposts.
        colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
        base.BindPlanet(planet, planetRadiusFactor);
        // The steps below read this.Planet, so they come after base.BindPlanet. The colonization
        // constructible and the industry department always come from the player's empire, even
        // when another empire owns the planet.
        this.ColonizationConstructible = this.Planet.GetColonizationConstructible(Gui.PlayerEmpire);
        this.PlayerDepartmentOfIndustry = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>();

        if (ColonizedPlanet != null)
        {
            // The labour department is the owner's, not the player's, so outpost actions of a
            // foreign owner still raise refreshes. It stays null for uncolonized planets.
            this.PlanetOwnerDepartmentOfLabour = this.ColonizedPlanet.Empire.GetAgency<DepartmentOfLabour>();
        }

        // bind fids with the planet
        FidsiEnumerator.LoadPlanet(planet, null, AgeTooltipAnchorMode.OnRolledElement);

        // A colonized planet shows the live FIDSI enumerator. An uncolonized one shows one score
        // line per FIDSI property instead, bound once here and updated in Refresh by
        // RefreshScoreLine.
        if (planet.IsColonized)
        {
            FidsiScoreTable.Visible = false;
            FidsiEnumerator.AgeTransform.Visible = true;
        }
        else
        {
            FidsiScoreTable.Visible = true;
            FidsiEnumerator.AgeTransform.Visible = false;

            // Makes sure there are enough line instances before RefreshChildrenIList binds each
            // property to its line by index.
            FidsiScoreTable.ReserveChildren(FidsiEnumerator.FidsiProperties.Count, FidsiScoreLinePrefab, "Item");
            FidsiScoreTable.RefreshChildrenIList<GuiSimulationProperty>(FidsiEnumerator.FidsiProperties, this.BindScoreLine);
        }

        // bind the window
        this.dragClient = this.Client;
        this.buildClient = this.Client;

        // bind planet population
        this.PlanetPopulationEnumeratorSimple.Bind(this.Planet, this.dragClient);
        this.PlanetPopulationEnumeratorFocused.Bind(this.Planet, this.dragClient);

        // use for the planet's gauge
        this.PlanetTooltipFrame.Target = this.guiPlanet;

        // The highlight targets are keyed by planet name and by colonized state, and are
        // unregistered in UnbindPlanet.
        if (PlanetLabelHighlightTarget != null)
        {
            PlanetLabelHighlightTarget.Specify(this.Planet.LocalizedName);
        }

        if (PlanetPopulationHighlightTarget != null)
        {
            PlanetPopulationHighlightTarget.Specify(this.Planet.IsColonized ? "Colonized" : "Uncolonized");
        }
    }

    /// <summary>
    /// Undoes BindPlanet: highlight targets, population rings, tooltips, department handlers and
    /// tutorial keys. base.UnbindPlanet runs near the end, after ColonizationConstructible is
    /// cleared.
    /// </summary>
    public override void UnbindPlanet()
    {
        if (PlanetPopulationHighlightTarget != null)
        {
            PlanetPopulationHighlightTarget.Unregister();
        }

        if (ColonizeStateHighlightTarget != null)
        {
            ColonizeStateHighlightTarget.Unregister();
        }

        if (PlanetLabelHighlightTarget != null)
        {
            PlanetLabelHighlightTarget.Unregister();
        }        

        // Hiding the outpost group also unregisters the outpost action highlight target if it was
        // registered.
        this.SetOutpostGroupVisible(false);
        this.PlanetPopulationEnumeratorSimple.Unbind();
        this.PlanetPopulationEnumeratorFocused.Unbind();

        this.FidsiEnumerator.ReleaseTooltips();
        this.PlanetTooltipFrame.ReleaseData();
        this.ImprovementTooltip.ReleaseData();

        this.dragClient = null;
        this.buildClient = null;

        // Assigning null through the setters detaches the event handlers, so departments stop
        // setting Dirty on an unbound label.
        this.PlayerDepartmentOfIndustry = null;
        this.PlanetOwnerDepartmentOfLabour = null;

        foreach (PlanetGameplayTypeItem planetGameplayType in PlanetCuriositiesTable.GetChildren<PlanetGameplayTypeItem>(true))
        {
            planetGameplayType.Unbind();
        }

        foreach (PlanetAnomalyItem planetAnomaly in PlanetCuriositiesTable.GetChildren<PlanetAnomalyItem>(true))
        {
            planetAnomaly.Unbind();
        }

        foreach (PlanetCuriosityItem planetCuriosity in PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
        {
            planetCuriosity.Unbind();
        }

        this.PlanetDepletionStatusItem.Unbind();

        // Removes any tutorial key still registered, so the tutorial service does not keep keys
        // for a label with no planet.
        if (!string.IsNullOrEmpty(colonizeButtonTutorialKey))
        {
            ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialService);

            tutorialService.RemoveKey(colonizeButtonTutorialKey);
            colonizeButtonTutorialKey = null;
        }

        if (!string.IsNullOrEmpty(colonizedByMeTutorialKey))
        {
            ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialService);

            tutorialService.RemoveKey(colonizedByMeTutorialKey);
            colonizedByMeTutorialKey = null;
        }

        // Score line tooltips were given data in RefreshScoreLine and are released here. This
        // assumes every child of the score table carries a FidsScoreLine component.
        for (int i = 0; i < FidsiScoreTable.Children.Count; i++)
        {
            FidsScoreLine fidScoreLine = FidsiScoreTable.Children[i].GetComponent<FidsScoreLine>();

            if (fidScoreLine.Tooltip != null)
            {
                fidScoreLine.Tooltip.ReleaseData();
            }
        }

        // The colonized star system repository is cleared only after the base unbind.
        this.ColonizationConstructible = null;
        base.UnbindPlanet();
        colonizedStarSystemRepository = null;
    }

    /// <summary>
    /// Runs a hover fade on entry and exit. It starts an animation only when the hover state
    /// changes; otherwise it pins the value to 0 or 1 once the modifiers stop.
    /// </summary>
    public void UpdateHover()
    {
        Rect planGlobalRect = this.AgeTransform.GetGlobalPosition();
        bool isHover = planGlobalRect.Contains(AgeManager.Instance.AgeCursor.ScreenPoint);

        // Entering starts the fade from the current value. Example: a value of 0.4 goes to 1 over
        // 0.2 × (1 − 0.4) = 0.12 s, so a fade that was interrupted resumes instead of restarting
        // from 0.
        if (!hovered && isHover)
        {
            this.HoverModifierSet.ModifierItems[0].SetValue(0, this.HoverValueController.CurrentValue);
            this.HoverModifierSet.ModifierItems[0].SetValue(1, 1.0f);
            this.HoverModifierSet.ModifierItems[0].Duration = HoverDuration * (1.0f - this.HoverValueController.CurrentValue);
            this.HoverModifierSet.StartModifiers(true);
            hovered = isHover;
        }
        else if (hovered && !isHover)
        {
            // Leaving sets the range to 0..current value and scales the duration by that value.
            // Example: 0.4 gives 0.2 × 0.4 = 0.08 s.
            this.HoverModifierSet.ModifierItems[0].SetValue(0, 0.0f);
            this.HoverModifierSet.ModifierItems[0].SetValue(1, this.HoverValueController.CurrentValue);
            this.HoverModifierSet.ModifierItems[0].Duration = HoverDuration * this.HoverValueController.CurrentValue;
            this.HoverModifierSet.StartModifiers(false);
            hovered = isHover;
        }
        else if (hovered && !this.HoverModifierSet.ModifiersRunning)
        {
            // Once the modifiers stop, the value is snapped to its end state, 1 while hovered and
            // 0 otherwise.
            this.HoverValueController.CurrentValue = 1.0f;
        }
        else if (!hovered && !this.HoverModifierSet.ModifiersRunning)
        {
            this.HoverValueController.CurrentValue = 0.0f;
        }
    }

    /// <summary>
    /// Puts the vertical line at half the label height, hides the mouse catching background, shows
    /// the simple ring and hides the focused ring instantly. It also clears the hover flag so the
    /// next UpdateHover treats the cursor as newly arrived.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.VerticalLineTop.ResetAllModifiers(true, false, false);
        // The same half-height offset is used as the start value of the animation in OnEndShow, so
        // the line does not jump when the animation starts.
        this.VerticalLineTop.PixelOffsetBottom = this.AgeTransform.Height * 0.5f;
        this.MouseCatchingBackground.Visible = false;
        PlanetPopulationEnumeratorSimple.Show();
        PlanetPopulationEnumeratorFocused.Hide(true);
        hovered = false;
    }

    /// <summary>
    /// When showing completes, the vertical line animates from half the label height down to the
    /// planet radius.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();

        this.VerticalLineTop.GetComponent<AgeModifierAnchor>().StartBottomOffset = this.AgeTransform.Height * 0.5f;
        this.VerticalLineTop.GetComponent<AgeModifierAnchor>().EndBottomOffset = this.planetRadius;
        this.VerticalLineTop.StartAllModifiers(true, false);

        // Starts the per-frame ring swap loop. It runs until RefreshFocused clears proceedFocused
        // or finds no player, planet or colonized planet.
        UnityCoroutine.StartCoroutine(this, this.RefreshFocused(), Gui.CoroutineExceptionCb);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.MouseCatchingBackground.Visible = false;
    }

    /// <summary>
    /// Rebuilds the whole label. It does nothing unless the label is shown or showing, so setting
    /// Dirty while hidden changes nothing here until the label is visible.
    /// </summary>
    protected override void Refresh()
    {
        if (!base.Shown && !base.Showing)
        {
            return;
        }

        // A colonized planet refreshes the FIDSI enumerator. Otherwise the score lines re-read the
        // planet's simulation values, matching the visibility choice in BindPlanet.
        if (ColonizedPlanet != null)
        {
            FidsiEnumerator.Refresh(this.ColonizedPlanet);
            FidsiEnumerator.FidsiGroup.ArrangeChildren(false);
        }
        else
        {
            FidsiScoreTable.RefreshChildrenIList<GuiSimulationProperty>(FidsiEnumerator.FidsiProperties, this.RefreshScoreLine);
            FidsiScoreTable.ArrangeChildren(false);
        }

        // The player's own colony lists the colonized deposits. A foreign or uncolonized planet
        // lists the planet's raw deposits.
        if (ColonizedPlanet != null && ColonizedPlanet.Empire == Gui.PlayerEmpire)
        {
            ResourceDepositsGroup.ReserveChildren(ColonizedPlanet.ColonizedResourceDeposits.Count, ResourceDepositPrefab, "ResourceDepositItem");
            ResourceDepositsGroup.RefreshChildrenIList<ColonizedResourceDeposit>(ColonizedPlanet.ColonizedResourceDeposits, RefreshColonizedResourceDepositItem);
            ResourceDepositsGroup.ArrangeChildren(false);
        }
        else
        {
            ResourceDepositsGroup.ReserveChildren(Planet.ResourceDeposits.Count, ResourceDepositPrefab, "ResourceDepositItem");
            ResourceDepositsGroup.RefreshChildrenIList<ResourceDeposit>(Planet.ResourceDeposits, RefreshResourceDepositItem);
            ResourceDepositsGroup.ArrangeChildren(false);
        }

        IncomeTable.ArrangeChildren(false);

        // The simple ring's Y position is the room available above it. If the arranged income
        // table is taller, the spacing is reduced once; the inequality test keeps it from being
        // applied again, and nothing in this class restores the default.
        float incomeTableBottomPopEnumeratorGap = PlanetPopulationEnumeratorSimple.AgeTransform.Y;

        if (IncomeTable.VerticalSpacing != IncomeTableVerticalSpacingReduced && IncomeTable.Height > incomeTableBottomPopEnumeratorGap)
        {
            this.SetIncomeTableVerticalSpacing(IncomeTableVerticalSpacingReduced);
        }

        // Section refreshes come before BottomGroup is arranged, since they change what is visible
        // inside it.
        this.RefreshPlanetBasicInfo();
        this.RefreshPlanetGameplayTypes();
        this.RefreshPlanetAnomalies();
        this.RefreshPlanetCuriosities();
        this.RefreshPlanetDepletion();
        
        // Population Enumerators
        if (this.PlanetPopulationEnumeratorSimple.Shown)
        {
            this.PlanetPopulationEnumeratorSimple.RefreshNow();
        }
        else if (this.PlanetPopulationEnumeratorFocused.Shown)
        {
            this.PlanetPopulationEnumeratorFocused.RefreshNow();
        }

        BottomGroup.StrictVisibility = true;

        this.RefreshPlanetImprovement();
        // RefreshPlanetStatus also returns the planet state, which drives both the highlight
        // target and the colonized tutorial key below.
        PlanetLabel.PlanetState planetState = PlanetLabel.RefreshPlanetStatus(this.Planet, this.PlanetStatus, this.PlanetStatus.GetComponent<AgeControlButton>());
        this.RefreshOutpostOwner();
        this.RefreshOutpostProgress();

        this.RefreshButtons();

        BottomGroup.ArrangeChildren(false);

        if (planetState != previousState)
        {
            previousState = planetState;
            if (ColonizeStateHighlightTarget != null)
            {
                ColonizeStateHighlightTarget.Specify(planetState.ToString());
            }           
        }

        // Stretches the label highlight down to the bottom of BottomGroup, less its own top
        // margin, so it covers whatever the bottom group now holds.
        if (PlanetLabelHighlightTarget != null)
        {
            PlanetLabelHighlightTarget.AgeTransform.Height = this.BottomGroup.Y + this.BottomGroup.Height - this.PlanetLabelHighlightTarget.AgeTransform.PixelMarginTop;
        }
        
        // The colonized planet tutorial key is present exactly while the planet is ColonizedByMe:
        // it is added on the first refresh in that state and removed when the state changes.
        if (planetState == PlanetLabel.PlanetState.ColonizedByMe)
        {
            if (string.IsNullOrEmpty(colonizedByMeTutorialKey))
            {
                ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialService);
                colonizedByMeTutorialKey = string.Format("{0}_ColonizedPlanet", this.GetType());
                tutorialService.AddKey(colonizedByMeTutorialKey);
            }
        }
        else if (!string.IsNullOrEmpty(colonizedByMeTutorialKey))
        {
            ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialService);
            tutorialService.RemoveKey(colonizedByMeTutorialKey);
            colonizedByMeTutorialKey = null;
        }            
    }

    /// <summary>
    /// Runs once per frame while proceedFocused is true. It shows the focused ring while the player
    /// hovers their own colonized planet, or while a population drag started from this planet is in
    /// progress, and shows the simple ring otherwise.
    /// </summary>
    protected IEnumerator RefreshFocused()
    {
        // proceedFocused and focused are shared with the base label; clearing proceedFocused from
        // elsewhere ends the loop at its next check.
        proceedFocused = true;
        while (proceedFocused)
        {
            // An uncolonized planet or a missing player stops the loop right away, so only
            // colonized planets ever get the focused ring.
            if (Gui.PlayerEmpire == null || Planet == null || ColonizedPlanet == null)
            {
                proceedFocused = false;
                yield break;
            }

            // With the constructible panel open on this same planet, hovering does not focus the
            // label.
            bool isConstructiblePanelShownOnPlanet = this.ConstructiblePanel.Shown && this.ConstructiblePanel.Planet == this.Planet;
            bool overrolled = this.ColonizedPlanet.Empire.Index == Gui.PlayerEmpire.Index && this.globalPosition.Contains(AgeManager.Instance.Cursor) && !isConstructiblePanelShownOnPlanet;
            ColonizedPlanet sourceColonizedPlanet = PopulationEnumerator.DragInfo.SourcePopulationOwner as ColonizedPlanet;
            // Planets are matched by GUID, so a drag from this planet keeps the focused ring even
            // when the cursor leaves the label.
            bool isDragDropSourcePlanet = PopulationEnumerator.DragInfo.DragInProgress && sourceColonizedPlanet != null && sourceColonizedPlanet.GUID == this.ColonizedPlanet.GUID;
            // The rings switch only on a state change, so Show and Hide are not called on every
            // frame.
            if (!focused && (overrolled || isDragDropSourcePlanet))
            {
                focused = true;
                PlanetPopulationEnumeratorSimple.Hide();
                PlanetPopulationEnumeratorFocused.Show();
            }
            else if (focused && !overrolled && !isDragDropSourcePlanet)
            {
                focused = false;
                PlanetPopulationEnumeratorSimple.Show();
                PlanetPopulationEnumeratorFocused.Hide();
            }

            yield return null;
        }
        focused = false;
    }

    /// <summary>
    /// Binds a score line to the FIDSI symbol at the same index and to the property's color. Lines
    /// at or beyond DisplayedProperties are hidden instead.
    /// </summary>
    private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
    {
        if (index < FidsiEnumerator.DisplayedProperties)
        {
            FidsScoreLine fidsScoreLine = item.GetComponent<FidsScoreLine>();
            fidsScoreLine.Bind(this.fidsiSymbols[index], this.FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name, false));
        }
        else
        {
            item.Visible = false;
        }
    }

    /// <summary>
    /// Updates one score line from the planet's simulation value for the property and points its
    /// tooltip at that property, with the planet's simulation object as context. It uses the same
    /// index cutoff as BindScoreLine.
    /// </summary>
    private void RefreshScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
    {
        if (index < FidsiEnumerator.DisplayedProperties)
        {
            FidsScoreLine fidsScoreLine = item.GetComponent<FidsScoreLine>();
            fidsScoreLine.RefreshSimple(this.Planet.SimulationObject.GetPropertyValue(property.Name), this.FidsiParametersGuiElement.FidsThresholds);
            if (fidsScoreLine.Tooltip != null)
            {
                fidsScoreLine.Tooltip.Content = property.Name;
                fidsScoreLine.Tooltip.Class = property.TooltipClass;
                fidsScoreLine.Tooltip.Context = this.Planet.SimulationObject;
                fidsScoreLine.Tooltip.Target = property;
            }
        }
        else
        {
            item.Visible = false;
        }
    }
    
    /// <summary>
    /// Shows the button row only for a planet in a system the player holds as a colony. It also
    /// needs improvements to be buildable for a colonized planet, or colonization to be allowed for
    /// an uncolonized one.
    /// </summary>
    private void RefreshButtons()
    {
        ColonizedStarSystem playerColonizedStarSystem = GetPlayerColonizedStarSystem();
        DepartmentOfTheInterior departmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();

        // Hidden first so that every early return below leaves the row hidden.
        PlanetButtonsContainer.Visible = false;

        // The repository lookup uses the player's empire and the planet's node. A missing system,
        // an outpost or a system held by someone else all end here.
        if (playerColonizedStarSystem == null || playerColonizedStarSystem.State == StarSystemState.Outpost || playerColonizedStarSystem.Empire != Gui.PlayerEmpire)
        {
            return;
        }

        if (this.Planet.IsColonized && !playerColonizedStarSystem.CanBuildPlanetImprovements)
        {
            return;
        }

        if (!this.Planet.IsColonized && !departmentOfTheInterior.CanColonize)
        {
            return;
        }

        // The row is visible but disabled while the client state is not ready, so its buttons show
        // but cannot be clicked.
        PlanetButtonsContainer.Visible = true;
        PlanetButtonsContainer.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();

        RefreshColonizeButton();
        RefreshBuildInfrastructureButton();
        RefreshReduceAnomalyButton();
        RefreshTerraformButton();

        PlanetButtonsTable.ArrangeChildren(false);
        PlanetButtonsTable.CenterOnParentHorizontally();
    }

    /// <summary>
    /// The colonize button has three outcomes: enabled when colonization with an improvement is
    /// possible, disabled with the failure reasons when it is not, and hidden when it fails without
    /// any reason. The colonize tutorial key follows the enabled state.
    /// </summary>
    private void RefreshColonizeButton()
    {
        failureInfos.Clear();

        // The previous tooltip data is released before the new target is set, so a stale
        // constructible is not kept.
        ColonizeButton.AgeTransform.AgeTooltip.ReleaseData();

        // No wrapper for the colonization constructible, for example when
        // ColonizationConstructible is null, hides the button before any check runs.
        IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(ColonizationConstructible);
        if (guiConstructible == null)
        {
            this.ColonizeButton.Visible = false;
            return;
        }

        ColonizeButton.Visible = true;
        ColonizeButton.AgeTransform.AgeTooltip.Class = "ConstructibleOnButton";
        ColonizeButton.AgeTransform.AgeTooltip.Target = guiConstructible;
        ColonizeButton.AgeTransform.AgeTooltip.Context = GetPlayerColonizedStarSystem();

        // CanColonizeWithImprovement fills the shared failure list, which the tooltip and the
        // button hint below both read.
        bool canColonizeWithImprovement = this.guiPlanet.CanColonizeWithImprovement(failureInfos);
        if (canColonizeWithImprovement)
        {
            ColonizeButton.Visible = true;
            ColonizeButton.Enable = true;
            ColonizeButton.AgeTransform.AgeTooltip.Content = "%PlanetColonizeButtonDescription";
        }
        else if (failureInfos.Count > 0)
        {
            // The disabled tooltip adds the formatted failure reasons under the base description.
            ColonizeButton.Visible = true;
            ColonizeButton.Enable = false;
            ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%PlanetColonizeButtonDescription", failureInfos);
        }
        else
        {
            // Fails with no recorded reason: the button is hidden rather than shown disabled with
            // an empty explanation.
            ColonizeButton.Visible = false;
        }

        Gui.FormatButtonHint(ColonizeButton.AgeTransform, failureInfos);

        // The key is built from the runtime type name, for example
        // "PlanetLabel_SystemManagement_ColonizeButton". It is added once when the button becomes
        // usable and removed when it stops being usable.
        if (canColonizeWithImprovement)
        {
            if (string.IsNullOrEmpty(colonizeButtonTutorialKey))
            {
                ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialService);
                colonizeButtonTutorialKey = string.Format("{0}_ColonizeButton", this.GetType());
                tutorialService.AddKey(colonizeButtonTutorialKey);
            }
        }
        else if (!string.IsNullOrEmpty(colonizeButtonTutorialKey))
        {
            ITutorialManagementService tutorialService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialService);

            tutorialService.RemoveKey(colonizeButtonTutorialKey);
            colonizeButtonTutorialKey = null;
        }
    }

    /// <summary>
    /// Shown for colonized planets only. It is enabled when the player's industry department has
    /// any planet improvement constructible for this planet, with discarded constructions excluded.
    /// </summary>
    private void RefreshBuildInfrastructureButton()
    {
        if (!Planet.IsColonized)
        {
            BuildInfrastructureButton.Visible = false;
            return;
        }

        BuildInfrastructureButton.Visible = true;

        // The planet improvement category is the only one checked here.
        bool hasPlanetImprovementToConstruct = this.departmentOfIndustry.HasAvailableConstructibles(
            ColonizedPlanet,
            new StaticString[] { PlanetImprovementDefinition.ReadOnlyCategory },
            new string[] { ConstructionFlags.Discard });

        if (hasPlanetImprovementToConstruct)
        {
            BuildInfrastructureButton.Enable = true;
            BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = "%PlanetBuildInfrastructureButtonDescription";
        }
        else
        {
            BuildInfrastructureButton.Enable = false;
            BuildInfrastructureButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%PlanetBuildInfrastructureButtonDescription"), FailureFlags.NoRelevantConstruction);
        }
    }

    /// <summary>
    /// Hidden unless the planet is colonized and has at least one reducible anomaly, and hidden for
    /// planets another empire owns.
    /// </summary>
    private void RefreshReduceAnomalyButton()
    {
        if (!Planet.IsColonized || Planet.Anomalies.Count == 0 || !Planet.HasAnyReduceableAnomaly())
        {
            ReduceAnomalyButton.Visible = false;
            return;
        }

        if (ColonizedPlanet != null && ColonizedPlanet.Empire != Gui.PlayerEmpire)
        {
            ReduceAnomalyButton.Visible = false;
            return;
        }

        ReduceAnomalyButton.Visible = true;

        // The list is cleared before the prerequisite pass so it only holds reasons from the
        // anomaly reduction constructibles.
        this.failureInfos.Clear();

        // get the list of anomaly reduction construction
        IEnumerable<IConstructible> constructibles = departmentOfIndustry.GetConstructibles(ColonizedPlanet, new StaticString[] { AnomalyReductionDefinition.ReadOnlyCategory }, ConstructionFlags.DiscardAsArray);

        // The loop stops at the first constructible whose prerequisites all pass. Failures from
        // earlier constructibles stay in the list, but are cleared below once a reduction is
        // available.
        bool isReductionAvailable = false;
        // A constructible with failing prerequisites adds one entry per failing prerequisite, so
        // the list can hold more entries than there are constructibles.
        foreach (IConstructible constructibleElement in constructibles)
        {
            // check prerequisistes
            bool passedPrerequisite = true;
            Prerequisite[] prerequisites = constructibleElement.Prerequisites;
            for (int j = 0, jLength = prerequisites.Length; j < jLength; j++)
            {
                Prerequisite prerequisite = prerequisites[j];
                if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(this.ColonizedPlanet.SimulationObject, prerequisite, ConstructionFlags.Discard))
                {
                    FailureInfo.Add(prerequisite, failureInfos);
                    passedPrerequisite = false;
                }
            }

            isReductionAvailable |= passedPrerequisite;

            if (isReductionAvailable)
            {
                break;
            }
        }

        // The button is enabled if a reduction passed, and also if there are no reasons at all,
        // which includes the case of no anomaly reduction constructibles.
        if (isReductionAvailable || failureInfos.Count == 0)
        {
            this.failureInfos.Clear();
            ReduceAnomalyButton.Enable = true;
            ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%PlanetReduceAnomalyButtonDescription");
            Gui.FormatButtonHint(ReduceAnomalyButton.AgeTransform, failureInfos);
        }
        else
        {
            // Only the first failure is shown in the tooltip and the hint; failureInfos[0] is
            // always present here because the list is not empty in this branch.
            ReduceAnomalyButton.Visible = true;
            ReduceAnomalyButton.Enable = false;
            this.ReduceAnomalyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%PlanetReduceAnomalyButtonDescription", failureInfos[0].Flag, failureInfos[0].Parameter);
            Gui.FormatButtonHint(ReduceAnomalyButton.AgeTransform, failureInfos[0]);
        }
    }

    /// <summary>
    /// Shown for colonized planets once terraformation is unlocked, and enabled only if at least
    /// one terraformation constructible is available for this planet.
    /// </summary>
    private void RefreshTerraformButton()
    {
        if (!Planet.IsColonized || !departmentOfIndustry.TerraformationGameplayUnlocked)
        {
            TerraformButton.Visible = false;
            return;
        }

        TerraformButton.Visible = true;

        // get terraformation construction
        IEnumerable<IConstructible> constructibles = departmentOfIndustry.GetAvailableConstructibles(ColonizedPlanet, new StaticString[] { PlanetTerraformationDefinition.ReadOnlyCategory }, new string[] { ConstructionFlags.Discard });
        
        // Any() only checks for the first element; the constructibles are not used further.
        if (constructibles.Any())
        {
            TerraformButton.Enable = true;
            this.TerraformButton.AgeTransform.AgeTooltip.Content = "%PlanetTerraformButtonDescription";
        }
        else
        {
            TerraformButton.Enable = false;
            TerraformButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%PlanetTerraformButtonDescription", FailureFlags.NoTerraformationAvailable);
        }
    }

    /// <summary>
    /// Shown only for outposts. It names the owning leader, with the "%EmpireYouTitle" key passed
    /// for the player's case, and tints the bottom caption with the owner's color.
    /// </summary>
    private void RefreshOutpostOwner()
    {
        this.OutpostOwnerLabel.AgeTransform.Visible = false;
        if (Planet.IsColonized && Planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
        {
            OutpostOwnerLabel.AgeTransform.Visible = true;
            GuiEmpire guiEmpire = new GuiEmpire(Planet.ColonizedPlanet.ColonizedStarSystem.Empire);
            OutpostOwnerLabel.Text = guiEmpire.GetLeaderName(Planet.ColonizedPlanet.ColonizedStarSystem.GUID, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle");
            this.OutpostBottomCaption.TintColor = guiEmpire.Color;
        }
    }

    /// <summary>
    /// Rebuilds the outpost section from scratch. It hides the group and unbinds every action item
    /// first, then fills everything again only for a colonized planet in an Outpost system.
    /// </summary>
    private void RefreshOutpostProgress()
    {
        SetOutpostGroupVisible(false);

        foreach (OutpostActionItem outpostActionItem in OutpostActionsTable.GetChildren<OutpostActionItem>(true))
        {
            outpostActionItem.Unbind();
        }

        // The owner's labour department must be set here; BindPlanet sets it for any colonized
        // planet.
        if (Planet.IsColonized && Planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
        {
            SetOutpostGroupVisible(true);

            Gui.AssertNotNull(PlanetOwnerDepartmentOfLabour);

            // list all outpost actions
            OutpostActionDefinition[] outpostActions = EnumerateOutpostActionDefinitions(ColonizedPlanet);

            // get all outpost actions for the selected planet
            OutpostAction[] outpostActionsRunning = PlanetOwnerDepartmentOfLabour.GetEntityActionsByEntityAndType<OutpostAction>(ColonizedPlanet.ColonizedStarSystem);
            // If several running actions share a definition, only the first is kept because of the
            // ContainsKey check.
            foreach (OutpostAction outpostAction in outpostActionsRunning)
            {
                OutpostActionDefinition outpostActionDefinition = outpostAction.Definition as OutpostActionDefinition;
                if (!outpostActionByDefinition.ContainsKey(outpostActionDefinition))
                {
                    outpostActionByDefinition.Add(outpostActionDefinition, outpostAction);
                }
            }

            // With no outpost action definitions at all, the scroll view is hidden instead of
            // showing an empty table.
            if (outpostActions == null || outpostActions.Length == 0)
            {
                OutpostActionsScrollView.AgeTransform.Visible = false;
            }
            else
            {
                OutpostActionsScrollView.AgeTransform.Visible = true;
                OutpostActionsTable.ReserveChildren(outpostActions.Length, OutpostActionItemPrefab, "Item");
                OutpostActionsTable.RefreshChildrenArray<OutpostActionDefinition>(outpostActions, RefreshOutpostActionItem);
                OutpostActionsTable.ArrangeChildren(false);
                OutpostActionsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
            }

            // Cleared right after the table refresh has read it, so no running action carries over
            // to the next refresh.
            outpostActionByDefinition.Clear();

            ColonizedStarSystem colonizedStarSystem = null;
            // The player's own outpost gets the action line, the decolonize toggle and the caption
            // tooltip. A foreign outpost gets the growth line and caption only, with an empty
            // tooltip.
            if (Gui.PlayerEmpire == Planet.ColonizedPlanet.Empire)
            {
                colonizedStarSystem = Planet.ColonizedPlanet.ColonizedStarSystem;

                // Systems with population types meant to grow use the growth line's population
                // logic. Others use the industry stock progress.
                if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
                {
                    GrowthLine.Bind(colonizedStarSystem);
                }
                else
                {
                    this.RefreshGrowthLineWithIndustryBasedOutpostProgress(colonizedStarSystem);
                }

                ActionsLine.Visible = true;
                ActionsLine.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
                // The toggle mirrors the system's decolonization schedule, and its tooltip depends
                // on that schedule.
                DecolonizeToggle.State = colonizedStarSystem.IsScheduledForDecolonization;

                if (!DecolonizeToggle.State)
                {
                    EntityActionDefinition decolonizeActionDefinition = EntityActionDefinition.GetEntityActionDefinition(DecolonizeStarSystemAction.ActionDefinitionReference);
                    Gui.AssertNotNull(decolonizeActionDefinition);
                    // A local list, separate from the shared failureInfos field, so the decolonize
                    // check does not clear failures used elsewhere.
                    List<FailureInfo> failureInfos = new List<FailureInfo>();
                    this.DecolonizeToggle.Enable = decolonizeActionDefinition.CanBeExecuted(GetPlayerColonizedStarSystem(), failureInfos);

                    string contentText = Gui.Localize("%PlanetDecolonizeDescription");
                    // The refund line is added only for empires that can buy outposts, and only
                    // when the refund is above float.Epsilon.
                    if (this.ColonizedPlanet.Empire.GetAgency<DepartmentOfTheInterior>().CanBuyOutposts)
                    {
                        float outpostBuyoutRefound = DepartmentOfTheTreasury.GetOutpostBuyoutRefound(this.ColonizedPlanet.Planet, this.ColonizedPlanet.Empire);
                        if (outpostBuyoutRefound > float.Epsilon)
                        {
                            contentText = contentText + "\n" + Gui.Localize("%PlanetDecolonizeDescriptionVenetians", outpostBuyoutRefound.ToString(0, false, false));
                        }
                    }

                    this.DecolonizeToggle.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(contentText, failureInfos);
                }
                else
                {
                    this.DecolonizeToggle.AgeTransform.AgeTooltip.Content = "%PlanetDecolonizingDescription";
                }

                this.OutpostBottomCaption.AgeTransform.AgeTooltip.Content = OutpostColonizationTooltipDescription;
            }
            else
            {
                // For a foreign outpost the system is looked up by the owner's empire and the
                // planet's node.
                colonizedStarSystem = colonizedStarSystemRepository.GetValue(Planet.ColonizedPlanet.Empire, Planet.StarSystemNode.NodePosition);

                if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
                {
                    GrowthLine.Bind(colonizedStarSystem);
                }
                else
                {
                    RefreshGrowthLineWithIndustryBasedOutpostProgress(colonizedStarSystem);
                }

                ActionsLine.Visible = false;
                this.OutpostBottomCaption.AgeTransform.AgeTooltip.Content = string.Empty;
            }

            // The growth line values are the default. When no population type should grow they are
            // replaced by the industry based turn count, so the caption matches the gauge.
            int turnsCountUntilColony = this.GrowthLine.TurnsBeforeChange;
            PopulationChange populationChange = this.GrowthLine.NextPopulationChange;

            if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount <= 0)
            {
                this.GetTurnsCountUntilColonyForIndustry(colonizedStarSystem, out turnsCountUntilColony, out populationChange);
            }

            // Gain and Loss captions include the turn count; Stagnant shows no number.
            switch (populationChange)
            {
                case PopulationChange.Gain:
                    this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionProgressTitle, turnsCountUntilColony.ToString());
                    break;
                case PopulationChange.Loss:
                    this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionRegressTitle, turnsCountUntilColony.ToString());
                    break;
                case PopulationChange.None:
                    this.OutpostBottomCaption.Text = Gui.Localize(OutpostColonizationCaptionStagnantTitle);
                    break;
            }

            OutpostGroup.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Shows outpost progress as industry stock. The gauge spans 0 to the maximum stock, with the
    /// current stock and the per-turn net production as its difference.
    /// </summary>
    private void RefreshGrowthLineWithIndustryBasedOutpostProgress(ColonizedStarSystem colonizedStarSystem)
    {
        GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(colonizedStarSystem);
        this.GrowthLine.SystemGrowthTooltip.Class = guiSystemGrowth.TooltipClass;
        this.GrowthLine.SystemGrowthTooltip.Target = guiSystemGrowth;

        float netSystemProductionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
        float maximumSystemProductionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
        float netSystemProduction = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);

        this.GrowthLine.GlobalGrowthGauge.PositiveDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor(new StaticString("ColorGrowthPositive"), false);
        this.GrowthLine.GlobalGrowthGauge.NegativeDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor(new StaticString("ColorGrowthNegative"), false);
        this.GrowthLine.GlobalGrowthGauge.Refresh(0.0f, maximumSystemProductionStock, netSystemProductionStock, netSystemProduction);

        // The initial values are overwritten by the out parameters of the call below.
        int turnsCountUntilColony = int.MaxValue;
        PopulationChange populationChange = PopulationChange.None;
        this.GetTurnsCountUntilColonyForIndustry(colonizedStarSystem, out turnsCountUntilColony, out populationChange);

        // Shows "--" when net production is within float.Epsilon of zero; otherwise it shows the
        // turn count followed by the turn icon.
        this.GrowthLine.TurnsBeforeNextPop.Text = Mathf.Abs(netSystemProduction) > float.Epsilon ? turnsCountUntilColony.ToString() + "[turnColored]" : "--";
        this.GrowthLine.NextPopulationChange = populationChange;
        Gui.AssertNotNull(GrowthLine.NextPopulationIcon);

        AgeTooltip nextPopulationIconOnRolled = GrowthLine.NextPopulationIcon.AgeTransform.AgeTooltip;

        // Only the first entry of the populations-by-affinity map is used, so the icon and text
        // describe the first affinity in its enumeration order.
        Gui.Assert(colonizedStarSystem.PopulationsByAffinity.Count > 0);
        Population population = null;
        foreach (KeyValuePair<StaticString, Population> entry in colonizedStarSystem.PopulationsByAffinity)
        {
            population = entry.Value;
            break;
        }

        DepartmentOfTheInterior senateDepartmentOfTheInterior = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        Gui.AssertNotNull(senateDepartmentOfTheInterior);

        // The empire-wide population for that affinity comes from the owner's interior department
        // and is needed to build the GuiPopulation wrapper.
        PopulationEmpire populationEmpire = senateDepartmentOfTheInterior.GetPopulationByAffinity(population.Affinity) as PopulationEmpire;
        Gui.AssertNotNull(populationEmpire);

        GuiPopulation guiPopulation = new GuiPopulation(population, populationEmpire, colonizedStarSystem.Empire);

        nextPopulationIconOnRolled.Content = guiPopulation.Description;

        string nextPopulationDescription = string.Empty;
        switch (populationChange)
        {
            case PopulationChange.Gain:
                nextPopulationDescription = "%StarSystemSideNextPopulationGainDescription";
                break;
            case PopulationChange.Loss:
                nextPopulationDescription = "%StarSystemSideNextPopulationLossDescription";
                break;
            case PopulationChange.None:
                nextPopulationDescription = "%StarSystemSideNextPopulationNoneDescription";
                break;
        }

        nextPopulationIconOnRolled.Content = Gui.Localize(nextPopulationDescription, guiPopulation.GetFullTitle(false, true));

        GrowthLine.NextPopulationIcon.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
    }

    /// <summary>
    /// Counts the turns until the production stock reaches its maximum when the net is positive, or
    /// empties when it is negative, rounding up with a minimum of 1. A net of exactly zero leaves
    /// int.MaxValue and None.
    /// </summary>
    private void GetTurnsCountUntilColonyForIndustry(ColonizedStarSystem colonizedStarSystem, out int turns, out PopulationChange change)
    {
        float stockpile = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
        float maximum = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
        float delta = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);

        turns = int.MaxValue;
        change = PopulationChange.None;

        if (delta > 0.0f)
        {
            // Example: stock 20, maximum 50, net +7 gives 30 / 7 ≈ 4.29, which rounds up to 5
            // turns. A stock already at the maximum gives 0, which the floor raises to 1.
            float turnsCount = ((maximum - stockpile) / delta);
            turns = (int)System.Math.Max(1.0d, System.Math.Ceiling(turnsCount));
            change = PopulationChange.Gain;
        }
        else if (delta < 0.0f)
        {
            // Example: stock 10, net −4 gives 10 / 4 = 2.5, which rounds up to 3 turns of loss.
            float turnsCount = (stockpile / -delta);
            turns = (int)System.Math.Max(1.0d, System.Math.Ceiling(turnsCount));
            change = PopulationChange.Loss;
        }
    }

    /// <summary>
    /// Collects every OutpostActionDefinition in the entity action database. The planet only
    /// decides whether anything is returned: an empire without a labour department gives an empty
    /// array.
    /// </summary>
    private OutpostActionDefinition[] EnumerateOutpostActionDefinitions(ColonizedPlanet colonizedPlanet)
    {
        IDatabase<EntityActionDefinition> entityActionDefinitions = Databases.GetDatabase<EntityActionDefinition>(false);
        Gui.AssertNotNull(entityActionDefinitions);

        EntityActionDefinition[] entityActions = entityActionDefinitions.GetValues();
        Gui.AssertNotNull(entityActions);

        List<OutpostActionDefinition> outpostActions = new List<OutpostActionDefinition>();

        DepartmentOfLabour departmentOfLabour = colonizedPlanet.Empire.GetAgency<DepartmentOfLabour>();
        if (departmentOfLabour != null)
        {
            for (int i = 0; i < entityActions.Length; i++)
            {
                OutpostActionDefinition outpostActionDefinition = entityActions[i] as OutpostActionDefinition;
                if (outpostActionDefinition == null)
                {
                    continue;
                }
                
                outpostActions.Add(outpostActionDefinition);
            }
        }

        return outpostActions.ToArray();
    }

    /// <summary>
    /// Hides the anomaly table when the planet has no anomalies. Otherwise it binds one item per
    /// anomaly through RefreshPlanetAnomalyItem.
    /// </summary>
    private void RefreshPlanetAnomalies()
    {
        foreach (PlanetAnomalyItem planetAnomaly in PlanetCuriositiesTable.GetChildren<PlanetAnomalyItem>(true))
        {
            planetAnomaly.Unbind();
        }
        // Visible stores the test result and also gates the rebuild below.
        PlanetAnomaliesTable.Visible = Planet.Anomalies.Count > 0;
        if (PlanetAnomaliesTable.Visible)
        {
            PlanetAnomaliesTable.ReserveChildren(Planet.Anomalies.Count, PlanetAnomalyItemPrefab, "PlanetAnomalyItem");
            PlanetAnomaliesTable.RefreshChildrenIList<Anomaly>(Planet.Anomalies, RefreshPlanetAnomalyItem);
            PlanetAnomaliesTable.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Updates the title and the rename button. Size and type text are filled only if their groups
    /// are visible, and BindPlanet hides the size group.
    /// </summary>
    private void RefreshPlanetBasicInfo()
    {
        PlanetLabel.RefreshPlanetTitle(Planet, PlanetTitle);
        // The tooltip is empty when renaming is not allowed, so a disabled rename button shows no
        // tooltip.
        PlanetRenameButton.Enable = CanRename;
        PlanetRenameButton.AgeTooltip.Content = CanRename ? Gui.Localize("%PlanetLabelRenameDescription") : string.Empty;
        

        GuiElement guiElement;
        if (PlanetSizeGroup.Visible)
        {
            guiElement = Gui.GetGuiElement(Planet.Size);
            PlanetSize.Text = guiElement.Title;
            PlanetSize.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }

        if (PlanetTypeGroup.Visible)
        {
            guiElement = Gui.GetGuiElement(Planet.Type);
            PlanetType.Text = guiElement.Title;
            PlanetType.AgeTransform.AgeTooltip.Content = guiElement.Description;
        }
    }

    /// <summary>
    /// Lists only the curiosities still remaining for the player. The table is hidden when there
    /// are none and disabled while the client state is not ready.
    /// </summary>
    private void RefreshPlanetCuriosities()
    {
        foreach (PlanetCuriosityItem planetCuriosity in PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
        {
            planetCuriosity.Unbind();
        }

        ReadOnlyCollection<Curiosity> remainingCuriosities = this.guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);

        PlanetCuriositiesTable.Visible = remainingCuriosities.Count > 0;
        if (PlanetCuriositiesTable.Visible)
        {
            PlanetCuriositiesTable.ReserveChildren(remainingCuriosities.Count, PlanetCuriosityItemPrefab, "PlanetCuriosityItem");
            PlanetCuriositiesTable.RefreshChildrenIList<Curiosity>(remainingCuriosities, RefreshPlanetCuriosityItem);
            PlanetCuriositiesTable.ArrangeChildren(false);
            PlanetCuriositiesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
    }

    /// <summary>
    /// Fills the gameplay type names from the planet's descriptors of type "PlanetGameplayType" and
    /// shows one item per name, or hides the table when there are none.
    /// </summary>
    private void RefreshPlanetGameplayTypes()
    {
        foreach (PlanetGameplayTypeItem planetGameplayType in PlanetCuriositiesTable.GetChildren<PlanetGameplayTypeItem>(true))
        {
            planetGameplayType.Unbind();
        }

        planetGameplayTypeNames.Clear();
        Planet.FillDescriptorNameListFromType(new StaticString("PlanetGameplayType"), ref planetGameplayTypeNames);

        PlanetGameplayTypeTable.Visible = planetGameplayTypeNames.Count > 0;
        if (PlanetGameplayTypeTable.Visible)
        {
            PlanetGameplayTypeTable.ReserveChildren(planetGameplayTypeNames.Count, PlanetGameplayTypePrefab, "PlanetGameplayType");
            PlanetGameplayTypeTable.RefreshChildrenIList<StaticString>(planetGameplayTypeNames, RefreshPlanetGameplayTypeItem);
            PlanetGameplayTypeTable.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Unbinds the depletion item first, then binds it again only while the planet is partly or
    /// fully depleted.
    /// </summary>
    private void RefreshPlanetDepletion()
    {
        PlanetDepletionStatusItem.Unbind();
        if (Planet.IsPartiallyOrFullyDepleted())
        {
            PlanetDepletionStatusItem.AgeTransform.Visible = true;
            PlanetDepletionStatusItem.Bind(Planet, HoverValueController);
        }
        else
        {
            PlanetDepletionStatusItem.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Shows improvement status for planets in systems at Colony state only. There are three cases:
    /// a built improvement, one in construction, or none.
    /// </summary>
    private void RefreshPlanetImprovement()
    {
        if (Planet.IsColonized && Planet.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony)
        {
            ImprovementStatus.Visible = true;
            ImprovementNoneLabel.Visible = false;
            ImprovementImage.Visible = false;
            ImprovementTitle.Visible = false;
            ImprovementConstructingLabel.Visible = false;

            ReadOnlyCollection<PlanetImprovement> playerPlanetImprovements = Planet.ColonizedPlanet.PlanetImprovements;
            // When nothing is built, the owner's construction queue is searched for a pending
            // planet improvement whose context is this planet.
            if (playerPlanetImprovements.Count < 1)
            {
                // check if a planet improvement is in construction
                bool isConstructing = false;
                ConstructionQueue constructionQueue = Planet.ColonizedPlanet.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(Planet.ColonizedPlanet.ColonizedStarSystem);
                foreach (Construction construction in constructionQueue.PendingConstructions)
                {
                    // Only the first matching construction is shown; the loop stops there.
                    if (construction.ConstructibleElement is PlanetImprovementDefinition && construction.ConstructionContext.GUID == Planet.ColonizedPlanet.GUID)
                    {
                        ImprovementConstructingLabel.Visible = true;
                        ImprovementConstructingLabel.Text = "%PlanetImprovementInConstructionTitle";
                        ImprovementTooltip.Class = string.Empty;
                        ImprovementTooltip.Content = Gui.Localize("%PlanetImprovementInConstructionDescription", Gui.Localize(Gui.GetTitle(construction.ConstructibleElement.Name)));

                        ImprovementImage.Visible = true;
                        // Half alpha marks the improvement as not built yet; the built case sets
                        // alpha back to 1.
                        ImprovementImage.AgeTransform.Alpha = 0.5f;
                        ImprovementImage.Image = Gui.GetTexture(construction.ConstructibleElement.Name, Gui.ImageSize.Small);

                        ImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.AutomaticPosition;
                        ImprovementTooltip.Anchor = ImprovementStatus;

                        isConstructing = true;
                        break;
                    }
                }

                // Nothing built and nothing queued: the none label with an automatically placed
                // tooltip.
                if (!isConstructing)
                {
                    ImprovementNoneLabel.Visible = true;

                    ImprovementTooltip.Class = string.Empty;
                    ImprovementTooltip.Content = "%PlanetImprovementNoneDescription";
                    ImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.AutomaticPosition;
                    ImprovementTooltip.Anchor = ImprovementStatus;
                }
            }
            else
            {
                // Only the first built improvement is shown. Its tooltip is anchored on the rolled
                // element instead of on the status group.
                ImprovementImage.Visible = true;
                ImprovementTitle.Visible = true;

                IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(playerPlanetImprovements[0].PlanetImprovementDefinition);
                ImprovementTitle.Text = guiConstructible.Title;
                ImprovementImage.Image = guiConstructible.GetImage(Gui.ImageSize.Small);

                ImprovementImage.AgeTransform.Alpha = 1.0f;

                ImprovementTooltip.Class = guiConstructible.TooltipClass;
                ImprovementTooltip.Content = guiConstructible.Name;
                ImprovementTooltip.Target = guiConstructible;
                ImprovementTooltip.Context = this.Planet.ColonizedPlanet;
                ImprovementTooltip.AnchorMode = AgeTooltipAnchorMode.OnRolledElement;
                ImprovementTooltip.Anchor = null;
            }
        }
        else
        {
            ImprovementStatus.Visible = false;
            ImprovementTooltip.ReleaseData();
        }
    }

    /// <summary>
    /// Table callback: binds one gameplay type item if the row has the component.
    /// </summary>
    private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
    {
        PlanetGameplayTypeItem planetGameplayItem = tableItem.GetComponent<PlanetGameplayTypeItem>();
        if (planetGameplayItem != null)
        {
            planetGameplayItem.Bind(planetGameplayTypeName, HoverValueController);
        }
    }

    /// <summary>
    /// Anomaly items get the planet, the anomaly reduction definition database and the shared
    /// failure list, which the items can use for their own checks.
    /// </summary>
    private void RefreshPlanetAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
    {
        PlanetAnomalyItem planetAnomalyItem = tableItem.GetComponent<PlanetAnomalyItem>();
        if (planetAnomalyItem != null)
        {
            planetAnomalyItem.Bind(anomaly.AnomalyDefinition, Planet, anomalyReductionDefinitionDatabase, failureInfos, HoverValueController);
        }
    }

    /// <summary>
    /// Binds a curiosity for interaction from the player's system at this node. If the player holds
    /// no system there, the row is left as it was.
    /// </summary>
    private void RefreshPlanetCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
    {
        PlanetCuriosityItem planetCuriosityItem = tableItem.GetComponent<PlanetCuriosityItem>();
        if (planetCuriosityItem != null)
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            ColonizedStarSystem colonizedStarSystem;
            if (colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, Planet.StarSystemNode.NodePosition, out colonizedStarSystem))
            {
                planetCuriosityItem.Bind(planetCuriosity, Client, PlanetCuriosityItem.CuriosityInteraction.System, colonizedStarSystem, true, HoverValueController);
                planetCuriosityItem.Refresh();
            }
        }
    }

    /// <summary>
    /// Raw planet deposits, used for uncolonized or foreign planets.
    /// </summary>
    private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
    {
        ResourceDepositItem resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();
        if (resourceDepositItem != null)
        {
            GuiResourceDeposit guiResourceDepositSystemDistrict = new GuiResourceDeposit(resourceDeposit);
            resourceDepositItem.Refresh(guiResourceDepositSystemDistrict);
        }
    }

    /// <summary>
    /// Colonized deposits, used only for the player's own colony.
    /// </summary>
    private void RefreshColonizedResourceDepositItem(AgeTransform tableItem, ColonizedResourceDeposit resourceDeposit, int index)
    {
        ResourceDepositItem resourceDepositItem = tableItem.GetComponent<ResourceDepositItem>();
        if (resourceDepositItem != null)
        {
            GuiResourceDeposit guiResourceDepositSystemDistrict = new GuiResourceDeposit(resourceDeposit);
            resourceDepositItem.Refresh(guiResourceDepositSystemDistrict);
        }
    }

    /// <summary>
    /// Shows or hides the outpost group. The action highlight target is registered only when the
    /// outpost belongs to the player and is not registered yet, and is unregistered whenever the
    /// group is hidden.
    /// </summary>
    private void SetOutpostGroupVisible(bool visible)
    {
        OutpostGroup.Visible = visible;
        if (visible)
        {   // register ownly if the player is the planet colonizedByMe
            // Reads Planet.ColonizedPlanet, so it is only called with true for a colonized planet,
            // as in RefreshOutpostProgress.
            if (!this.OutpostActionHighlightTarget.IsRegistered && Gui.PlayerEmpire == this.Planet.ColonizedPlanet.Empire)
            {
                OutpostActionHighlightTarget.Register();
            }
        }
        else
        {
            if (OutpostActionHighlightTarget.IsRegistered)
            {
                OutpostActionHighlightTarget.Unregister();
            }
        }
    }

    /// <summary>
    /// Attaches the running action for this definition if there is one, or null so the item shows a
    /// definition that is not running. The label's game object is passed in for callbacks.
    /// </summary>
    private void RefreshOutpostActionItem(AgeTransform tableItem, OutpostActionDefinition definition, int index)
    {
        OutpostActionItem outpostActionItem = tableItem.GetComponent<OutpostActionItem>();
        if (outpostActionItem != null)
        {
            OutpostAction outpostAction = null;
            if (outpostActionByDefinition.ContainsKey(definition))
            {
                outpostAction = outpostActionByDefinition[definition];
            }

            outpostActionItem.Bind(
                definition,
                outpostAction,
                this.ColonizedPlanet.ColonizedStarSystem,
                Gui.PlayerEmpire,
                this.gameObject);
        }
    }

    /// <summary>
    /// Returns the player's system at the planet's node from the repository; callers check the
    /// result for null.
    /// </summary>
    private ColonizedStarSystem GetPlayerColonizedStarSystem()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Gui.AssertNotNull(colonizedStarSystemRepositoryService);

        return colonizedStarSystemRepositoryService.GetValue(Gui.PlayerEmpire, Planet.StarSystemNode.NodePosition);
    }

    /// <summary>
    /// Applies the spacing to the income table and to each child that is itself a table, arranges
    /// those children and then the parent, so the nested heights are known before the outer layout.
    /// </summary>
    private void SetIncomeTableVerticalSpacing(float verticalSpacing)
    {
        IncomeTable.VerticalSpacing = verticalSpacing;

        for (int i = 0; i < IncomeTable.Children.Count; i++)
        {
            if (IncomeTable.Children[i].IsTable)
            {
                IncomeTable.Children[i].VerticalSpacing = verticalSpacing;
                IncomeTable.Children[i].ArrangeChildren();
            }
        }

        IncomeTable.ArrangeChildren();
    }

    /// <summary>
    /// Click on colonize. An active hint takes priority and ends the handler; in god mode it also
    /// unlocks the technology named by the hint. Otherwise god mode colonizes at once, and normal
    /// play queues the colonization construction.
    /// </summary>
    private void OnColonizeCb(GameObject obj = null)
    {
        if (Gui.IsHintActive(this.ColonizeButton.AgeTransform))
        {
            Gui.ActivateHint(this.ColonizeButton.AgeTransform);

            // Unlocking is possible only when the button hint carries a technology.
            if (GodGalaxyCursor.IsGuiInGodMode())
            {
                // Unlock technology
                GuiButtonHint buttonHint = this.ColonizeButton.GetComponent<GuiButtonHint>();
                if (buttonHint != null && buttonHint.GuiTechnology != null)
                {
                    Order orderUnlockTechnology = new OrderUnlockTechnology(Gui.PlayerEmpire.Index, buttonHint.GuiTechnology.Name);
                    Gui.GetActivePlayerController().PostOrder(orderUnlockTechnology);
                }
            }

            return;
        }

        // God mode skips the construction queue and posts a direct colonize order for the planet.
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            // Colonize
            Order orderColonize = new OrderColonize(Gui.PlayerEmpire.Index, this.Planet.GUID);
            Gui.GetActivePlayerController().PostOrder(orderColonize);
        }
        else
        {
            // Normal play needs the cached colonization constructible from BindPlanet and the
            // player's system at this node, which becomes the construction site.
            Gui.AssertNotNull(this.ColonizationConstructible);

            Empire player = Gui.PlayerEmpire;
            ColonizedStarSystem playerColonizedStarSystem = GetPlayerColonizedStarSystem();
            if (playerColonizedStarSystem == null)
            {
                Gui.LogError("The empire has no ColonizedStarSystem on the planet's node.");
                return;
            }

            Order orderQueuePlanetColonizationConstruction = new OrderQueuePlanetColonizationConstruction(
                player.Index,
                playerColonizedStarSystem.GUID,
                this.ColonizationConstructible.Name,
                this.Planet.GUID);

                Gui.GetActivePlayerController().PostOrder(orderQueuePlanetColonizationConstruction);

            // The window is told about the click after the order is posted.
            this.buildClient.SendMessage("OnClickColonizeButton", this);
        }
    }

    /// <summary>
    /// Terraform, build and anomaly clicks only forward a message to the window, with this label as
    /// the argument.
    /// </summary>
    private void OnTerraformCb(GameObject obj = null)
    {
        this.buildClient.SendMessage("OnClickTerraformButton", this);
    }

    private void OnBuildInfrastructureCb(GameObject obj = null)
    {
        this.buildClient.SendMessage("OnClickBuildButton", this);
    }

    /// <summary>
    /// An active hint is shown in place of opening the anomaly view.
    /// </summary>
    private void OnReduceAnomalyCb(GameObject obj = null)
    {
        if (Gui.IsHintActive(this.ReduceAnomalyButton.AgeTransform))
        {
            Gui.ActivateHint(this.ReduceAnomalyButton.AgeTransform);
            return;
        }

        this.buildClient.SendMessage("OnClickAnomaliesButton", this);
    }

    /// <summary>
    /// Toggles an outpost action: cancels the running one if the item has one, or starts the item's
    /// definition on the outpost system. Orders go out in the name of the owning empire, through
    /// the player's client controller.
    /// </summary>
    private void OnOutpostActionSwitchCb(OutpostActionItem item)
    {
        Ticket ticket;
        if (item.Action != null)
        {
            OrderCancelEntityAction orderCancelEntityAction = new OrderCancelEntityAction(this.ColonizedPlanet.ColonizedStarSystem.Empire.Index, item.Action.Id, true);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(orderCancelEntityAction, out ticket, this.OnOutpostActionOrderComplete);
        }
        else
        {
            OrderEntityAction orderOutpostAction = new OrderEntityAction(this.ColonizedPlanet.ColonizedStarSystem.Empire.Index, item.Definition, this.ColonizedPlanet.ColonizedStarSystem, null);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(orderOutpostAction, out ticket, this.OnOutpostActionOrderComplete);
        }
    }

    /// <summary>
    /// Rebuilds the outpost section once the posted order's ticket completes, so the item picks up
    /// the started or cancelled action.
    /// </summary>
    private void OnOutpostActionOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        RefreshOutpostProgress();
    }

    /// <summary>
    /// Flips the toggle straight away, then branches on the system's actual schedule: a scheduled
    /// decolonization is cancelled at once, while a new one needs confirmation.
    /// </summary>
    private void OnDecolonizeToggleCb(GameObject obj = null)
    {
        this.DecolonizeToggle.State = !this.DecolonizeToggle.State;

        ColonizedStarSystem colonizedStarSystem = this.Planet.ColonizedPlanet.ColonizedStarSystem;
        // The running decolonize action is looked up in the owner's labour department, and its Id
        // is used to cancel it.
        if (colonizedStarSystem.IsScheduledForDecolonization)
        {
            DepartmentOfLabour departmentOfLabour = colonizedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
            Gui.AssertNotNull(departmentOfLabour);

            EntityAction deresourcingAction = departmentOfLabour.GetEntityActionByEntityAndType<DecolonizeStarSystemAction>(colonizedStarSystem);
            Gui.AssertNotNull(deresourcingAction);

            OrderCancelEntityAction orderCancelEntityAction = new OrderCancelEntityAction(
                colonizedStarSystem.Empire.Index,
                deresourcingAction.Id,
                false);

            Gui.GetActivePlayerController().PostOrder(orderCancelEntityAction);
        }
        else
        {
            // OnConfirmDecolonize posts the order only if the player confirms. If they cancel, the
            // toggle keeps its flipped state until the next refresh sets it back from
            // IsScheduledForDecolonization.
            Gui.GuiService.ShowMessage(
                "%PlanetDecolonizeConfirmationDescription",
                MessageBoxType.IMPORTANT,
                this.OnConfirmDecolonize,
                "%MessageBoxConfirmationTitle",
                "%MessageBoxValidateTitle",
                "%MessageBoxCancelTitle");
        }
    }

    /// <summary>
    /// Only an Ok result starts the decolonize action on the planet's system; any other result does
    /// nothing.
    /// </summary>
    private void OnConfirmDecolonize(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(DecolonizeStarSystemAction.ActionDefinitionReference);
            Gui.AssertNotNull(entityActionDefinition);

            Order orderDeresourcing = new OrderEntityAction(
                this.Planet.ColonizedPlanet.ColonizedStarSystem.Empire.Index,
                entityActionDefinition,
                this.Planet.ColonizedPlanet.ColonizedStarSystem,
                null);
            Gui.GetActivePlayerController().PostOrder(orderDeresourcing);
        }
    }

    /// <summary>
    /// Clicking the background closes the constructible panel, which also releases the hover focus
    /// check in RefreshFocused.
    /// </summary>
    private void OnBackgroundClickedCb(GameObject obj)
    {
        this.ConstructiblePanel.Hide();
    }

    /// <summary>
    /// Opens the name dialog with the current name and the length limit. Each edit is checked by
    /// OnPlanetRenameInputChanged, and OnPlanetRenameInputValidated posts the result.
    /// </summary>
    private void OnRenamePlanetCb()
    {
        Gui.GuiService.RequestNewName(Gui.Localize("%PlanetLabelRenameInputDescription", Planet.LocalizedName), Planet.LocalizedName, PlanetNameMaxChars, OnPlanetRenameInputChanged, OnPlanetRenameInputValidated);
    }

    /// <summary>
    /// The planet status button only forwards to an active hint; with no active hint the click does
    /// nothing.
    /// </summary>
    private void OnClickPlanetStatusCb(GameObject obj)
    {
        AgeControlButton ageControlButton = PlanetStatus.GetComponent<AgeControlButton>();
        if (ageControlButton != null && Gui.IsHintActive(ageControlButton.AgeTransform))
        {
            Gui.ActivateHint(ageControlButton.AgeTransform);
        }
    }

    /// <summary>
    /// Rejects an empty name, or a name any other planet in the galaxy already uses. The comparison
    /// ignores case, so "Terra" matches "TERRA". Returning false sets the failure key that the
    /// dialog displays.
    /// </summary>
    private bool OnPlanetRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }

        GameNode[] gameNodes = Gui.Game.Galaxy.GameNodes;
        foreach (GameNode gameNode in gameNodes)
        {
            StarSystemNode starSystemNode = gameNode as StarSystemNode;
            if (starSystemNode != null)
            {
                foreach (Planet planet in starSystemNode.Planets)
                {
                    // The planet being renamed is skipped, so keeping or recasing its own name is
                    // allowed.
                    if (planet != Planet && planet.LocalizedName.ToUpper() == newName.ToUpper())
                    {
                        failureDescription = "RenameAlreadyUsed";
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Posts the rename for the active player's empire; when the ticket completes, OnOrderComplete
    /// sets Dirty so the new title is drawn.
    /// </summary>
    private void OnPlanetRenameInputValidated(string newName)
    {
        PlayerController playerController = Gui.GetActivePlayerController();

        Order orderRenamePlanet = new OrderRenamePlanet(playerController.Empire.Index, Planet, newName);
        Ticket ticket;
        playerController.PostOrder(orderRenamePlanet, out ticket, OnOrderComplete);
    }

    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        Dirty = true;
    }

    /// <summary>
    /// These handlers only set Dirty and touch no widgets themselves.
    /// </summary>
    private void DepartmentOfIndustry_ConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Dirty = true;
    }

    private void DepartmentOfLabour_EntityActionsChanged(object sender, CollectionChangeEventArgs e)
    {
        Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        Dirty = true;
    }
}
