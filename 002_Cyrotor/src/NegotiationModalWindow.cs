/*
 * Drives the modal window in which the watching empire negotiates a diplomatic contract with an
 * inspected empire. Bind stores both empires and subscribes to treasury and relation events.
 * Showing the window asks the contract repository for a negotiation stub, and the ready callback
 * binds that contract to the two term panels and the contribution panel, then replays any
 * pre-filled terms. User actions never edit the contract directly: term toggles, quantity edits,
 * resets, AI suggestions, offers and truces are posted as orders. The events that come back mostly
 * set Dirty, so Refresh rebuilds the status, pressure gauge, panels and buttons. Hiding calls
 * Unbind, which sets an unsigned contract back to Inactive and detaches the contract, treasury and
 * relation handlers.
 */
#region Using Clauses
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Prism;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
#endregion

public class NegotiationModalWindow : GuiModalWindow
{
    #region Structure
    /// <summary>
    /// Queued request to select a term by name once the term panels list it. The application method
    /// picks the panel: ProviderOnly searches MyTermsPanel and ReceiverOnly searches HisTermsPanel
    /// (see RefreshAutoSelectedTerms).
    /// </summary>
    public struct AutoSelectedTermData
    {
        public AutoSelectedTermData(StaticString termName, DiplomaticTerm.ApplicationMethod applicationMethod)
        {
            this.TermName = termName;
            this.ApplicationMethod = applicationMethod;
        }

        public StaticString TermName;
        public DiplomaticTerm.ApplicationMethod ApplicationMethod;
    }

    /// <summary>
    /// One marker on the pressure or war-exhaust gauge, bound to a GaugeThresholdItem in
    /// PressureThresholdTable. FailureInfos holds the reasons the threshold is not reached; an
    /// empty list means it is met.
    /// </summary>
    private struct GaugeThresholdData
    {
        public GaugeThresholdData(float value, bool forward, string prefix, List<FailureInfo> failureInfos)
        {
            // Maps a threshold from the -100..100 scale onto the gauge's 0..100 scale. For
            // example, a threshold of 40 becomes (40 + 100) * 0.5 = 70, and -100 becomes 0.
            this.Value = (value + 100f) * .5f;
            this.Forward = forward;
            this.Prefix = prefix;
            this.FailureInfos = failureInfos;
        }

        public readonly float Value;
        public readonly string Prefix;
        public readonly List<FailureInfo> FailureInfos;
        public bool Forward;
    }
    #endregion

    #region Serializable fields
    public AgeTransform MainContent;
    public Transform DiplomaticAbilityItemPrefab;
    public Transform GaugeThresholdItem;

    public AgePrimitiveImage FactionMoodImage;
    public FullscreenAnimatedPortraitRenderer MoodPortraitRenderer;

    public AgePrimitiveLabel WindowTitle;

    public AgeControlToggle EmpireInfoToggle;
    public NegotiationEmpireInfoPanel EmpireInfoPanel;

    public NegotiationEmpireBannerPanel MyEmpireBanner;
    public NegotiationEmpireBannerPanel HisEmpireBanner;

    public AgePrimitiveImage DiplomaticStatusIcon;
    public AgePrimitiveLabel DiplomaticStatusLabel;
    public AgeTransform DiplomaticAbilitiesTable;
    public AgeTransform NoDiplomaticAbilitiesLabel;
    public AgePrimitiveLabel PressureGroupTitle;
    public AgeTransform TruceButton;
    public AgeTransform TruceButtonLabel;
    public DualityGauge PressureGauge;
    public AgeTransform PressureThresholdTable;

    public NegotiationTermsPanel MyTermsPanel;
    public AgeTransform MyTermsPanelMainContent;
    public AgePrimitiveLabel MyAtWarLabel;
    public NegotiationTermsPanel HisTermsPanel;
    public AgeTransform HisTermsPanelMainContent;
    public AgePrimitiveLabel HisAtWarLabel;
    public NegotiationContributionPanel ContributionPanel;

    public AgeTransform DealApprovalGroup;
    public AgeTooltip DealApprovalTooltip;
    public BiDirectionalGauge DealApprovalGauge;
    public AgeTransform AIEvaluationFeedbackContainer;
    public AgeTransform AIEvaluationFeedbackEffect;
    public AgeTransform[] AIEvaluationSmileys;

    public AgeTransform ResetButton;
    public AgeTransform SuggestTermsButton;
    public AgeTransform SuggestTermsStaticIcon;
    public AgeTransform SuggestTermsAnimatedIcon;

    public AgeTransform MakeOfferButton;
    public AgeTransform MakeOfferButtonLabel;
    public AgePrimitiveLabel OfferCostLabel;

    public AgeTransform CustomTooltipAnchor;
    public AgeTooltipAnchorMode CustomTooltipAnchorMode = AgeTooltipAnchorMode.BottomRight;

    public AgeTransform ContextualAlertMarkerForceTruce;
    #endregion

    #region Private variables
    /// <summary>
    /// Rebuilt from scratch on each RefreshPressure. Demand thresholds are filled in peace, and
    /// truce thresholds (exhaustThresholds) in war.
    /// </summary>
    private readonly List<GaugeThresholdData> pressureThresholds = new List<GaugeThresholdData>();
    private readonly List<GaugeThresholdData> exhaustThresholds = new List<GaugeThresholdData>();
    /// <summary>
    /// Maps an empire index to the number of times its negotiation window was opened during
    /// lastTurnSpokenTo. OnEndShow clears it when the turn number changes, so the counts are per
    /// turn.
    /// </summary>
    private readonly Dictionary<int, int> empiresSpokenToThisTurn = new Dictionary<int, int>();
    /// <summary>
    /// Terms copied in by PreFillTermsFromOtherContract. They are toggled into the new contract
    /// once it is ready, then cleared so they are applied only once.
    /// </summary>
    private readonly List<DiplomaticTerm> preFilledTermsFromOtherContract = new List<DiplomaticTerm>();
    private readonly List<AutoSelectedTermData> autoSelectedTermDatas = new List<AutoSelectedTermData>();
    /// <summary>
    /// Dynamic effect contexts picked while a demand-style contextual term is selected, keyed by
    /// the effect container name. OnSelectTerm adds, replaces or removes entries, and the panels
    /// and the offer order read the same dictionary instance.
    /// </summary>
    private readonly Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> selectedDynamicContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();

    private DiplomaticContract privateCurrentContract = null;
    private DepartmentOfTheTreasury privateWatchingDepartmentOfTheTreasury = null;
    private IGameService gameService;
    private IEndTurnService privateEndTurnService = null;
    private DiplomaticRelation privateDiplomaticRelation = null;
    private DiplomaticPortraitLipSync diplomaticPortraitLipSync = null;
    /// <summary>
    /// Set when the Proposed state order is posted. While it is true, UnBindActiveContract does not
    /// send the contract back to Inactive. It is cleared again if that order is rejected, or when a
    /// new contract is bound.
    /// </summary>
    private bool signOrderSent;
    private int lastTurnSpokenTo = -1;
    /// <summary>
    /// Gauge level on a 0..1 scale, cached by RefreshPressure. The threshold builders and the truce
    /// confirmation message read it afterwards, so RefreshPressure must run first.
    /// </summary>
    private float pressureGaugeLevel;
    private bool waitingForLipSyncEnd;
    private float empireWhichProposesEmpirePointInvestment;
    private float empireWhichReceivesEmpirePointInvestment;

    private IContextualDiplomacyService privateContextualDiplomacyService = null;
    private Cyrotor.Unity.Framework.IDatabase<ContextualDiplomaticTermDefinition> contextualTermsDatabase = null;
    private Cyrotor.Unity.Framework.IDatabase<ForeignAffairsConstructibleElement> diplomaticTermDefinitionDatabase;
    private Cyrotor.Unity.Framework.IDatabase<ScienceConstructibleElement> technologyDefinitionDatabase;

    private PrerequisiteContext prerequisiteContext;
    /// <summary>
    /// Suppresses one StartAIEvaluationFeedback call after FillContractWithTerms. It stays set
    /// while the suggest-terms animation is visible.
    /// </summary>
    private bool dontStartAIEvaluationFeedback;
    /// <summary>
    /// Set when a suggest-terms order is rejected. CanSuggestTerms then disables the button until
    /// the term collection changes or the window is shown again.
    /// </summary>
    private bool lastSuggestTermsFailed;
    #endregion

    #region Constructors
    public NegotiationModalWindow()
    {
    }
    #endregion

    #region Public properties
    public GuiEmpire WatchingGuiEmpire { get; private set; }
    public GuiEmpire InspectedGuiEmpire { get; private set; }
    public DepartmentOfForeignAffairs WatchingDepartmentOfForeignAffairs { get; private set; }
    /// <summary>
    /// The setter moves the resource event subscriptions from the old treasury to the new one.
    /// Assigning null, as Unbind does, only unsubscribes.
    /// </summary>
    public DepartmentOfTheTreasury WatchingDepartmentOfTheTreasury
    {
        get
        {
            return this.privateWatchingDepartmentOfTheTreasury;
        }
        private set
        {
            if (privateWatchingDepartmentOfTheTreasury != null)
            {
                privateWatchingDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                privateWatchingDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }

            this.privateWatchingDepartmentOfTheTreasury = value;

            if (privateWatchingDepartmentOfTheTreasury != null)
            {
                privateWatchingDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                privateWatchingDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }
    /// <summary>
    /// The setter moves the OnTermCollectionChanged handler from the previous contract to the new
    /// one. The AI evaluation handlers are managed separately in BindContract and
    /// UnBindActiveContract.
    /// </summary>
    public DiplomaticContract CurrentContract
    {
        get
        {
            return this.privateCurrentContract;   
        }
        set
        {
            if (privateCurrentContract != null)
                privateCurrentContract.OnTermCollectionChanged -= this.DiplomaticContract_OnTermCollectionChanged;

            this.privateCurrentContract = value;

            if(privateCurrentContract != null)
                privateCurrentContract.OnTermCollectionChanged += this.DiplomaticContract_OnTermCollectionChanged;
        }
    }
    public GuiContextualDiplomaticTerm SelectedGuiContextualDiplomaticTerm { get; private set; }

    /// <summary>
    /// Returns the AI suggestion stored on the contract for whichever side the inspected empire
    /// occupies, proposer or receiver. It returns null when none has arrived yet, or when the
    /// inspected empire is neither party. The getter dereferences CurrentContract, so callers must
    /// have a bound contract.
    /// </summary>
    private AISuggestTermsEvaluation AISuggestTermsEvaluation
    {
        get
        {
            AISuggestTermsEvaluation aiEvaluation = null;
            if (CurrentContract.EmpireWhichProposes.Index == InspectedGuiEmpire.Index)
            {
                if (CurrentContract.EmpireWhichProposesAISuggestTermsEvaluation != null)
                {
                    aiEvaluation = CurrentContract.EmpireWhichProposesAISuggestTermsEvaluation;
                }
            }
            else if (CurrentContract.EmpireWhichReceives.Index == InspectedGuiEmpire.Index)
            {
                if (CurrentContract.EmpireWhichReceivesAISuggestTermsEvaluation != null)
                {
                    aiEvaluation = CurrentContract.EmpireWhichReceivesAISuggestTermsEvaluation;
                }
            }

            return aiEvaluation;
        }
    }

    private Cyrotor.WeakReference<IDiplomaticContractRepositoryService> DiplomaticContractRepositoryService { get; set; }
    private Cyrotor.WeakReference<IDiplomaticWarRepositoryService> DiplomaticWarRepositoryService { get; set; }
    /// <summary>
    /// The setter moves the GameClientStateChange handler. OnBeginShow assigns the service and
    /// OnEndHide clears it, so state changes are only tracked while the window is up.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (privateEndTurnService != null)
            {
                privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (privateEndTurnService != null)
            {
                privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
            }
        }
    }
    private IContextualDiplomacyService ContextualDiplomacyService 
    {
        get
        {
            return this.privateContextualDiplomacyService;
        }
        set
        {
            if(privateContextualDiplomacyService != null)
            {
            }

            this.privateContextualDiplomacyService = value;

            if(privateContextualDiplomacyService != null)
            {
            }
        }
    }
    /// <summary>
    /// Fetched on first use and cached, because FillContractWithTerms passes it to
    /// DiplomacyAIHelpers.ProcessTermChanges each time.
    /// </summary>
    private Cyrotor.Unity.Framework.IDatabase<ForeignAffairsConstructibleElement> DiplomaticTermDefinitionDatabase
    {
        get
        {
            if (this.diplomaticTermDefinitionDatabase == null)
            {
                this.diplomaticTermDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
            }
            return this.diplomaticTermDefinitionDatabase;
        }
    }
    private Cyrotor.Unity.Framework.IDatabase<ScienceConstructibleElement> TechnologyDefinitionDatabase
    {
        get
        {
            if (this.technologyDefinitionDatabase == null)
            {
                this.technologyDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ScienceConstructibleElement>(false);
            }
            return this.technologyDefinitionDatabase;
        }
    }
    /// <summary>
    /// Whether the feedback is running is read straight from the container's visibility. Start and
    /// Stop therefore toggle that visibility instead of keeping a separate flag.
    /// </summary>
    private bool AIEvaluationFeedbackRunning { get { return this.AIEvaluationFeedbackContainer.Visible; } }
    /// <summary>
    /// Holds the inspected empire's relation toward the watching empire. The setter moves the
    /// AttitudeChange handler so that attitude changes mark the window dirty.
    /// </summary>
    private DiplomaticRelation DiplomaticRelation
    {
        get
        {
            return this.privateDiplomaticRelation;
        }
        set
        {
            if (privateDiplomaticRelation != null)
            {
                privateDiplomaticRelation.AttitudeChange -= this.DiplomaticRelation_AttitudeChange;
            }

            this.privateDiplomaticRelation = value;

            if (privateDiplomaticRelation != null)
            {
                privateDiplomaticRelation.AttitudeChange += this.DiplomaticRelation_AttitudeChange;
            }
        }
    }
    private NotificationDiplomaticContractStateChange NotificationContract { get; set; }
    #endregion

    #region Public methods
    /// <summary>
    /// Must be called before the window is shown, because OnBeginShow refuses to start a
    /// negotiation without both empires. It caches the watching empire's foreign affairs and
    /// treasury agencies. It reads the relation from the inspected empire's side, binds the banners
    /// and info panel, and builds a prerequisite context over the watching empire's simulation
    /// object.
    /// </summary>
    public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire)
    {
        this.WatchingGuiEmpire = watchingGuiEmpire;
        this.InspectedGuiEmpire = inspectedGuiEmpire;
        Diagnostics.Assert(this.WatchingGuiEmpire != null);
        Diagnostics.Assert(this.InspectedGuiEmpire != null);

        this.WatchingDepartmentOfForeignAffairs = this.WatchingGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
        Diagnostics.Assert(this.WatchingDepartmentOfForeignAffairs != null);

        this.WatchingDepartmentOfTheTreasury = this.WatchingGuiEmpire.Empire.GetAgency<DepartmentOfTheTreasury>();
        Diagnostics.Assert(this.WatchingDepartmentOfTheTreasury != null);

        DepartmentOfForeignAffairs inspectedDepartmentOfForeignAffairs = this.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
        this.DiplomaticRelation = inspectedDepartmentOfForeignAffairs.GetDiplomaticRelation(this.WatchingGuiEmpire.Empire);

        // BindFactionMood reads InspectedGuiEmpire, so it has to run after the two empire
        // properties are set.
        this.BindFactionMood();

        this.EmpireInfoPanel.Bind(this.InspectedGuiEmpire, this.WatchingGuiEmpire);

        this.MyEmpireBanner.Bind(this.WatchingGuiEmpire);
        this.HisEmpireBanner.Bind(this.InspectedGuiEmpire);

        prerequisiteContext = new PrerequisiteContext(this.WatchingGuiEmpire.Empire.SimulationObject);
        prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, this.WatchingGuiEmpire.Empire.SimulationObject);

        // Clears any contextual selection left over, so a new negotiation starts in normal
        // (non-demand) mode.
        SelectedGuiContextualDiplomaticTerm = null;
        selectedDynamicContexts.Clear();

        this.PressureGauge.Bind(this);

        // The lip-sync component exists only once the portrait renderer has reported a portrait
        // through OnPortraitAdded. Without one, dialogue is skipped.
        if (this.diplomaticPortraitLipSync != null)
        {
            this.diplomaticPortraitLipSync.Bind(WatchingGuiEmpire.Empire, InspectedGuiEmpire.Empire);
        }
    }
    /// <summary>
    /// Variant used when the negotiation is opened from a notification. The notification is stored
    /// first, so OnMakeOffer can dismiss it after a proposal is sent.
    /// </summary>
    public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire, NotificationDiplomaticContractStateChange notificationContract)
    {
        this.NotificationContract = notificationContract;
        this.Bind(watchingGuiEmpire, inspectedGuiEmpire);
    }
    /// <summary>
    /// Reached from OnEndHide. The feedback is stopped and the contract unbound while
    /// WatchingGuiEmpire is still set, because UnBindActiveContract posts its Inactive order
    /// through that empire's client. Pending prefill and auto-select requests are dropped here too.
    /// </summary>
    public void Unbind()
    {
        waitingForLipSyncEnd = false;

        if (this.diplomaticPortraitLipSync != null)
        {
            this.diplomaticPortraitLipSync.Unbind();
        }

        StopAIEvaluationFeedback(true);

        this.UnBindActiveContract();
        this.DiplomaticRelation = null;
        this.WatchingDepartmentOfForeignAffairs = null;
        this.WatchingDepartmentOfTheTreasury = null;
        this.InspectedGuiEmpire = null;
        this.WatchingGuiEmpire = null;
        this.NotificationContract = null;
        this.selectedDynamicContexts.Clear();
        this.SelectedGuiContextualDiplomaticTerm = null;
        this.prerequisiteContext = null;
        this.autoSelectedTermDatas.Clear();
        this.preFilledTermsFromOtherContract.Clear();
        // The investments are only consumed by the next OnBeginShow, so zeroing them keeps a later
        // negotiation from reusing a pre-fill's values.
        this.empireWhichProposesEmpirePointInvestment = 0.0f;
        this.empireWhichReceivesEmpirePointInvestment = 0.0f;

        this.EmpireInfoPanel.Unbind();
        this.MyEmpireBanner.Unbind();
        this.HisEmpireBanner.Unbind();
        this.MyTermsPanel.Unbind();
        this.HisTermsPanel.Unbind();
        this.ContributionPanel.Unbind();
        this.PressureGauge.Unbind();
    }
    /// <summary>
    /// Queues terms and empire point investments from an earlier contract. Call it before showing
    /// the window: OnBeginShow passes the investments to the new stub, and
    /// OnDiplomaticContractReadyForNegotiation toggles each queued term into the new contract.
    /// </summary>
    public void PreFillTermsFromOtherContract(ReadOnlyCollection<DiplomaticTerm> terms, float empireWhichProposesEmpirePointInvestment, float empireWhichReceivesEmpirePointInvestment)
    {
        for(int i = 0; i < terms.Count; i++)
        {
            this.preFilledTermsFromOtherContract.Add(terms[i]);
        }

        this.empireWhichProposesEmpirePointInvestment = empireWhichProposesEmpirePointInvestment;
        this.empireWhichReceivesEmpirePointInvestment = empireWhichReceivesEmpirePointInvestment;
    }
    /// <summary>
    /// Queues a term to select automatically. The queue is drained in Refresh after the term panels
    /// refresh, so the name only needs to match a term available at that point.
    /// </summary>
    public void AutoSelectTerm(StaticString termName, DiplomaticTerm.ApplicationMethod applicationMethod)
    {
        this.autoSelectedTermDatas.Add(new AutoSelectedTermData(termName, applicationMethod));
    }
    #endregion

    #region Overrides
    /// <summary>
    /// The portrait callbacks are attached once here, so diplomaticPortraitLipSync follows
    /// whichever portrait the mood renderer currently shows.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (MoodPortraitRenderer != null)
        {
            MoodPortraitRenderer.OnAddPortrait += OnPortraitAdded;
            MoodPortraitRenderer.OnRemovePortrait += OnPortraitRemoved;
        }
    }
    /// <summary>
    /// Waits for each service in turn and stores the repositories as weak references. The term
    /// panels load only after that, with MyTermsPanel given true and HisTermsPanel false for their
    /// type filters.
    /// </summary>
    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        yield return Gui.WaitForServiceThenAssignWeakRef<IDiplomaticContractRepositoryService>(serviceWeakRef => this.DiplomaticContractRepositoryService = serviceWeakRef);
        yield return Gui.WaitForServiceThenAssignWeakRef<IDiplomaticWarRepositoryService>(serviceWeakRef => this.DiplomaticWarRepositoryService = serviceWeakRef);
        yield return Gui.WaitForServiceThenAssign<IGameService>(service => gameService = service);
        yield return Gui.WaitForServiceThenAssign<IContextualDiplomacyService>(service => this.ContextualDiplomacyService = service);

        MyTermsPanel.Load();
        MyTermsPanel.LoadTermTypeFilters(true);
        HisTermsPanel.Load();
        HisTermsPanel.LoadTermTypeFilters(false);
    }
    protected override void OnGameReleasing()
    {
        MyTermsPanel.UnloadTermTypeFilter();
        MyTermsPanel.Unload();
        HisTermsPanel.UnloadTermTypeFilter();
        HisTermsPanel.Unload();

        // Only the contract repository reference is dropped here. The war repository and the other
        // services keep their references.
        this.DiplomaticContractRepositoryService = null;

        base.OnGameReleasing();
    }
    /// <summary>
    /// Checks the binding, shows the portrait and resets the info toggle when its panel is hidden.
    /// It then requests a negotiation contract stub. The contract arrives later through
    /// OnDiplomaticContractReadyForNegotiation, so the first Refresh may find no contract and hide
    /// MainContent.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        if (this.WatchingGuiEmpire == null || this.InspectedGuiEmpire == null)
        {
            Diagnostics.LogError("The NegotiationModalWindow has not been correctly binded.");
            return;
        }

        if (MoodPortraitRenderer != null)
        {
            MoodPortraitRenderer.Show();
        }

        if (!this.EmpireInfoPanel.Visible)
        {
            this.EmpireInfoToggle.AgeTransform.ResetAllModifiers(true, false, true);
        }

        StopAIEvaluationFeedback(true);

        uint callerTicket;
        // The callback binds the contract only when the stub reports Ready, so other results leave
        // the window without content.
        DiplomaticContractRepositoryService.Target.InitializeAndStartContractStub(WatchingGuiEmpire.Empire, InspectedGuiEmpire.Empire, ContractStubDefinition.Names.Negotiation, out callerTicket, OnDiplomaticContractReadyForNegotiation, empireWhichProposesEmpirePointInvestment, empireWhichReceivesEmpirePointInvestment);

        this.Dirty = true;

        IPrismGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IPrismGameService>();
        if (gameService != null)
        {
            gameService.Notify(PrismDataType.ScreenOpened, this.name, null);
        }

        this.EndTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();

        // Hides any leftover suggest animation and re-enables MainContent. lastSuggestTermsFailed
        // is reset afterwards, so each opening starts with suggestions allowed.
        StopSuggestTermsFeedback(false);
        this.lastSuggestTermsFailed = false;
    }
    /// <summary>
    /// Plays a greeting that depends on how often this empire was opened this turn. First open: the
    /// lookup fails, 1 is stored and the local count stays 0, so Hello plays. Second open: the
    /// count becomes 2 and HelloAgain plays with the base attitude. Third open: the count becomes 3
    /// and the attitude is degraded once, and so on.
    /// </summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();

        // The Unity object test treats a destroyed lip-sync component as absent as well as a null
        // one.
        if (diplomaticPortraitLipSync)
        {
            int iEmpire = this.InspectedGuiEmpire.Index;
            int turn = (this.gameService.Game as Game).Turn;

            if (turn != this.lastTurnSpokenTo)
            {
                this.lastTurnSpokenTo = turn;
                this.empiresSpokenToThisTurn.Clear();
            }

            int nbTimesSpokenThisTurn = 0;
            if (!empiresSpokenToThisTurn.TryGetValue(iEmpire, out nbTimesSpokenThisTurn))
            {
                this.empiresSpokenToThisTurn.Add(iEmpire, 1);
            }
            else
            {
                this.empiresSpokenToThisTurn[iEmpire] = ++nbTimesSpokenThisTurn;
            }

            DiplomaticLipSyncAttitudeType attitudeType = diplomaticPortraitLipSync.LipSyncAttitude;
            // An unset attitude would give no usable line, so Suspicious is used as the default.
            if (attitudeType == DiplomaticLipSyncAttitudeType.Unset)
            {
                attitudeType = DiplomaticLipSyncAttitudeType.Suspicious;
            }

            if (nbTimesSpokenThisTurn == 0)
            {
                this.diplomaticPortraitLipSync.PlayDialogue(DiplomaticDialogueType.Hello, true, false, attitudeType);
            }
            else
            {
                for (int i = 0; i < nbTimesSpokenThisTurn - 2; ++i)
                {
                    attitudeType = diplomaticPortraitLipSync.GetDegradeLipSyncAttitude(attitudeType);
                }

                this.diplomaticPortraitLipSync.PlayDialogue(DiplomaticDialogueType.HelloAgain, true, false, attitudeType);
            }
        }
    }
    /// <summary>
    /// The end-turn service is detached before Unbind, so a late state change cannot mark an
    /// unbound window dirty.
    /// </summary>
    protected override void OnEndHide()
    {
        this.EndTurnService = null;

        if (MoodPortraitRenderer != null)
        {
            MoodPortraitRenderer.Hide();
        }

        this.Unbind();

        base.OnEndHide();
    }
    /// <summary>
    /// Rebuilds the visible state from the bound contract. With no contract yet, only MainContent
    /// is hidden. Otherwise the order matters: pressure is computed before the panels, and the term
    /// panels refresh before RefreshAutoSelectedTerms looks up terms in them.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        if (this.CurrentContract == null)
        {
            this.MainContent.Visible = false;

            return;
        }
        else
        {
            this.MainContent.Visible = true;
        }

        this.WindowTitle.Text = "%NegotiationModalWindowTitle";

        this.RefreshDiplomaticStatus();

        this.MyEmpireBanner.RefreshNow();
        this.HisEmpireBanner.RefreshNow();

        this.RefreshPressure();

        this.MyTermsPanel.SelectedContextualTerm = SelectedGuiContextualDiplomaticTerm;
        this.MyTermsPanel.SelectedDynamicContexts = this.selectedDynamicContexts;
        this.MyTermsPanel.RefreshNow();
        this.MyTermsPanelMainContent.Visible = this.transform != null;

        // The at-war label replaces both term lists when the relation is a war state and
        // MyTermsPanel has no visible terms. The same flag drives his side too.
        var atWar = this.MyTermsPanel.TermsTable.GetVisibleChildrenCount() == 0 && this.DiplomaticRelation.State.IsWarState;
        MyAtWarLabel.Visible = atWar;
        MyAtWarLabel.AgeTransform.CenterOnParentVertically();
        this.MyTermsPanelMainContent.Visible = !atWar;

        this.HisTermsPanel.SelectedContextualTerm = SelectedGuiContextualDiplomaticTerm;
        this.HisTermsPanel.SelectedDynamicContexts = this.selectedDynamicContexts;
        this.HisTermsPanel.RefreshNow();
        this.HisAtWarLabel.Visible = atWar;
        this.HisAtWarLabel.AgeTransform.CenterOnParentVertically();
        this.HisTermsPanelMainContent.Visible = !atWar;

        this.ContributionPanel.SelectedGuiContextualDiplomaticTerm = SelectedGuiContextualDiplomaticTerm;
        this.ContributionPanel.SelectedDynamicContexts = this.selectedDynamicContexts;
        this.ContributionPanel.RefreshNow();

        // For AI partners the contribution panel shrinks to leave room for the approval gauge
        // below it. For example, MainContent height 800, panel Y 300, approval group 120 and
        // spacing 10 give 800 - 300 - 120 - 10 = 370. For human partners the panel fills down to
        // the bottom.
        if (this.InspectedGuiEmpire.Empire.IsControlledByAI)
        {
            this.DealApprovalGroup.Visible = true;
            float contributionPanelHeight = this.MainContent.Height
                - this.ContributionPanel.AgeTransform.Y
                - this.DealApprovalGroup.Height
                - this.MainContent.VerticalSpacing;

            this.ContributionPanel.AgeTransform.Height = contributionPanelHeight;

        }
        else
        {
            this.DealApprovalGroup.Visible = false;
            this.ContributionPanel.AgeTransform.Height = this.MainContent.Height - this.ContributionPanel.AgeTransform.Y;
        }

        this.RefreshButtons();
        this.RefreshAutoSelectedTerms();


    }
    #endregion

    #region Private methods

    /// <summary>
    /// Sets the music state for the inspected faction's affinity, shows its mood image and loads
    /// its animated portrait. Each known affinity selects a different state value under the same
    /// group value. An unrecognised affinity only logs a warning and leaves the audio state
    /// unchanged.
    /// </summary>
    private void BindFactionMood()
    {
        var audioService = Cyrotor.Unity.Framework.Services.GetService<IAudioService>();
        var affinity = InspectedGuiEmpire.Empire.Faction.Affinity.Name;
        if (affinity == FactionTrait.AffinityGameplaySophons)
        {
            audioService.SetState(2712822784u, 447286692u);
        }
        else if (affinity == FactionTrait.AffinityGameplayCravers)
        {
            audioService.SetState(2712822784u, 409481101u);
        }
        else if (affinity == FactionTrait.AffinityGameplayVampirilis)
        {
            audioService.SetState(2712822784u, 3973183827u);
        }
        else if (affinity == FactionTrait.AffinityGameplayVenetians)
        {
            audioService.SetState(2712822784u, 1969218632u);
        }
        else if (affinity == FactionTrait.AffinityGameplayUnitedEmpire)
        {
            audioService.SetState(2712822784u, 709699584u);
        }
        else if (affinity == FactionTrait.AffinityGameplayHoratio)
        {
            audioService.SetState(2712822784u, 3311800759u);
        }
        else if (affinity == FactionTrait.AffinityGameplayTimeLords)
        {
            audioService.SetState(2712822784u, 2151776255u);
        }
        else if (affinity == FactionTrait.AffinityGameplayUnfallen)
        {
            audioService.SetState(2712822784u, 1938649161u);
        }
        else if (affinity == FactionTrait.AffinityGameplayVaulters)
        {
            audioService.SetState(2712822784u, 1531124369u);
        }
        else
        {
            Audio.LogWarning("Unknown faction affinity {0}.", new object[]
            {
                    affinity
            });
        }
        this.FactionMoodImage.Image = Gui.GetTexture(InspectedGuiEmpire.GuiFaction.Faction.Affinity, Gui.ImageSize.Mood, null);

        // SetMainPortrait makes the renderer raise OnAddPortrait, which is where
        // diplomaticPortraitLipSync gets assigned.
        GameObject model = InspectedGuiEmpire.GuiFaction.LoadModel(false);
        if (model != null)
        {
            MoodPortraitRenderer.SetMainPortrait(model, true);
        }
    }
    /// <summary>
    /// Called when the stub is ready. The window is the watching side, so MyTermsPanel lists terms
    /// the watching empire provides (ProviderOnly) and HisTermsPanel lists terms the inspected
    /// empire provides to it (ReceiverOnly).
    /// </summary>
    private void BindContract(DiplomaticContract contract)
    {
        this.signOrderSent = false;
        this.CurrentContract = contract;

        this.MyTermsPanel.Bind(this.gameObject, this.WatchingGuiEmpire, this.InspectedGuiEmpire, this.CurrentContract, true, DiplomaticTerm.ApplicationMethod.ProviderOnly);
        this.HisTermsPanel.Bind(this.gameObject, this.InspectedGuiEmpire, this.WatchingGuiEmpire, this.CurrentContract, false, DiplomaticTerm.ApplicationMethod.ReceiverOnly);
        this.ContributionPanel.Bind(this.gameObject, this.WatchingGuiEmpire, this.InspectedGuiEmpire, this.CurrentContract, true);

        // Shows an AI evaluation that arrived before the window bound the contract. Only the
        // evaluation belonging to the inspected empire's side is used.
        if (this.CurrentContract.EmpireWhichProposes.Index == this.InspectedGuiEmpire.Index)
        {
            if (this.CurrentContract.EmpireWhichProposesAIEvaluation != null)
            {
                this.RefreshDealApproval(this.CurrentContract.EmpireWhichProposesAIEvaluation);
            }
        }
        else if (this.CurrentContract.EmpireWhichReceives.Index == this.InspectedGuiEmpire.Index)
        {
            if (this.CurrentContract.EmpireWhichReceivesAIEvaluation != null)
            {
                this.RefreshDealApproval(this.CurrentContract.EmpireWhichReceivesAIEvaluation);
            }
        }

        this.CurrentContract.OnAIEvaluationReceived += this.CurrentContract_OnAIEvaluationReceived;
        this.CurrentContract.OnAISuggestTermsEnded += this.CurrentContract_OnAISuggestTermsEnded;

        this.RefreshNow();
    }
    /// <summary>
    /// Detaches the AI event handlers. A contract still in Negotiation with no proposal sent is set
    /// back to Inactive through an order. Setting CurrentContract to null also detaches the term
    /// collection handler.
    /// </summary>
    private void UnBindActiveContract()
    {
        if (this.CurrentContract != null)
        {
            this.CurrentContract.OnAIEvaluationReceived -= this.CurrentContract_OnAIEvaluationReceived;
            this.CurrentContract.OnAISuggestTermsEnded -= this.CurrentContract_OnAISuggestTermsEnded;

            if (this.CurrentContract.State == DiplomaticContractState.Negotiation && this.signOrderSent == false)
            {
                Cyrotor.Unity.Game.Orders.Order changeState = new OrderChangeDiplomaticContractState(this.CurrentContract, DiplomaticContractState.Inactive);
                this.WatchingGuiEmpire.Empire.PlayerControllers.Client.PostOrder(changeState);
            }
        }

        this.CurrentContract = null;
    }
    /// <summary>
    /// Shows the relation state's name, icon and tooltip, and lists the diplomatic abilities the
    /// watching empire holds toward the inspected one. With no abilities, the table is hidden and a
    /// label is shown instead.
    /// </summary>
    private void RefreshDiplomaticStatus()
    {
        var diplomaticStatus = Cyrotor.Unity.Gui.Gui.ColorizeText(Gui.GetLocalizedTitle(this.DiplomaticRelation.State.Name), Cyrotor.Unity.Gui.Gui.GetColor("ColorLabelVariable", false));

        this.DiplomaticStatusIcon.Image = Cyrotor.Unity.Gui.Gui.GetTexture(this.DiplomaticRelation.State.Name, Gui.ImageSize.Medium, null);
        this.DiplomaticStatusLabel.Text = Gui.Localize("%NegotiationModalWindowDiplomaticStatusTitle", diplomaticStatus);

        if (this.DiplomaticStatusIcon.AgeTransform.AgeTooltip != null)
        {
            this.DiplomaticStatusIcon.AgeTransform.AgeTooltip.Content = Gui.GetLocalizedDescription(this.DiplomaticRelation.State.Name);
        }

        ReadOnlyCollection<DiplomaticAbility> diplomaticAbilityCollection = this.WatchingGuiEmpire.GetDiplomaticAbilities(this.InspectedGuiEmpire.Empire, true);

        if (diplomaticAbilityCollection.Count > 0)
        {
            this.NoDiplomaticAbilitiesLabel.Visible = false;
            this.DiplomaticAbilitiesTable.Visible = true;

            // ReserveChildren instantiates enough prefab items, RefreshChildrenIList binds each
            // item through BindDiplomaticAbility, and the table is then laid out and centred.
            DiplomaticAbilitiesTable.ReserveChildren(diplomaticAbilityCollection.Count, this.DiplomaticAbilityItemPrefab, "DiplomaticAbilityItem");
            DiplomaticAbilitiesTable.RefreshChildrenIList(diplomaticAbilityCollection, this.BindDiplomaticAbility);
            DiplomaticAbilitiesTable.ArrangeChildren(false);
            DiplomaticAbilitiesTable.CenterOnParentHorizontally();
        }
        else
        {
            this.NoDiplomaticAbilitiesLabel.Visible = true;
            this.DiplomaticAbilitiesTable.Visible = false;
        }

        if (diplomaticPortraitLipSync != null)
        {
            diplomaticPortraitLipSync.Refresh();
        }
    }

    private void BindDiplomaticAbility(AgeTransform tableItem, DiplomaticAbility diplomaticAbility, int index)
    {
        DiplomaticAbilityItem diplomaticAbilityItem = tableItem.GetComponent<DiplomaticAbilityItem>();

        if (diplomaticAbilityItem != null)
        {
            diplomaticAbilityItem.Bind(diplomaticAbility, this.InspectedGuiEmpire, true);
        }
    }
    /// <summary>
    /// Converts the diplomatic gauge level from -1..1 to 0..1. For example, 0.4 gives 0.5 * 1.4 =
    /// 0.7. It then rebuilds the threshold markers for the current relation and decides whether the
    /// truce button is enabled.
    /// </summary>
    private void RefreshPressure()
    {
        pressureGaugeLevel = 0.5f * (this.WatchingGuiEmpire.GetDiplomaticGaugeLevelWith(this.InspectedGuiEmpire.Empire) + 1.0f);
        var diplomaticGaugeTrend = this.WatchingGuiEmpire.GetDiplomaticGaugeTrendWith(this.InspectedGuiEmpire.Empire);

        // Gift pressure is on a -100..100 scale, and the gauge spans two units over its 0..1
        // width. A gift worth 20 therefore becomes 20 * 0.01 * 0.5 = 0.1 of the gauge.
        float pressureEffectAsGift = this.GetPressureGainFromGift() * .01f * .5f;

        if(pressureEffectAsGift > 0f)
        {
            this.PressureGauge.Refresh(0.0f, 1.0f, pressureGaugeLevel, diplomaticGaugeTrend, pressureEffectAsGift);
        }
        else
        {   // Doesn't accept to display negative pressure -> can confuse player's notion of pressure
            this.PressureGauge.Refresh(0.0f, 1.0f, pressureGaugeLevel, diplomaticGaugeTrend, 0.0f);
        }

        StaticString forceTruceFailureFlag = null;
        exhaustThresholds.Clear();

        pressureThresholds.Clear();

        // In war, the inspected empire's low and high forced-truce thresholds become markers. The
        // low marker counts as met when the gauge is at or below it, and the high marker when the
        // gauge is at or above it.
        if (this.DiplomaticRelation.State.IsWarState)
        {
            this.BuildTruceThreshold(this.InspectedGuiEmpire.Empire.GetPropertyValue("ForcedTruceLowThreshold"), false);
            this.BuildTruceThreshold(this.InspectedGuiEmpire.Empire.GetPropertyValue("ForcedTruceHighThreshold"), true);

            this.PressureThresholdTable.ReserveChildren(this.exhaustThresholds.Count, this.GaugeThresholdItem, "ExhaustThreshold");
            this.PressureThresholdTable.RefreshChildrenIList(this.exhaustThresholds, this.RefreshGaugeThreshold);

            PressureGroupTitle.Text = Gui.Localize("%NegotiationModalWindowWarPressureTitle");
            PressureGroupTitle.AgeTransform.AgeTooltip.Content = Gui.Localize("%NegotiationModalWindowWarPressureDescription");
            this.PressureGauge.AgeTransform.AgeTooltip.Content = this.GetPressureTooltipContent("%NegotiationModalWindowWarPressureDescription");
            TruceButton.Visible = true;

            // A failure flag survives only if every threshold has failures. The first met
            // threshold clears the flag and stops the loop, which leaves the truce button enabled.
            // For example, if the low marker fails and the high marker is met, the button is
            // enabled.
            for(int i = 0; i < this.exhaustThresholds.Count; ++i)
            {
                GaugeThresholdData exhaustThreshold = this.exhaustThresholds[i];
                if(exhaustThreshold.FailureInfos != null && exhaustThreshold.FailureInfos.Count > 0)
                {
                    forceTruceFailureFlag = exhaustThreshold.FailureInfos[0].Flag;
                }
                else
                {
                    forceTruceFailureFlag = null;
                    break;
                }
            }
            
        }
        else
        {
            // In peace, one marker is built for the minimum of each contextual term definition
            // whose condition is a pressure condition. Definitions without a condition, or with
            // another kind of condition, are skipped.
            IDatabase<ContextualDiplomaticTermDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
            foreach (ContextualDiplomaticTermDefinition item in database)
            {
                if (item == null)
                    continue;
                if (item.Condition == null)
                    continue;
                if (item.Condition as ContextualDiplomaticTermCondition_Pressure == null)
                    continue;
                ContextualDiplomaticTermCondition_Pressure condition = item.Condition as ContextualDiplomaticTermCondition_Pressure;
                if (this.pressureThresholds.Any(match => match.Value == condition.Minimum))
                    continue;
                this.BuildDemandThreshold(condition.Minimum);
            }

            this.PressureThresholdTable.ReserveChildren(this.pressureThresholds.Count, this.GaugeThresholdItem, "PressureThreshold");
            this.PressureThresholdTable.RefreshChildrenIList(this.pressureThresholds, this.RefreshGaugeThreshold);

            PressureGroupTitle.Text = Gui.Localize("%NegotiationModalWindowInfluencePressureTitle");
            PressureGroupTitle.AgeTransform.AgeTooltip.Content = Gui.Localize("%NegotiationModalWindowInfluencePressureDescription");
            PressureGauge.AgeTransform.AgeTooltip.Content = this.GetPressureTooltipContent("%NegotiationModalWindowInfluencePressureDescription");
            TruceButton.Visible = false;
        }

        if (forceTruceFailureFlag == null)
        {
            TruceButton.Enable = true;
            TruceButton.AgeTooltip.Content = Gui.Localize("%NegotiationModalWindowTruceButtonDescription");
        }
        else
        {
            TruceButton.Enable = false;
            TruceButton.AgeTooltip.Content = Gui.FormatFailure("%NegotiationModalWindowTruceButtonDescription", forceTruceFailureFlag);
        }
        ContextualAlertMarkerForceTruce.Visible = TruceButton.Enable;
        // The button is sized to end at the right edge of its label, so longer localized text
        // widens it.
        TruceButton.Width = TruceButtonLabel.X + TruceButtonLabel.Width;
    }

    /// <summary>
    /// Sums the gift pressure of every term in every option of the contract, then caps the total at
    /// the negated pressure the watching empire already has toward the receiver. For example, a sum
    /// of 30 with an existing value of -10 gives min(30, 10) = 10. With an existing value of 5 it
    /// gives -5, and RefreshPressure then shows no gift effect.
    /// </summary>
    private float GetPressureGainFromGift()
    {
        // Calcul de l'absorption
        float absorbedPressure = this.WatchingDepartmentOfForeignAffairs.GetDiplomaticPressureValueTowardEmpire(CurrentContract.EmpireWhichReceives.Index);
        // The receiver's department is fetched only for the assertion and is not used in the
        // calculation.
        DepartmentOfForeignAffairs receiverDepartmentForeignAffairs = CurrentContract.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
        Diagnostics.Assert(receiverDepartmentForeignAffairs != null);

        // Calcul du pressure
        float pressureEffectAsGift = 0f;
        for(int d = 0; d < CurrentContract.Options.Count; ++d)
        {
            for(int t = 0; t < CurrentContract.Options[d].Terms.Count; ++t)
            {
                pressureEffectAsGift += CurrentContract.Options[d].Terms[t].PressureEffectAsGift;
            }
        }
        pressureEffectAsGift = System.Math.Min(pressureEffectAsGift, -absorbedPressure);

        return pressureEffectAsGift;
    }

    /// <summary>
    /// Builds the gauge tooltip: the localized description, then a line with the war-exhaust or
    /// pressure icon and title, and the per-turn trend. A trend of 0.025 is shown as 2.5. It is
    /// coloured one way when positive and another when negative, and zero is shown as "-" in the
    /// default variable colour.
    /// </summary>
    private string GetPressureTooltipContent(string localizationKey)
    {
        var pressure = this.WatchingGuiEmpire.GetDiplomaticGaugeTrendWith(this.InspectedGuiEmpire.Empire) * 100.0f;
        var isWarState = this.WatchingGuiEmpire.GetRelationStateWith(this.InspectedGuiEmpire).IsWarState;

        Cyrotor.Unity.Gui.ExtendedGuiElement pressureGuiElement = Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(DiplomacyScreen.PressureGuiElementName);
        Cyrotor.Unity.Gui.ExtendedGuiElement warExhaustGuiElement = Cyrotor.Unity.Gui.Gui.GetExtendedGuiElement(DiplomacyScreen.WarExhaustGuiElementName);

        var pressureColor = Cyrotor.Unity.Gui.Gui.GetColor("ColorLabelVariable", false);
        if (pressure > 0.0f)
        {
            pressureColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, true);
        }
        else if (pressure < 0.0f)
        {
            pressureColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, false);
        }

        string pressureGuiElementIcon = isWarState ? warExhaustGuiElement.SymbolString : pressureGuiElement.SymbolString;
        string pressureGuiElementLabel = isWarState ? Gui.Localize(warExhaustGuiElement.Title) : Gui.Localize(pressureGuiElement.Title);
        string pressureGrade = pressure != 0.0f ? Cyrotor.Extensions.FloatExtensions.ToString(pressure, 1, false, true) : "-";
        pressureGrade = Cyrotor.Unity.Gui.Gui.ColorizeText(pressureGrade, pressureColor);
        string pressureTooltip = string.Format("{0} {1} : {2} / [turn]", pressureGuiElementIcon, pressureGuiElementLabel, pressureGrade);
        string pressureContent = string.Format("{0}{1}{2}", Gui.Localize(localizationKey), "\n", pressureTooltip);

        return pressureContent;
    }

    /// <summary>
    /// Converts the cached 0..1 level back to -100..100 (0.7 gives (70 - 50) * 2 = 40) to compare
    /// it with the raw threshold. CanForceTruce adds its own failures first. A forward (high)
    /// threshold fails below its value and a backward (low) one fails above it, so 40 fails a low
    /// threshold of -60.
    /// </summary>
    private void BuildTruceThreshold(float thresholdValue, bool forward)
    {
        List<FailureInfo> gaugeFailureInfo = new List<FailureInfo>();
        float percentage = ((this.pressureGaugeLevel * 100.0f) - 50.0f) * 2.0f;
        this.WatchingDepartmentOfForeignAffairs.CanForceTruce(this.InspectedGuiEmpire.Empire, gaugeFailureInfo);
        if (forward && percentage < thresholdValue || !forward && percentage > thresholdValue)
        {
            FailureInfo.Add(FailureFlags.ThresholdNotMet, gaugeFailureInfo);
        }

        exhaustThresholds.Add(new GaugeThresholdData(thresholdValue, forward, "Exhaust", gaugeFailureInfo));
    }

    /// <summary>
    /// Demand thresholds only count from below: a percentage under the minimum adds
    /// ThresholdNotMet. For example, a level of 0.6 gives 20, which does not meet a minimum of 30.
    /// </summary>
    private void BuildDemandThreshold(float thresholdValue)
    {
        List<FailureInfo> gaugeFailureInfo = new List<FailureInfo>();
        float percentage = ((this.pressureGaugeLevel * 100.0f) - 50.0f) * 2.0f;
        if (percentage < thresholdValue)
        {
            FailureInfo.Add(FailureFlags.ThresholdNotMet, gaugeFailureInfo);
        }

        this.pressureThresholds.Add(new GaugeThresholdData(thresholdValue, true, "Pressure", gaugeFailureInfo));
    }

    private void RefreshGaugeThreshold(AgeTransform tableItem, GaugeThresholdData data, int index)
    {
        GaugeThresholdItem pressure = tableItem.GetComponent<GaugeThresholdItem>();

        if (pressure != null)
        {
            pressure.Bind(index, data.Value, data.Prefix, data.FailureInfos);
        }
    }

    /// <summary>
    /// Updates the approval gauge and smileys from an AI evaluation of the inspected empire. It
    /// ignores human partners and evaluations whose option no longer matches the contract's current
    /// terms. While the thinking feedback is running the display is left untouched. An empty
    /// contract or a Purchase proposition stops and resets the feedback instead.
    /// </summary>
    private void RefreshDealApproval(AIContractEvaluation evaluation)
    {
        if (evaluation == null)
        {
            throw new System.ArgumentNullException("evaluation");
        }

        if (!this.InspectedGuiEmpire.Empire.IsControlledByAI)
        {
            return;
        }

        if (!evaluation.MatchOption(this.CurrentContract.Options[evaluation.OptionIndex]))
        {
            return;
        }

        // Pas besoin de refaire un feedback s'il y a déjà un feedback en cours.
        if (this.CurrentContract.Options[0].Terms.Count > 0 && this.CurrentContract.GetPropositionMethod() != DiplomaticContract.PropositionMethod.Purchase)
        {
            if (!this.AIEvaluationFeedbackRunning)
            {
                this.DealApprovalGauge.Refresh(-1.0f, 1.0f, evaluation.Evaluation, 0.0f);

                // Maps an evaluation in -1..1 to a smiley index from 0 to 4. 0.3 gives 2.6, which
                // rounds down to 2. -0.3 gives 1.4, which rounds up to 2. -1 gives 0, and 1 gives
                // 4. Values below the middle round up and values from it round down, so only the
                // extremes reach smileys 0 and 4.
                float smileyUpLimit = ((evaluation.Evaluation + 1.0f) * 0.5f) * 4.0f;
                int currentSmiley = 0;
                if (smileyUpLimit >= 2.0f)
                {
                    currentSmiley = Mathf.FloorToInt(smileyUpLimit);
                }
                else
                {
                    currentSmiley = Mathf.CeilToInt(smileyUpLimit);
                }

                // Only the chosen smiley is fully opaque. The others fade to their disabled alpha,
                // and an index past the array's end leaves them all faded.
                for (int i = 0; i < this.AIEvaluationSmileys.Length; i++)
                {
                    this.AIEvaluationSmileys[i].Alpha = (i == currentSmiley ? 1.0f : this.AIEvaluationSmileys[i].FadeOnDisableFactor);
                }
            }
        }
        else
        {
            StopAIEvaluationFeedback(true);
        }
    }
    /// <summary>
    /// Shows the thinking state: the gauge is reset to neutral, all smileys are faded, the portrait
    /// plays its thinking line and a sound plays. It returns early if the feedback is already
    /// visible.
    /// </summary>
    private void StartAIEvaluationFeedback()
    {
        if (AIEvaluationFeedbackRunning)
        {
            return;
        }

        // After FillContractWithTerms this branch absorbs the call. The flag stays set while the
        // suggest animation is visible, and the first call after the animation hides clears it but
        // still does not start the feedback.
        if (dontStartAIEvaluationFeedback)
        {
            dontStartAIEvaluationFeedback = SuggestTermsAnimatedIcon.Visible;
            return;
        }

        // Reinit
        this.DealApprovalGauge.Refresh(-1.0f, 1.0f, 0.0f, 0.0f);

        this.AIEvaluationFeedbackContainer.Visible = true;

        for (int i = 0; i < this.AIEvaluationSmileys.Length; i++)
        {
            this.AIEvaluationSmileys[i].Alpha = this.AIEvaluationSmileys[i].FadeOnDisableFactor;
        }


        if (diplomaticPortraitLipSync != null)
        {
            diplomaticPortraitLipSync.PlayDialogue(DiplomaticDialogueType.Thinking, true, false, DiplomaticLipSyncAttitudeType.Unset);
        }

        Gui.PlaySound(3368420936u);
    }
    /// <summary>
    /// With reset set, the gauge returns to neutral and all smileys fade. Without it, the current
    /// display is kept. The closing sound plays only when the container was actually visible.
    /// </summary>
    private void StopAIEvaluationFeedback(bool reset)
    {
        if (reset)
        {
            // Reinit
            this.DealApprovalGauge.Refresh(-1.0f, 1.0f, 0.0f, 0.0f);

            for (int i = 0; i < this.AIEvaluationSmileys.Length; i++)
            {
                this.AIEvaluationSmileys[i].Alpha = this.AIEvaluationSmileys[i].FadeOnDisableFactor;
            }
        }

        if (AIEvaluationFeedbackRunning)
        {
            this.AIEvaluationFeedbackContainer.Visible = false;

            Gui.PlaySound(1666908534u);
        }
    }
    /// <summary>
    /// Locks the window while an AI suggestion is being applied: the suggest and offer buttons and
    /// MainContent are disabled, and the animated icon is shown. RefreshButtons also reads that
    /// icon's visibility to keep the buttons disabled.
    /// </summary>
    private void StartSuggestTermsFeedback()
    {
        this.SuggestTermsAnimatedIcon.Visible = true;
        this.SuggestTermsStaticIcon.Visible = false;
        this.SuggestTermsButton.Enable = false;
        this.MainContent.Enable = false;
        this.MakeOfferButton.Enable = false;
    }
    /// <summary>
    /// Restores the static icon and MainContent, then lets RefreshButtons decide again which
    /// buttons are enabled.
    /// </summary>
    private void StopSuggestTermsFeedback(bool success, bool animated = false)
    {
        this.SuggestTermsAnimatedIcon.Visible = false;
        this.SuggestTermsStaticIcon.Visible = true;
        this.MainContent.Enable = true;
        this.RefreshButtons();
    }
    /// <summary>
    /// Returns true only when the AI partner has a successful suggestion that differs from the
    /// current terms, and no suggestion or evaluation is in progress. failureFlag is set only for a
    /// previously rejected suggestion or an unsuccessful evaluation. The other refusals leave it
    /// null, so the tooltip stays plain.
    /// </summary>
    private bool CanSuggestTerms(out StaticString failureFlag)
    {
        failureFlag = null;
        if (lastSuggestTermsFailed)
        {
            failureFlag = FailureFlags.SuggestTerms;
            return false;
        }


        // Suggestions need an AI partner, a bound contract with at least one term in option 0, and
        // no suggestion already animating.
        if (!this.InspectedGuiEmpire.Empire.IsControlledByAI ||
            this.CurrentContract == null ||
            this.CurrentContract.Options[0].Terms.Count <= 0 ||
            this.SuggestTermsAnimatedIcon.Visible)
        {
            return false;
        }

        // Only Negotiation-style proposals and gifts can receive suggestions.
        if (this.CurrentContract.GetPropositionMethod() != DiplomaticContract.PropositionMethod.Negotiation &&
            !this.CurrentContract.IsGift)
        {
            return false;
        }

        var aiSuggestTermsEvaluation = this.AISuggestTermsEvaluation;
        if (aiSuggestTermsEvaluation == null)
        {
            return false;
        }

        if (aiSuggestTermsEvaluation.Success == false)
        {
            failureFlag = FailureFlags.SuggestTerms;
            return false;
        }

        // A suggestion that already matches the option has nothing left to apply.
        if (aiSuggestTermsEvaluation.MatchOption(CurrentContract.Options[aiSuggestTermsEvaluation.OptionIndex]))
        {
            return false;
        }

        if (this.AIEvaluationFeedbackRunning)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Updates the suggest, offer and reset buttons and the cost label. The offer checks run in a
    /// fixed order, and the first failure sets the tooltip: the proposer can't afford it, the
    /// receiver can't afford it, the contract is empty, the demand is incomplete. Otherwise the
    /// offer is enabled once no suggestion is animating and the client state is ready.
    /// </summary>
    private void RefreshButtons()
    {
        StaticString failureFlag = null;
        this.SuggestTermsButton.Enable = CanSuggestTerms(out failureFlag);
        this.SuggestTermsButton.AgeTooltip.Content = failureFlag != null ? Gui.FormatFailure("%NegotiationModalWindowFillContractButtonDescription", failureFlag) : Gui.Localize("%NegotiationModalWindowFillContractButtonDescription");

        if (this.CurrentContract == null)
        {
            this.MakeOfferButton.Enable = false;
            this.MakeOfferButton.AgeTooltip.ReleaseData();
            this.ResetButton.Enable = false;
            this.OfferCostLabel.Text = string.Empty;

            return;
        }

        // Each cost is negated and passed by reference to IsTransferOfResourcePossible as the
        // empire point amount to move. The watching empire's cost is checked against the
        // proposer's treasury, and the inspected empire's cost against the receiver's.
        float contractCost = DepartmentOfForeignAffairs.GetEmpirePointCost(this.CurrentContract, this.WatchingGuiEmpire.Empire);
        float bilateralcontractCost = contractCost * -1f;
        DepartmentOfTheTreasury proposerDot = this.CurrentContract.EmpireWhichProposes.GetAgency<DepartmentOfTheTreasury>();

        float contractRevenue = DepartmentOfForeignAffairs.GetEmpirePointCost(this.CurrentContract, this.InspectedGuiEmpire.Empire);
        float bilateralContractRevenue = contractRevenue * -1f;
        DepartmentOfTheTreasury receiverDot = this.CurrentContract.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();


        bool incompleteDemand = false;
        // Checking Empire Point cost and incompleteness regarding negociation kind:
        if (this.SelectedGuiContextualDiplomaticTerm != null)
        {
            // Demand-style contextual terms need dynamic contexts. CheckContext is given the
            // selected contexts and, when ContextGUID is valid, the entity it resolves to.
            // Otherwise the entity stays null.
            if (this.SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.RequiresDynamicContexts)
            {
                // specific checks for Demand strategy

                IGameEntity entity = null;
                IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
                Diagnostics.Assert(gameEntityRepositoryService != null);
                if (this.SelectedGuiContextualDiplomaticTerm.ContextGUID.IsValid && gameEntityRepositoryService.TryGetValue(this.SelectedGuiContextualDiplomaticTerm.ContextGUID, out entity) == false)
                {
                    Gui.LogError("Could not retrieve entity #{0}", new object[] { this.SelectedGuiContextualDiplomaticTerm.ContextGUID });
                }

                incompleteDemand = !this.SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.CheckContext(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, false, entity, this.selectedDynamicContexts);
            }
        }

        if (proposerDot.IsTransferOfResourcePossible(this.CurrentContract.EmpireWhichProposes.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref bilateralcontractCost) == false)
        {
            this.MakeOfferButton.Enable = false;
            this.MakeOfferButton.AgeTooltip.Content = "%NegotiationModalWindowMakeOfferButtonCantAfford";
        }
        else if (receiverDot.IsTransferOfResourcePossible(this.CurrentContract.EmpireWhichReceives.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref bilateralContractRevenue) == false)
        {
            this.MakeOfferButton.Enable = false;
            this.MakeOfferButton.AgeTooltip.Content = "%NegotiationModalWindowMakeOfferButtonTheyCantAfford";
        }
        else if (this.CurrentContract.Options[0].Terms.Count == 0 && SelectedGuiContextualDiplomaticTerm == null)
        {
            this.MakeOfferButton.Enable = false;
            this.MakeOfferButton.AgeTooltip.Content = "%NegotiationModalWindowMakeOfferButtonEmptyContract";
        }
        else if (incompleteDemand)
        {
            this.MakeOfferButton.Enable = false;
            this.MakeOfferButton.AgeTooltip.Content = Gui.FormatFailure("%NegotiationModalWindowMakeOfferButtonDescription", FailureFlags.DemandIncomplete);
        }
        else
        {
            this.MakeOfferButton.Enable = SuggestTermsAnimatedIcon.Visible == false && Gui.GuiGameWindowService.IsCurrentClientStateReady();
            this.MakeOfferButton.AgeTooltip.Content = "%NegotiationModalWindowMakeOfferButtonDescription";
        }

        this.OfferCostLabel.Text = Gui.Localize("%NegotiationModalWindowMakeOfferCostTitle", Cyrotor.Extensions.FloatExtensions.ToString(contractCost, 0, false, false));

        // The button is widened to fit the cost text plus its margins when that text is wider than
        // the button label.
        if (OfferCostLabel.AgeTransform.Width > this.MakeOfferButtonLabel.Width)
        {
            MakeOfferButton.Width = OfferCostLabel.AgeTransform.Width + OfferCostLabel.AgeTransform.PixelMarginLeft + OfferCostLabel.AgeTransform.PixelMarginRight;
        }

        this.ResetButton.Enable = this.SuggestTermsAnimatedIcon.Visible == false
                               && this.CurrentContract.Options[0].Terms.Count > 0
                               && Gui.GuiGameWindowService.IsCurrentClientStateReady();
    }

    /// <summary>
    /// Drains the queue filled by AutoSelectTerm. Each entry is passed to OnSelectTerm only if the
    /// matching panel currently offers that term. Entries not found are dropped, because the whole
    /// queue is cleared afterwards.
    /// </summary>
    private void RefreshAutoSelectedTerms()
    {
        if (this.autoSelectedTermDatas == null || this.autoSelectedTermDatas.Count <= 0)
            return;

        for(int i = 0; i < this.autoSelectedTermDatas.Count; ++i)
        {
            AutoSelectedTermData autoSelectedTermData = this.autoSelectedTermDatas[i];

            IGuiDiplomaticTerm guiDiplomaticTerm = null;
            if (autoSelectedTermData.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ProviderOnly && this.MyTermsPanel.TryGetAvailableTerm(autoSelectedTermData.TermName, out guiDiplomaticTerm))
            {
                this.OnSelectTerm(guiDiplomaticTerm);
            }
            else if(autoSelectedTermData.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ReceiverOnly && this.HisTermsPanel.TryGetAvailableTerm(autoSelectedTermData.TermName, out guiDiplomaticTerm))
            {
                this.OnSelectTerm(guiDiplomaticTerm);
            }
        }

        this.autoSelectedTermDatas.Clear();
    }
    #endregion

    #region Private events
    /// <summary>
    /// Reacts to term change inside a contribution panel
    /// </summary>
    /// <param name="termLine"></param>
    private void OnChangeTermLineQuantity(ContributionTermLine termLine)
    {
        Diagnostics.Assert(this.CurrentContract != null);
        Diagnostics.Assert(termLine != null);

        // A quantity edit is turned into a change on the contract. A resource demand tied to a
        // dynamic contextual term has its Amount changed in place, without posting an order. Other
        // resource demands and resource exchanges are rebuilt with the new quantity and posted as
        // a Refresh change at the old term's index, through the initiating empire's client.
        if (termLine.GuiTerm.IsQuantified)
        {
            if (termLine.GuiTerm is GuiDiplomaticTerm)
            {
                GuiDiplomaticTerm guiDiplomaticTerm = (GuiDiplomaticTerm)termLine.GuiTerm;
                DiplomaticTerm oldTerm = guiDiplomaticTerm.Term;

                if (oldTerm is DiplomaticTermResourceExchangeDemand)
                {
                    DiplomaticTermResourceExchangeDemand oldDemand = oldTerm as DiplomaticTermResourceExchangeDemand;

                    if (guiDiplomaticTerm.AssociateGuiContextualDynamicTerm != null)
                    {
                        oldDemand.Amount = termLine.CurrentQuantity;
                    }
                    else
                    {
                        DiplomaticTermResourceExchangeDemand updatedDemand = new DiplomaticTermResourceExchangeDemand((DiplomaticTermResourceExchangeDemandDefinition)oldDemand.Definition, oldDemand.EmpireWhichProposes, oldDemand.EmpireWhichProvides, oldDemand.EmpireWhichReceives, oldDemand.ResourceName, termLine.CurrentQuantity);
                        List<DiplomaticTermChange> termChanges = new List<DiplomaticTermChange>();
                        termChanges.Add(DiplomaticTermChange.Refresh(updatedDemand, oldTerm.Index));
                        OrderChangeDiplomaticContractTermsCollection order = new OrderChangeDiplomaticContractTermsCollection(this.CurrentContract, termChanges);
                        this.CurrentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order);
                    }
                }
                else if (oldTerm is DiplomaticTermResourceExchange)
                {
                    DiplomaticTermResourceExchange resourceExchange = oldTerm as DiplomaticTermResourceExchange;
                    DiplomaticTermResourceExchange updatedTerm = new DiplomaticTermResourceExchange((DiplomaticTermResourceExchangeDefinition)resourceExchange.Definition, resourceExchange.EmpireWhichProposes, resourceExchange.EmpireWhichProvides, resourceExchange.EmpireWhichReceives, resourceExchange.ResourceName, termLine.CurrentQuantity);
                    List<DiplomaticTermChange> termChanges = new List<DiplomaticTermChange>();
                    termChanges.Add(DiplomaticTermChange.Refresh(updatedTerm, oldTerm.Index));
                    OrderChangeDiplomaticContractTermsCollection order = new OrderChangeDiplomaticContractTermsCollection(this.CurrentContract, termChanges);
                    this.CurrentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order);
                }
            }
        }
        else
        {
            Diagnostics.LogError("Trying to change quantity on a term that doesn't have any quantity.");
            return;
        }
    }

    /// <summary>
    /// Toggles a term: if option 0 already contains it, a Remove by index is posted, and otherwise
    /// an Add. Replaying the same term twice therefore removes it again.
    /// </summary>
    private void SelectTerm(DiplomaticTerm term)
    {
        List<DiplomaticTermChange> termChanges = new List<DiplomaticTermChange>();
        termChanges.Add(this.CurrentContract.Options[0].Terms.Contains(term) ? DiplomaticTermChange.Remove(term.Index) : DiplomaticTermChange.Add(term));
        Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractTermsCollection(this.CurrentContract, termChanges);
        this.CurrentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order);
    }
    /// <summary>
    /// Three modes. In demand mode, clicking the selected contextual term clears it, and any other
    /// click toggles a dynamic context. A regular term is toggled in the contract with a sound. A
    /// contextual term is selected if none is selected; while one is selected, any contextual click
    /// clears the selection instead of switching.
    /// </summary>
    private void OnSelectTerm(IGuiDiplomaticTerm guiTerm)
    {
        if (this.SelectedGuiContextualDiplomaticTerm != null && this.SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.RequiresDynamicContexts)
        {
            if (guiTerm.Name == this.SelectedGuiContextualDiplomaticTerm.Name)
            {
                // may be non-dynamic
                this.SelectedGuiContextualDiplomaticTerm = null;
                this.selectedDynamicContexts.Clear();
            }
            else
            {
                GuiContextualDynamicTerm dynamicTerm = null;
                if (guiTerm is GuiDiplomaticTerm)
                {
                    dynamicTerm = ((GuiDiplomaticTerm)guiTerm).AssociateGuiContextualDynamicTerm;
                }
                else if (guiTerm is GuiContextualDynamicTerm)
                {
                    dynamicTerm = (GuiContextualDynamicTerm)guiTerm;
                }

                if (dynamicTerm == null)
                {
                    Gui.LogWarning("Trying to select a non-dynamic term while in demand mode.");
                    return;
                }

                // dynamic contextual one
                StaticString key = dynamicTerm.EffectContainer.Name;
                // Keyed by effect container, so only one context per container is kept. A
                // different context replaces the stored one, and the same context removes it.
                if (this.selectedDynamicContexts.ContainsKey(key))
                {
                    if (!this.selectedDynamicContexts[key].Equals(dynamicTerm.EffectContext))
                    {
                        this.selectedDynamicContexts[key] = dynamicTerm.EffectContext;
                    }
                    else
                    {
                        this.selectedDynamicContexts.Remove(key);
                    }
                }
                else
                {
                    this.selectedDynamicContexts.Add(key, dynamicTerm.EffectContext);
                }
            }

            this.Dirty = true;
        }
        else if (guiTerm is GuiDiplomaticTerm)
        {
            // regular standard one
            GuiDiplomaticTerm guiDiplomaticTerm = (GuiDiplomaticTerm)guiTerm;
            DiplomaticTerm term = guiDiplomaticTerm.Term;

            Gui.PlaySound(this.CurrentContract.Options[0].Terms.Contains(term) ? 40472914u : 428334372u);
            this.SelectTerm(term);
        }
        else if (guiTerm is GuiContextualDiplomaticTerm)
        {
            // contextual one (choose to select or unselect - can only be one at a time)
            GuiContextualDiplomaticTerm guiContextualTerm = (GuiContextualDiplomaticTerm)guiTerm;

            SelectedGuiContextualDiplomaticTerm = SelectedGuiContextualDiplomaticTerm == null ? guiContextualTerm : null;
            if (SelectedGuiContextualDiplomaticTerm != null && SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.RequiresDynamicContexts)
            {
                // A demand that names an auto-selected provider effect queues it. The next Refresh
                // selects it through RefreshAutoSelectedTerms, once the panels list that term.
                if (!string.IsNullOrEmpty(guiContextualTerm.ContextualTermDefinition.AutoSelectedProviderDynamicEffect))
                {
                    this.AutoSelectTerm(guiContextualTerm.ContextualTermDefinition.AutoSelectedProviderDynamicEffect, DiplomaticTerm.ApplicationMethod.ProviderOnly);
                }
            }

            this.Dirty = true;
        }
        else
        {
            Gui.LogWarning("Select Contextual not implemented yet!");
        }
    }
    /// <summary>
    /// A second click while waiting for lip sync just closes the window. With a contextual term
    /// selected, a contextual exchange order is posted, carrying the dynamic contexts only for
    /// demand-style terms. Otherwise the contract is moved to Proposed, and signOrderSent keeps the
    /// unbind from moving it back to Inactive.
    /// </summary>
    private void OnMakeOffer(GameObject obj = null)
    {
        if (waitingForLipSyncEnd)
        {
            this.HandleInput(InputAction.Exit);
            return;
        }

        if (SelectedGuiContextualDiplomaticTerm != null)
        {
            OrderStartContextualDiplomaticExchange order = new OrderStartContextualDiplomaticExchange(this.WatchingGuiEmpire.Index, this.InspectedGuiEmpire.Index, SelectedGuiContextualDiplomaticTerm.Name, SelectedGuiContextualDiplomaticTerm.ContextGUID, SelectedGuiContextualDiplomaticTerm.ContextualTermDefinition.RequiresDynamicContexts ? this.selectedDynamicContexts : null);
            this.WatchingGuiEmpire.Empire.PlayerControllers.Client.PostOrder(order);
        }
        else
        {
            Cyrotor.Unity.Game.Orders.Order changeOrder = new OrderChangeDiplomaticContractState(this.CurrentContract, DiplomaticContractState.Proposed);
            Ticket ticket;
            this.WatchingGuiEmpire.Empire.PlayerControllers.Client.PostOrder(changeOrder,
                out ticket, OnMakeOfferOrderEventHandler);
            this.signOrderSent = true;

            // A negotiation opened from a notification dismisses that notification, forcing the
            // dismissal.
            if (this.NotificationContract != null)
            {
                NotificationContract.CanForceDismiss = true;
                Gui.GuiNotificationService.DismissGuiNotification(NotificationContract);
            }
        }

        // Operation is delegated to the the server, so we can close the negotiation window.
        this.HandleInput(InputAction.Exit);
    }
    /// <summary>
    /// If the Proposed order is not processed, the contract is looked up again by GUID and sent
    /// back to Inactive. This is needed because the window may already have unbound with
    /// signOrderSent set, skipping that step.
    /// </summary>
    private void OnMakeOfferOrderEventHandler(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result != PostOrderResponse.Processed)
        {
            this.signOrderSent = false;

            var changeDiplomaticState = e.Order as OrderChangeDiplomaticContractState;
            Diagnostics.Assert(changeDiplomaticState != null);

            DiplomaticContract contract;
            if (this.DiplomaticContractRepositoryService.Target.TryGetValue(changeDiplomaticState.ContractGUID, out contract))
            {
                Cyrotor.Unity.Game.Orders.Order changeState = new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Inactive);
                this.WatchingGuiEmpire.Empire.PlayerControllers.Client.PostOrder(changeState);
            }
        }
    }

    /// <summary>
    /// Stub callback. Only a Ready result binds the contract. The pre-filled terms are then toggled
    /// in one order each and cleared, so they are not applied again.
    /// </summary>
    private void OnDiplomaticContractReadyForNegotiation(DiplomaticContract contract, ContractStubInitializer.Result result, uint ticketNumber)
    {
        if (result == ContractStubInitializer.Result.Ready)
        {
            this.BindContract(contract);

            if (preFilledTermsFromOtherContract != null && preFilledTermsFromOtherContract.Count > 0)
            {
                for (int i = 0; i < preFilledTermsFromOtherContract.Count; i++)
                {
                    this.SelectTerm(preFilledTermsFromOtherContract[i]);
                }

                preFilledTermsFromOtherContract.Clear();
            }
        }
    }

    /// <summary>
    /// The lip-sync component is searched in the portrait's children, so it may be null for
    /// portraits that lack one.
    /// </summary>
    private void OnPortraitAdded(AnimatedPortraitRenderer renderer, AnimatedPortrait portrait)
    {
        if (portrait != null)
        {
            diplomaticPortraitLipSync = portrait.GetComponentInChildren<DiplomaticPortraitLipSync>();
        }
    }

    private void OnPortraitRemoved(AnimatedPortraitRenderer renderer, AnimatedPortrait portrait)
    {
        diplomaticPortraitLipSync = null;
    }
    #endregion

    #region Public events
    /// <summary>
    /// Shows or hides the empire info panel to match the toggle, and plays the toggle's modifiers
    /// forward or backward.
    /// </summary>
    private void OnEmpireInfoCb(GameObject obj = null)
    {
        if (this.EmpireInfoToggle.State)
        {
            this.EmpireInfoPanel.Show();
            this.EmpireInfoToggle.AgeTransform.StartAllModifiers(true, false);
        }
        else
        {
            this.EmpireInfoPanel.Hide();
            this.EmpireInfoToggle.AgeTransform.StartAllModifiers(false, false);
        }
    }
    private void OnCloseCb(GameObject obj = null)
    {
        this.HandleInput(InputAction.Exit);
    }
    /// <summary>
    /// Removes every term of option 0 in a single order built from their indices. An already empty
    /// contract posts nothing.
    /// </summary>
    private void OnResetCb(GameObject obj = null)
    {
        if (this.CurrentContract == null)
        {
            Diagnostics.LogWarning("Diplomatic contract is null");
            return;
        }
        Diagnostics.Assert(this.CurrentContract != null);

        if(this.CurrentContract.Options[0].Terms.Count == 0)
        {
            return;
        }

        List<DiplomaticTermChange> changes = new List<DiplomaticTermChange>();
        for (int i = 0; i < this.CurrentContract.Options[0].Terms.Count; i++)
        {
            changes.Add(DiplomaticTermChange.Remove(this.CurrentContract.Options[0].Terms[i].Index));
        }

        OrderChangeDiplomaticContractTermsCollection order = new OrderChangeDiplomaticContractTermsCollection(this.CurrentContract, changes, false);
        this.CurrentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order);
    }
    /// <summary>
    /// Applies the AI's suggested terms for the inspected empire's side, if any. Otherwise it logs
    /// a warning and does nothing.
    /// </summary>
    private void OnFillContractCb(GameObject obj = null)
    {
        if (this.CurrentContract == null)
        {
            Diagnostics.LogWarning("Diplomatic contract is null");
            return;
        }

        AISuggestTermsEvaluation aiSuggestTermsEvaluation = this.AISuggestTermsEvaluation;

        if (aiSuggestTermsEvaluation == null)
        {
            Diagnostics.LogWarning("No suggested terms found.");
            return;
        }

        this.FillContractWithTerms(aiSuggestTermsEvaluation);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Converts the suggested terms into term changes through DiplomacyAIHelpers. Only when changes
    /// exist does it post them with a ticket, start the suggest animation and suppress the next AI
    /// thinking feedback. OnSuggestTermOrderProcessed ends the animation when the ticket is raised.
    /// </summary>
    private void FillContractWithTerms(AISuggestTermsEvaluation termsEvaluation)
    {
        DiplomaticOption hisDiplomaticOption = this.CurrentContract.Options[termsEvaluation.OptionIndex];

        List<DiplomaticTermChange> changes = DiplomacyAIHelpers.ProcessTermChanges(this.CurrentContract, this.CurrentContract.EmpireWhichInitiated, termsEvaluation.EvaluatedTerms, DiplomaticTermDefinitionDatabase, TechnologyDefinitionDatabase);
        if (changes.Count > 0)
        {
            dontStartAIEvaluationFeedback = true;
            OrderChangeDiplomaticContractTermsCollection order = new OrderChangeDiplomaticContractTermsCollection(this.CurrentContract, changes, true);

            Ticket ticket;
            this.CurrentContract.EmpireWhichInitiated.PlayerControllers.Client.PostOrder(order, out ticket, OnSuggestTermOrderProcessed);

            StartSuggestTermsFeedback();
            StartAIEvaluationFeedback();
        }
    }

    /// <summary>
    /// The animation stops either way, and the evaluation feedback stops without a reset. On
    /// success the approval gauge is refreshed from the suggestion. On failure
    /// lastSuggestTermsFailed blocks the button and its tooltip data is released. Dirty then
    /// rebuilds the buttons.
    /// </summary>
    private void OnSuggestTermOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        var response = e.Result == PostOrderResponse.Processed;
        var animated = !response;
        StopSuggestTermsFeedback(response, animated);
        StopAIEvaluationFeedback(false);

        if (response)
        {
            var aiSuggestTermsEvaluation = AISuggestTermsEvaluation;
            this.RefreshDealApproval(aiSuggestTermsEvaluation);
        }
        else
        {
            lastSuggestTermsFailed = true;
            this.SuggestTermsButton.AgeTooltip.ReleaseData();
        }

        this.Dirty = true;
    }
    #endregion

    #region Private GUI events
    /// <summary>
    /// The confirmation text depends on which side is ahead: a gauge above 0.5 favours the watching
    /// empire.
    /// </summary>
    private void OnTruceCb(GameObject obj = null)
    {
        Gui.GuiService.ShowMessage(this.pressureGaugeLevel > 0.5f ? Gui.Localize("%DiplomacyScreenForceTruceWinnerConfirmation") : Gui.Localize("%DiplomacyScreenForceTruceLooserConfirmation"), MessageBoxType.IMPORTANT, OnConfirmForceTruce, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
    }
    /// <summary>
    /// On Ok, a forced truce is proposed for the war between the two empires and the window is
    /// hidden. If no war instance is found, nothing is posted.
    /// </summary>
    private void OnConfirmForceTruce(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            WarInstance warInstance = null;
            if (this.DiplomaticWarRepositoryService.Target.TryGetWarInstanceOpposingEmpires(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, out warInstance))
            {
                Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(new OrderProposeForceTruce(warInstance, this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire));
                Gui.GuiService.HideWindow(this, false);
            }
        }
    }

    /// <summary>
    /// These influence callbacks act only when GodGalaxyCursor.IsGuiInGodMode reports true. They
    /// transfer 100, 49900 or -100 empire points to the player empire.
    /// </summary>
    private void OnClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(Gui.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 100f);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnDoubleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(Gui.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, 49900f);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    private void OnMiddleClickInfluenceCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderTransferResource(Gui.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -100f);
            Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// Also gated on IsGuiInGodMode. Holding Left Control reverses the direction. In war, 15 war
    /// exhaust is transferred to the attacker role, or to the defender role with Control. In peace,
    /// the watching side's base pressure moves by 15 and the inspected side's by the opposite
    /// amount. For example, Control gives -15 and +15.
    /// </summary>
    private void OnPressureGroupCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            int transferValue = (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) ? -1 : 1);
            float pressure = 15f;

            if (this.DiplomaticRelation.State.IsWarState)
            {
                IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
                WarInstance warInstance;
                diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, out warInstance);
                warInstance.TransferWarExhaust(transferValue > 0 ? WarGroup.Role.Attacker : WarGroup.Role.Defender, pressure);
            }
            else
            {
                DepartmentOfForeignAffairs myDepartment = this.WatchingGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
                SimulationObject mySimulationObject = (SimulationObject)myDepartment.GetDiplomaticEmpireSimulationObject(this.InspectedGuiEmpire.Index);
                float pressureValue = mySimulationObject.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue);
                mySimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, pressureValue + pressure * transferValue);
                mySimulationObject.Refresh();

                DepartmentOfForeignAffairs otherDepartment = this.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
                SimulationObject otherSimulationObject = (SimulationObject)otherDepartment.GetDiplomaticEmpireSimulationObject(this.WatchingGuiEmpire.Index);
                pressureValue = otherSimulationObject.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue);

                otherSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, pressureValue - pressure * transferValue);
                otherSimulationObject.Refresh();
            }

            this.Dirty = true;
        }
    }
    #endregion

    #region Private event handlers
    /// <summary>
    /// The treasury, relation and end-turn handlers only set Dirty, so Refresh recomputes costs,
    /// pressure and buttons.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.Dirty = true;
    }
    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }
    private void DiplomaticRelation_AttitudeChange(object sender, EventArgs e)
    {
        this.Dirty = true;
    }
    /// <summary>
    /// Any term change invalidates earlier AI state. For AI partners, a non-empty contract that is
    /// not a Purchase starts the thinking feedback, and an empty contract or a Purchase stops and
    /// resets it. A previous suggestion failure is also forgotten.
    /// </summary>
    private void DiplomaticContract_OnTermCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;

        if (this.InspectedGuiEmpire.Empire.IsControlledByAI)
        {
            if (this.CurrentContract.Options[0].Terms.Count > 0 && this.CurrentContract.GetPropositionMethod() != DiplomaticContract.PropositionMethod.Purchase)
            {
                this.StartAIEvaluationFeedback();
            }
            else
            {
                this.StopAIEvaluationFeedback(true);
            }
        }

        this.lastSuggestTermsFailed = false;
    }
    /// <summary>
    /// Ignores evaluations from other empires. When the evaluation already matches option 0, the
    /// thinking feedback stops without a reset. Otherwise RefreshDealApproval would find it running
    /// and skip the update.
    /// </summary>
    private void CurrentContract_OnAIEvaluationReceived(object sender, AIContractEvaluationReceivedEventArgs eventArgs)
    {
        AIContractEvaluation evaluation = eventArgs.Evaluation;

        if (evaluation == null)
        {
            return;
        }

        if (evaluation.EmpireIndex != this.InspectedGuiEmpire.Index)
        {
            return;
        }

        // Si l'AI a eu le temps de faire le travail avant, inutile de repasser par la phase d'attente
        if (evaluation.MatchOption(this.CurrentContract.Options[0]))
        {
            this.StopAIEvaluationFeedback(false);
        }

        this.RefreshDealApproval(eventArgs.Evaluation);
    }
    /// <summary>
    /// A failed suggestion stops the animation at once. A successful one only marks the window
    /// dirty, and OnSuggestTermOrderProcessed handles the animation.
    /// </summary>
    private void CurrentContract_OnAISuggestTermsEnded(object sender, AISuggestTermsReceivedEventArgs eventArgs)
    {
        if (eventArgs.Evaluation.Success)
        {
            this.Dirty = true;
        }
        else
        {
            StopSuggestTermsFeedback(false, true);
        }
    }

    /// <summary>
    /// Refreshes on the two turn states that change IsCurrentClientStateReady, which enables or
    /// disables the offer and reset buttons.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
    #endregion
}
