/*
 * Shows a modal window where the player picks one of an empire's populations and inspects it:
 * portrait and description, planet effects, political opinion, collection bonuses unlocked by
 * population count, psycho traits, and a ring of politics sectors. Bind must run before the window
 * is shown, because OnBeginShow rebuilds the population list from InspectedEmpire and selects its
 * first entry. Unbind clears that state and detaches the interior department handlers. Awake
 * creates the table callbacks, Load builds the politics labels and sectors, and Refresh fills
 * every section from SelectedGuiPopulation. Department, end-turn and order events rebuild lists,
 * reset the selection or mark the window Dirty, while toggling a filter refreshes the detail
 * sections directly.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class PopulationModalWindow : GuiModalWindow
{
    // Declaration
    public Transform PopulationAffinityFilterPrefab;
    /// <summary>
    /// Holds one PopulationAffinityFilter per entry of guiPopulations, ordered by the
    /// GuiPopulationComparer that Awake installs as ChildrenComparer.
    /// </summary>
    public AgeTransform PopulationAffinityFiltersTable;
    public AgePrimitiveImage AffinityPortrait;
    public AgePrimitiveLabel AffinityTitle;
    /// <summary>
    /// RefreshAffinityDetails sets its bottom margin to AssimilationGroup's height while that group
    /// is visible, and to 0 otherwise.
    /// </summary>
    public AgeTransform EffectsAndPersonalityGroup;
    public AgePrimitiveLabel AffinityDescription;
    public PanelFeatureEffects EffectsOnPlanet;
    public PanelFeaturePoliticalOpinion PoliticalOpinion;
    public Transform CollectionEffectsItem;
    public AgeTransform CollectionEffectsTable;
    public AgeTransform AssimilationGroup;
    public AgeControlScrollView AssimilationEffectsSW;
    public PanelFeatureAssimilationEffects AssimilationEffects;
    public AgeControlButton AssimilateButton;
    public Transform PopulationThresholdItemPrefab;
    public AgeTransform PopulationThresholdsTable;
    public Transform PsychoTraitItemPrefab;
    public AgeTransform PsychoTraitItemsTable;
    public Transform PoliticsIconAndLabelPrefab;
    public AgeTransform PoliticsLabelsTable;
    public Transform PoliticsFilterSectorPrefab;
    public AgeTransform PoliticsFiltersContainer;
    /// <summary>
    /// The radii of these three arcs are passed to every PoliticsFilterSector when it is bound; the
    /// medium and outer radii are passed again on each sector refresh.
    /// </summary>
    public AgePrimitiveArc InnerCircle;
    public AgePrimitiveArc MediumCircle;
    public AgePrimitiveArc OuterCircle;

    /// <summary>
    /// Ordering passed to GuiPopulation.EnumerateGuiPopulations. It is created in Bind for the
    /// inspected empire and cleared in Unbind.
    /// </summary>
    private IGuiPopulationComparer populationComparer;

    private DepartmentOfTheInterior departmentOfTheInterior;

    /// <summary>
    /// Backing field of EndTurnService; assign through the property so the event subscription
    /// follows the value.
    /// </summary>
    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Stores the list of ordered population display list entries.
    /// </summary>
    private List<IGuiPopulation> guiPopulations;

    /// <summary>
    /// All politics from the wrapper provider except the one named "Politics00". The label table
    /// and the sector ring are both built from this array, so the same index refers to the same
    /// politics in both.
    /// </summary>
    private GuiPolitics[] filteredGuiPolitics;

    /// <summary>
    /// Running start angle consumed and advanced by BindPoliticsSector.
    /// </summary>
    private float currentAngle;

    /// <summary>
    /// Degrees per sector, 360 divided by the number of filtered politics; for example, 6 politics
    /// give 60 degrees each.
    /// </summary>
    private float angleSpread;

    /// <summary>
    /// Sorts the filter table's child transforms by population count, unlike populationComparer,
    /// which orders the data list.
    /// </summary>
    private GuiPopulationComparer guiPopulationComparer;

    /// <summary>
    /// The table callback delegates are created once in Awake and reused on each refresh rather
    /// than built per call.
    /// </summary>
    private AgeTransform.RefreshTableItem<GuiPolitics> bindPoliticsLabelHook;

    private AgeTransform.RefreshTableItem<GuiPolitics> bindPoliticsSectorHook;

    private AgeTransform.RefreshTableItem<GuiPolitics> refreshPoliticsSectorHook;

    private AgeTransform.RefreshTableItem<IGuiPopulation> bindPopulationAffinityFilterHook;

    private AgeTransform.RefreshTableItem<PopulationCollectionBonusTrait.Item> refreshPopulationThresholdItemHook;

    private AgeTransform.RefreshTableItem<SimulationEffect.EffectDescription> refreshCollectionEffectLineHook;

    public Empire InspectedEmpire { get; private set; }

    public IGuiPopulation SelectedGuiPopulation { get; private set; }

    /// <summary>
    /// The setter moves the PopulationAssimilated subscription from the old department to the new
    /// one, so assigning null detaches it. OnPopulationCountChanged is handled separately in Bind
    /// and Unbind.
    /// </summary>
    private DepartmentOfTheInterior DepartmentOfTheInterior
    {
        get
        {
            return this.departmentOfTheInterior;
        }

        set
        {
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.PopulationAssimilated -= new Action(this.DepartmentOfTheInterior_OnPopulationAssimilated);
            }

            this.departmentOfTheInterior = value;
            if (this.departmentOfTheInterior != null)
            {
                this.departmentOfTheInterior.PopulationAssimilated += new Action(this.DepartmentOfTheInterior_OnPopulationAssimilated);
            }
        }
    }

    /// <summary>
    /// The setter moves the GameClientStateChange subscription. OnBeginShow sets this property and
    /// OnEndHide clears it, so the handler is attached only between those two calls.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }

        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }

            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
            }
        }
    }

    /// <summary>
    /// A right click or exit marks the SenateScreen window Dirty. The input is then passed to the
    /// base handler whatever the action.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            SenateScreen senateScreen = Gui.GuiService.GetWindow<SenateScreen>(true);
            senateScreen.Dirty = true;
        }

        return base.HandleInput(inputAction);
    }

    /// <summary>
    /// The PopulationAssimilated subscription happens inside the property setter. The count-change
    /// handler is added here only when the empire has a DepartmentOfTheInterior agency.
    /// </summary>
    public void Bind(Empire inspectedEmpire)
    {
        this.InspectedEmpire = inspectedEmpire;
        this.DepartmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
        if (this.DepartmentOfTheInterior != null)
        {
            this.DepartmentOfTheInterior.OnPopulationCountChanged += new Action<StaticString>(this.DepartmentOfTheInterior_OnPopulationCountChanged);
        }

        // This comparer is reused by every later EnumerateGuiPopulations call until Unbind.
        this.populationComparer = new IGuiPopulationComparer(this.InspectedEmpire, false);
        this.guiPopulations = GuiPopulation.EnumerateGuiPopulations(this.InspectedEmpire, true, this.populationComparer);
    }

    /// <summary>
    /// The count-change handler is removed before the property is set to null, because the setter
    /// only detaches PopulationAssimilated. Reversing these steps would leave the count handler
    /// attached to the old department.
    /// </summary>
    public void Unbind()
    {
        this.guiPopulations = null;
        this.populationComparer = null;
        if (this.DepartmentOfTheInterior != null)
        {
            this.DepartmentOfTheInterior.OnPopulationCountChanged -= new Action<StaticString>(this.DepartmentOfTheInterior_OnPopulationCountChanged);
        }

        this.DepartmentOfTheInterior = null;
        this.InspectedEmpire = null;
    }

    protected override void Awake()
    {
        base.Awake();

        this.bindPoliticsLabelHook = new AgeTransform.RefreshTableItem<GuiPolitics>(this.BindPoliticsLabel);
        this.bindPoliticsSectorHook = new AgeTransform.RefreshTableItem<GuiPolitics>(this.BindPoliticsSector);
        this.refreshPoliticsSectorHook = new AgeTransform.RefreshTableItem<GuiPolitics>(this.RefreshPoliticsSector);
        this.bindPopulationAffinityFilterHook = new AgeTransform.RefreshTableItem<IGuiPopulation>(this.BindPopulationAffinityFilter);
        this.refreshPopulationThresholdItemHook = new AgeTransform.RefreshTableItem<PopulationCollectionBonusTrait.Item>(this.RefreshPopulationThresholdItem);
        this.refreshCollectionEffectLineHook = new AgeTransform.RefreshTableItem<SimulationEffect.EffectDescription>(this.RefreshCollectionEffectLine);

        this.guiPopulationComparer = new GuiPopulationComparer();
        // With this comparer installed, Sort in RefreshPopulationAffinityFilters orders the
        // filters by descending population count.
        this.PopulationAffinityFiltersTable.ChildrenComparer = this.guiPopulationComparer;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.PsychoTraitItemsTable.StrictVisibility = true;
        this.filteredGuiPolitics = Gui.GuiWrapperProviderService.GuiPolitics.Where(politics => politics.Name != "Politics00").ToArray();
        // If no politics remain after filtering, this float division gives Infinity rather than
        // throwing.
        this.angleSpread = 360f / this.filteredGuiPolitics.Length;

        this.PoliticsLabelsTable.ReserveChildren(this.filteredGuiPolitics.Length, this.PoliticsIconAndLabelPrefab, "Item");
        this.PoliticsLabelsTable.RefreshChildrenArray(this.filteredGuiPolitics, this.bindPoliticsLabelHook);
        this.PoliticsLabelsTable.ArrangeChildren(false);
        // Read after ArrangeChildren, this moves the table's top offset up by half its arranged
        // height; an arranged height of 200 gives -100.
        this.PoliticsLabelsTable.PixelOffsetTop = -0.5f * this.PoliticsLabelsTable.Height;

        // BindPoliticsSector advances currentAngle on every call, so it must start from 0 here or
        // the ring would continue from the previous load's last angle.
        this.currentAngle = 0;
        this.PoliticsFiltersContainer.ReserveChildren(this.filteredGuiPolitics.Length, this.PoliticsFilterSectorPrefab, "Item");
        this.PoliticsFiltersContainer.RefreshChildrenArray(this.filteredGuiPolitics, this.bindPoliticsSectorHook);
    }

    protected override void Unload()
    {
        this.filteredGuiPolitics = null;
        base.Unload();
    }

    /// <summary>
    /// The list is rebuilt on every show and must be non-empty, because its first entry becomes the
    /// selection. After a full refresh, highlights are cleared and the animations run; only then
    /// does the window subscribe to the end-turn service.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.guiPopulations = GuiPopulation.EnumerateGuiPopulations(this.InspectedEmpire, true, this.populationComparer);
        Gui.AssertNotNull(this.guiPopulations);
        Gui.Assert(this.guiPopulations.Count > 0);

        this.SelectedGuiPopulation = this.guiPopulations[0];

        this.RefreshNow();
        this.HighlightPolitics(string.Empty);
        // Runs after RefreshNow so the typewriter is set up with the description text just
        // assigned.
        this.AnimateSelection();

        this.EndTurnService = Services.GetService<IEndTurnService>();

        IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
        if (prismGameService != null)
        {
            prismGameService.Notify(PrismDataType.ScreenOpened, this.name, null);
        }
    }
    
    /// <summary>
    /// Releases the panel and psycho trait bindings made while the window was shown, after dropping
    /// the end-turn subscription.
    /// </summary>
    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        this.AssimilationEffects.Unbind();
        this.EffectsOnPlanet.Unbind();
        this.PoliticalOpinion.Unbind();

        IEnumerable<PsychoTraitItem> psychoTraiItems = this.PsychoTraitItemsTable.GetChildren<PsychoTraitItem>(true);
        foreach (PsychoTraitItem psychoTraiItem in psychoTraiItems)
        {
            psychoTraiItem.Unbind();
        }

        base.OnEndHide();
    }

    /// <summary>
    /// Order matters only in that each section reads SelectedGuiPopulation, which must already be
    /// set, as OnBeginShow ensures.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();
        this.RefreshPopulationAffinityFilters();
        this.RefreshAffinityDetails();
        this.RefreshPopulationThreshold();
        this.RefreshPsychoTraits();
        this.RefreshPoliticalImpacts();
    }

    private void BindPoliticsLabel(AgeTransform item, GuiPolitics guiPolitics, int index)
    {
        PoliticsIconAndLabel politicsIconAndLabel = item.GetComponent<PoliticsIconAndLabel>();
        politicsIconAndLabel.Bind(guiPolitics, this.gameObject);
    }

    /// <summary>
    /// Depends on call order: each sector starts at currentAngle, which then advances by
    /// angleSpread. With 60 degrees of spread, sectors start at 0, 60, 120 and so on.
    /// </summary>
    private void BindPoliticsSector(AgeTransform item, GuiPolitics guiPolitics, int index)
    {
        PoliticsFilterSector politicsFilterSector = item.GetComponent<PoliticsFilterSector>();
        politicsFilterSector.Bind(this.currentAngle, this.angleSpread, guiPolitics, this.InnerCircle.Radius, this.MediumCircle.Radius, this.OuterCircle.Radius, this.gameObject);
        this.currentAngle += this.angleSpread;
    }

    private void RefreshPoliticalImpacts()
    {
        this.PoliticsFiltersContainer.RefreshChildrenArray(this.filteredGuiPolitics, this.refreshPoliticsSectorHook);
    }

    /// <summary>
    /// Updates only the sector's content for the current selection; its angles stay as bound in
    /// Load.
    /// </summary>
    private void RefreshPoliticsSector(AgeTransform item, GuiPolitics guiPolitics, int index)
    {
        PoliticsFilterSector politicsFilterSector = item.GetComponent<PoliticsFilterSector>();
        politicsFilterSector.Refresh(this.SelectedGuiPopulation, this.MediumCircle.Radius, this.OuterCircle.Radius);
    }

    /// <summary>
    /// Restarts the typewriter over the current description with start 0 and 50f. It also restarts
    /// the psycho trait modifiers, whose per-item StartDelay from RefreshPsychoTraitItem staggers
    /// them.
    /// </summary>
    private void AnimateSelection()
    {
        AgeModifierTypewriter descriptionModifier = this.AffinityDescription.GetComponent<AgeModifierTypewriter>();
        descriptionModifier.SetupModifier(this.AffinityDescription.Text, 0, 50f);
        this.AffinityDescription.AgeTransform.StartAllModifiers(true, false);

        this.PsychoTraitItemsTable.StartAllModifiers(true, true);
    }

    /// <summary>
    /// Every existing filter is unbound before the table is resized to the population count and
    /// rebound, then sorted by count.
    /// </summary>
    private void RefreshPopulationAffinityFilters()
    {
        IEnumerable<PopulationAffinityFilter> childrenOfT = this.PopulationAffinityFiltersTable.GetChildren<PopulationAffinityFilter>(true);
        foreach (PopulationAffinityFilter childOfT in childrenOfT)
        {
            childOfT.Unbind();
        }

        this.PopulationAffinityFiltersTable.ReserveChildren(this.guiPopulations.Count, this.PopulationAffinityFilterPrefab, "Item");
        this.PopulationAffinityFiltersTable.RefreshChildrenIList(this.guiPopulations, this.bindPopulationAffinityFilterHook);
        this.PopulationAffinityFiltersTable.Sort();
    }

    /// <summary>
    /// Each panel is unbound before rebinding so it stops tracking the previous population. Planet
    /// effects use the population's own simulation object, or the empire's when that is null.
    /// </summary>
    private void RefreshAffinityDetails()
    {
        this.AffinityPortrait.Image = this.SelectedGuiPopulation.GetImage(Gui.ImageSize.Large);
        this.AffinityTitle.Text = this.SelectedGuiPopulation.Title;
        this.AffinityDescription.Text = this.SelectedGuiPopulation.Description;
        
        this.EffectsOnPlanet.Unbind();
        this.EffectsOnPlanet.Bind(this.SelectedGuiPopulation.Name, this.SelectedGuiPopulation, this.SelectedGuiPopulation.EmpirePopulationSimulationObject ?? this.InspectedEmpire.SimulationObject);
        this.EffectsOnPlanet.AgeTransform.Visible = true;
        this.PoliticalOpinion.Unbind();
        this.PoliticalOpinion.Bind(this.SelectedGuiPopulation.Name, this.SelectedGuiPopulation, this.InspectedEmpire);
        this.PoliticalOpinion.AgeTransform.Visible = true;
        this.RefreshCollectionEffects();
        // The assimilation group is shown when the affinity is already assimilated or can be
        // assimilated.
        if (this.departmentOfTheInterior.HasAssimilatedPopulation(this.SelectedGuiPopulation.AffinityName) || this.departmentOfTheInterior.CanAssimilatePopulation(this.SelectedGuiPopulation.AffinityName))
        {
            this.AssimilationGroup.Visible = true;
            this.EffectsAndPersonalityGroup.PixelMarginBottom = this.AssimilationGroup.Height;
            this.AssimilationEffects.Unbind();
            this.AssimilationEffects.AgeTransform.Visible = true;
            this.AssimilationEffects.Bind(this.SelectedGuiPopulation.Name, this.SelectedGuiPopulation, this.InspectedEmpire);
            bool canAssimilatePopulation = this.DepartmentOfTheInterior.CanAssimilatePopulation(this.SelectedGuiPopulation.AffinityName);
            bool hasEnoughPopulationForAssimilation = this.DepartmentOfTheInterior.HasEnoughPopulationForAssimilation(this.SelectedGuiPopulation.AffinityName);
            // The button needs all three: assimilation allowed, enough population, and a ready
            // client state.
            this.AssimilateButton.Enable = (canAssimilatePopulation && hasEnoughPopulationForAssimilation && Gui.GuiGameWindowService.IsCurrentClientStateReady());
            // Inside this block the affinity is either assimilated or assimilable. The final else
            // therefore means it is already assimilated and cannot be assimilated again.
            if (canAssimilatePopulation && hasEnoughPopulationForAssimilation)
            {
                this.AssimilateButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%PopulationModalWindowAssimilateReadyDescription");
            }
            else if (canAssimilatePopulation)
            {
                float assimilationPopulationThreshold = this.departmentOfTheInterior.AssimilationPopulationThreshold;
                // The threshold is rounded by CeilAwayFromZero and cast to int for the message.
                this.AssimilateButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%PopulationModalWindowAssimilateInsufficientDescription", (int)FloatExtensions.CeilAwayFromZero(assimilationPopulationThreshold));
            }
            else
            {
                this.AssimilateButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%PopulationAssimilatedDescription");
            }

            this.AssimilationEffectsSW.ResetUp();
        }
        else
        {
            this.AssimilationGroup.Visible = false;
            this.EffectsAndPersonalityGroup.PixelMarginBottom = 0;
        }
    }

    /// <summary>
    /// Parses the descriptors of every collection bonus whose threshold the current count reaches,
    /// against the department's population object for the affinity. With thresholds 3, 6 and 10 and
    /// a count of 7, the first two are parsed. Without that object, the effects table is filled
    /// from an empty list.
    /// </summary>
    private void RefreshCollectionEffects()
    {
        List<SimulationEffect.EffectDescription> collectionEffects = new List<SimulationEffect.EffectDescription>();
        SimulationObjectWrapper simulationObjectWrapper = this.DepartmentOfTheInterior.GetPopulationByAffinity(this.SelectedGuiPopulation.AffinityName);
        if (simulationObjectWrapper != null)
        {
            PopulationCollectionBonusTrait.Item[] collectionBonuses = this.SelectedGuiPopulation.CollectionBonuses;
            if (collectionBonuses != null)
            {
                SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
                PopulationCollectionBonusTrait.Item[] bonusItems = collectionBonuses;
                for (int i = 0; i < bonusItems.Length; i++)
                {
                    PopulationCollectionBonusTrait.Item item = bonusItems[i];
                    if (this.SelectedGuiPopulation.GetCount() >= item.Threshold)
                    {
                        simulationEffectParser.ParseSimulationDescriptors(item.Descriptors, ref collectionEffects, item.DefaultClass, null, simulationObjectWrapper);
                    }
                }

                this.PopulationThresholdsTable.Visible = true;
                this.PopulationThresholdsTable.ReserveChildren(collectionBonuses.Length, this.PopulationThresholdItemPrefab, "Threshold");
                this.PopulationThresholdsTable.RefreshChildrenArray(this.SelectedGuiPopulation.CollectionBonuses, this.refreshPopulationThresholdItemHook);
            }
            else
            {
                this.PopulationThresholdsTable.Visible = false;
            }
        }

        // Each parsed effect is simplified before it becomes a table line.
        for (int j = 0; j < collectionEffects.Count; j++)
        {
            collectionEffects[j].SimplifyEffect();
        }

        this.CollectionEffectsTable.ReserveChildren(collectionEffects.Count, this.CollectionEffectsItem, "Item");
        this.CollectionEffectsTable.RefreshChildrenIList(collectionEffects, this.refreshCollectionEffectLineHook);
    }

    private void RefreshCollectionEffectLine(AgeTransform tableitem, SimulationEffect.EffectDescription elementDescription, int index)
    {
        AgePrimitiveLabel label = tableitem.GetComponent<AgePrimitiveLabel>();
        label.Text = elementDescription.ToString();
    }

    private void RefreshPopulationThreshold()
    {
        PopulationCollectionBonusTrait.Item[] collectionBonuses = this.SelectedGuiPopulation.CollectionBonuses;
        if (collectionBonuses != null)
        {
            this.PopulationThresholdsTable.Visible = true;
            this.PopulationThresholdsTable.ReserveChildren(collectionBonuses.Length, this.PopulationThresholdItemPrefab, "Threshold");
            this.PopulationThresholdsTable.RefreshChildrenArray(this.SelectedGuiPopulation.CollectionBonuses, this.refreshPopulationThresholdItemHook);
        }
        else
        {
            this.PopulationThresholdsTable.Visible = false;
        }
    }

    /// <summary>
    /// Each segment gets an equal floored share of the table width; a width of 600 with 4 bonuses
    /// gives 150. The left margin grows by 4 per index before upscaling, so index 2 at factor 1
    /// gives 38.
    /// </summary>
    private void RefreshPopulationThresholdItem(AgeTransform item, PopulationCollectionBonusTrait.Item collectionBonus, int index)
    {
        item.Width = Mathf.FloorToInt(this.PopulationThresholdsTable.Width / this.SelectedGuiPopulation.CollectionBonuses.Length);
        float marginLeft = (30 + 4 * index) * AgeUtils.CurrentUpscaleFactor();
        int count = this.SelectedGuiPopulation.GetCount();
        ThresholdItem thresholdItem = item.GetComponent<ThresholdItem>();
        // Each segment spans from the previous bonus threshold to its own, and the first starts at
        // 0; thresholds 3, 6 and 10 give 0–3, 3–6 and 6–10.
        if (index > 0)
        {
            thresholdItem.Bind(collectionBonus, this.SelectedGuiPopulation.CollectionBonuses[index - 1].Threshold, collectionBonus.Threshold, count, marginLeft);
        }
        else
        {
            thresholdItem.Bind(collectionBonus, 0, collectionBonus.Threshold, count, marginLeft);
        }
    }

    /// <summary>
    /// When the population has no trait definitions, the table is left as it was.
    /// </summary>
    private void RefreshPsychoTraits()
    {
        PopulationPoliticalTraitDefinition[] populationPoliticalTraitDefinitions = this.SelectedGuiPopulation.PopulationPoliticalTraitDefinitions;
        if (populationPoliticalTraitDefinitions != null)
        {
            this.PsychoTraitItemsTable.ReserveChildren(populationPoliticalTraitDefinitions.Length, this.PsychoTraitItemPrefab, "PsychoTraitItem");
            this.PsychoTraitItemsTable.RefreshChildrenArray(populationPoliticalTraitDefinitions, new AgeTransform.RefreshTableItem<PopulationPoliticalTraitDefinition>(this.RefreshPsychoTraitItem));
        }
    }

    private void BindPopulationAffinityFilter(AgeTransform tableItem, IGuiPopulation iguiPopulation, int index)
    {
        PopulationAffinityFilter populationAffinityFilter = tableItem.GetComponent<PopulationAffinityFilter>();
        if (populationAffinityFilter != null)
        {
            populationAffinityFilter.Bind(iguiPopulation, this.InspectedEmpire, this.gameObject, index);
            // The toggle is on only for the filter whose population name matches the selection.
            populationAffinityFilter.Toggle.State = (iguiPopulation.Name == this.SelectedGuiPopulation.Name);
        }
    }

    private void RefreshPsychoTraitItem(AgeTransform tableItem, PopulationPoliticalTraitDefinition psychoTraitDefinition, int index)
    {
        PsychoTraitItem psychoTraitItem = tableItem.GetComponent<PsychoTraitItem>();
        if (psychoTraitItem != null)
        {
            psychoTraitItem.Bind(psychoTraitDefinition);
            AgeModifierSet ageModifierSet = psychoTraitItem.AgeTransform.AgeFirstModifierSet;
            // Staggers the items: each item's first modifier waits its own duration times its
            // index. With a duration of 0.2, the item at index 2 starts after 0.4.
            ageModifierSet.ModifierItems[0].StartDelay = ageModifierSet.ModifierItems[0].Duration * index;
        }
    }

    /// <summary>
    /// Asks for confirmation with the localized population title; the order is posted only from
    /// OnConfirmAssimilation.
    /// </summary>
    private void OnAssimilateButtonClickedCb()
    {
        Gui.GuiService.ShowMessage(Gui.Localize("%PopulationModalWindowAssimilateConfirmation", Gui.Localize(this.SelectedGuiPopulation.Title)), MessageBoxType.IMPORTANT, this.OnConfirmAssimilation, "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
    }

    private void OnConfirmAssimilation(object sender, MessageBoxResultEventArgs e)
    {
        // Only Ok posts the order, and it is issued for Gui.PlayerEmpire rather than
        // InspectedEmpire.
        if (e.Result == MessageBoxResult.Ok)
        {
            OrderAssimilatePopulation order = new OrderAssimilatePopulation(Gui.PlayerEmpire.Index, this.SelectedGuiPopulation.AffinityName);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
            Gui.PlaySound(2405249615u);
        }
    }

    /// <summary>
    /// Rebinds to the new empire and marks the window Dirty; a null empire leaves the window
    /// unbound.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        this.Unbind();
        if (playerEmpire != null)
        {
            this.Bind(playerEmpire);
            this.Dirty = true;
        }
    }

    private void OnPoliticsEnter(StaticString politicsName)
    {
        this.HighlightPolitics(politicsName);
    }

    private void OnPoliticsLeave(StaticString politicsName)
    {
        // The politics name is ignored; leaving any politics clears all highlights.
        this.HighlightPolitics(string.Empty);
    }

    /// <summary>
    /// A label or sector is highlighted only when its politics name equals the given name as a
    /// StaticString, so any name that matches nothing clears every highlight.
    /// </summary>
    private void HighlightPolitics(string politicsName)
    {
        for (int i = 0; i < this.PoliticsLabelsTable.Children.Count; i++)
        {
            PoliticsIconAndLabel politicsIconAndLabel = this.PoliticsLabelsTable.Children[i].GetComponent<PoliticsIconAndLabel>();
            politicsIconAndLabel.Highlight((StaticString)politicsName == politicsIconAndLabel.GuiPolitics.Name);
        }

        for (int j = 0; j < this.PoliticsFiltersContainer.Children.Count; j++)
        {
            PoliticsFilterSector politicsFilterSector = this.PoliticsFiltersContainer.Children[j].GetComponent<PoliticsFilterSector>();
            politicsFilterSector.Highlight((StaticString)politicsName == politicsFilterSector.GuiPolitics.Name);
        }
    }

    /// <summary>
    /// Sets the selection and syncs every toggle to it. It then refreshes the detail sections but
    /// not the filter table, so the existing filters are not rebound.
    /// </summary>
    private void OnTogglePopulationAffinityFilter(PopulationAffinityFilter populationAffinityFilter)
    {
        this.SelectedGuiPopulation = populationAffinityFilter.GuiPopulation;

        IEnumerable<PopulationAffinityFilter> childrenOfT = this.PopulationAffinityFiltersTable.GetChildren<PopulationAffinityFilter>(true);
        foreach (PopulationAffinityFilter childOfT in childrenOfT)
        {
            childOfT.Toggle.State = (childOfT.GuiPopulation.Name == this.SelectedGuiPopulation.Name);
        }

        this.RefreshAffinityDetails();
        this.RefreshPopulationThreshold();
        this.RefreshPsychoTraits();
        this.RefreshPoliticalImpacts();
        this.AnimateSelection();
    }

    private void OnClickBoostPopulationAffinityFilter(PopulationAffinityFilter populationAffinityFilter)
    {
        IGuiPopulation guiPopulation = populationAffinityFilter.GuiPopulation;
        // Only concrete GuiPopulation entries post a boost order; it is issued for
        // InspectedEmpire, and OnOrderProcessed marks the window Dirty when the ticket is raised.
        if (guiPopulation is GuiPopulation)
        {
            OrderApplyPopulationBoost order = new OrderApplyPopulationBoost(this.InspectedEmpire.Index, guiPopulation.Name);
            Ticket ticket;
            Gui.GetActivePlayerController().PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
        }
    }

    /// <summary>
    /// After an assimilation, the list is rebuilt and the selection is reset to the first entry
    /// rather than kept.
    /// </summary>
    private void DepartmentOfTheInterior_OnPopulationAssimilated()
    {
        this.guiPopulations = GuiPopulation.EnumerateGuiPopulations(this.InspectedEmpire, true, this.populationComparer);
        this.SelectedGuiPopulation = this.guiPopulations[0];
        this.Dirty = true;
    }

    private void OnOrderProcessed(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Rebuilds the list but keeps the current selection.
    /// </summary>
    private void DepartmentOfTheInterior_OnPopulationCountChanged(StaticString affinity)
    {
        this.guiPopulations = GuiPopulation.EnumerateGuiPopulations(this.InspectedEmpire, true, this.populationComparer);
        this.Dirty = true;
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // A refresh after either state change recomputes the assimilate button, whose enabled
        // state reads IsCurrentClientStateReady.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Orders filter transforms by descending population count: counts 5 and 2 give -1, so 5 comes
    /// first. If either filter has no population, the two compare as equal.
    /// </summary>
    private class GuiPopulationComparer : IComparer<AgeTransform>
    {
        public GuiPopulationComparer()
        {
        }

        public int Compare(AgeTransform left, AgeTransform right)
        {
            PopulationAffinityFilter leftAffinityFilter = left.GetComponent<PopulationAffinityFilter>();
            PopulationAffinityFilter rightAffinityFilter = right.GetComponent<PopulationAffinityFilter>();
            if (leftAffinityFilter.GuiPopulation != null && rightAffinityFilter.GuiPopulation != null)
            {
                return -leftAffinityFilter.GuiPopulation.GetCount().CompareTo(rightAffinityFilter.GuiPopulation.GetCount());
            }

            return 0;
        }
    }
}
