/*
 * Manages one empire's trading companies: the headquarters and subsidiary structures it owns, the
 * routes each company runs from its headquarters to its own subsidiaries and to subsidiaries
 * shared by other empires, and the income and experience those routes produce. Structures are
 * destroyed here when their system is lost, scrapped or removed, and static Notify methods let
 * systems, node guards, diplomacy and structures push changes to every major empire's department.
 * Events only set dirty flags; UpdateTradingRoutes recomputes dirty structures, then dirty routes,
 * then company totals, and writes the sums into empire and company simulation properties. Turn
 * passes registered in OnInitialize count down lost structures, turn income into experience and
 * headquarters slots, and post pending creation orders on the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Agency;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class DepartmentOfCommerce : Agency, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>
{
    #region Fields & Variables Definitions

    /// <summary>
    /// Subsidiary structures owned by this empire. UpdateStructuresCount writes their count to the
    /// empire's NumberOfTradingCompanySubsidiaries property.
    /// </summary>
    private List<TradingCompanyStructure> tradingCompanySubsidiaries = new List<TradingCompanyStructure>();
    /// <summary>
    /// This empire's companies, each created together with one headquarters structure and destroyed
    /// with it. The list is serialized and exposed read-only through TradingCompanies.
    /// </summary>
    private List<TradingCompany> tradingCompanies = new List<TradingCompany>();
    /// <summary>
    /// Headquarters structures. Each one is the Headquarters of one entry in tradingCompanies,
    /// which GetTradingCompanyByHeadquartersGUID finds again.
    /// </summary>
    private List<TradingCompanyStructure> tradingCompanyHeadquarters = new List<TradingCompanyStructure>();

    /// <summary>
    /// Read-only wrapper, built on the first access to TradingCompanies.
    /// </summary>
    private ReadOnlyCollection<TradingCompany> tradingCompaniesReadOnly;
    /// <summary>
    /// Weak reference to the event service. The EventService property fetches it again whenever its
    /// target is gone.
    /// </summary>
    private Cyrotor.WeakReference<IEventService> eventService;

    /// <summary>
    /// Scratch lists rebuilt by each UpdateTradingRoutes call. The first holds nodes whose
    /// structure income was recomputed, which marks routes ending there dirty. The second holds
    /// nodes on routes whose income changed, which are told to refresh afterwards.
    /// </summary>
    private List<NodePosition> nodesOnWhichAStructureIncomeUpdated = new List<NodePosition>();
    private List<NodePosition> nodesOnWhichARouteIncomeUpdated = new List<NodePosition>();

    /// <summary>
    /// Token arrays of registry formulas, tokenized in OnLoadGame. GetExperienceThreshold and
    /// UpdateNumberOfAvailableCompanies check them for null and fall back when they are missing.
    /// </summary>
    public object[] TradingCompanyIncomeMultiplierTokens;
    public object[] TradingRoutesExperienceThresholdTokens;
    public object[] TradingRoutesIncomeThresholdTokens;

    /// <summary>
    /// Guarded nodes crossed by one of this empire's routes. UpdateBlockadeOnNode maintains the
    /// list, and it is serialized from version 1 on.
    /// </summary>
    private List<NodePosition> nodesBlockaded = new List<NodePosition>();

    /// <summary>
    /// Backing flags for HasAccessToMarketplace and HasAccessToTradingCompanies. They are
    /// serialized as attributes, and within this class only DepartmentOfScience_TechnologyUnlocked
    /// sets them, always to true.
    /// </summary>
    private bool privateHasAccessToMarketplace;
    private bool privateHasAccessToTradingCompanies;
    /// <summary>
    /// Cached wormhole capability. It is passed to GetNeighbours and IsNear when computing
    /// structure income and nearness, and is initialized in OnLoadGame from BaseWormholeSpeed.
    /// </summary>
    private bool empireHasWormholeTechnology;

    /// <summary>
    /// Shared by every formula evaluation in the department. Each caller locks it and clears it
    /// before registering its own variables.
    /// </summary>
    private InterpreterContext interpreterContext = new InterpreterContext();
    /// <summary>
    /// Makes the free headquarters slot granted on first access to trading companies a one-time
    /// grant; serialized with the department.
    /// </summary>
    private bool tradingCompanyHeadquartersRewarded;

    /// <summary>
    /// Simulation node for the department, attached to the empire in OnLoad. Every trading company
    /// is added under it.
    /// </summary>
    private SimulationObjectWrapper simulationObjectWrapper;

    /// <summary>
    /// Nodes of completed headquarters and subsidiary constructions, collected on the server.
    /// GameServerState_Turn_Ended_SendCommercePendingOrders turns each into an order and empties
    /// the list.
    /// </summary>
    private List<NodePosition> pendingTradingCompanyLocations = new List<NodePosition>();
    private List<NodePosition> pendingTradingCompanySubsidiaryLocations = new List<NodePosition>();

    private IColonizedStarSystemRepositoryService systemRepositoryService;

    private DepartmentOfIndustry departmentOfIndustry;
    private DepartmentOfScience departmentOfScience;

    /// <summary>
    /// Departments of other empires this one subscribed to in OnLoadGame, kept so OnRelease can
    /// unsubscribe.
    /// </summary>
    private List<DepartmentOfCommerce> otherDepartments = new List<DepartmentOfCommerce>();

    /// <summary>
    /// Definition names of the improvements a node must hold before a headquarters or subsidiary
    /// can be placed there.
    /// </summary>
    public static readonly StaticString StarSystemImprovementTradingCompanyHeadquarters = new StaticString("StarSystemImprovementTradingCompanyHeadquarters");
    public static readonly StaticString StarSystemImprovementTradingCompanySubsidiary = new StaticString("StarSystemImprovementTradingCompanySubsidiary");
    /// <summary>
    /// Trading feature is unlocked by this technology.
    /// </summary>
    public static readonly StaticString TradingFeatureTechnologyReferenceName = new StaticString("TechnologyTrade1");
    /// <summary>
    /// A name of the Income To Experience Converter.
    /// </summary>
    public static readonly StaticString IncomeToExperienceConverterName = new StaticString("TradingRouteExperienceGain");

    /// <summary>
    /// The resources for which a Trading Route Income is computed..
    /// </summary>
    public static readonly StaticString[] TradingRouteIncomeResources = new StaticString[]
    {
        SimulationProperties.Empire.EmpireMoney,
        SimulationProperties.Empire.EmpireResearch,
        new StaticString("Luxury1"),
        new StaticString("Luxury2"),
        new StaticString("Luxury3"),
        new StaticString("Luxury4"),
        new StaticString("Luxury5"),
        new StaticString("Luxury6"),
        new StaticString("Luxury7"),
        new StaticString("Luxury8"),
        new StaticString("Luxury9"),
        new StaticString("Luxury10"),
        new StaticString("Luxury11"),
        new StaticString("Luxury12"),
        new StaticString("Luxury13"),
        new StaticString("Luxury14"),
        new StaticString("Luxury15"),
        new StaticString("Luxury16"),
        new StaticString("Luxury17"),
        new StaticString("Luxury18"),
        new StaticString("Luxury19"),
        new StaticString("Luxury20"),
        new StaticString("Luxury21"),
        new StaticString("Luxury22"),
        new StaticString("Luxury23"),
        new StaticString("Luxury24")
    };

    /// <summary>
    /// Overwritten from the registry in OnLoadGame. Being static, the value is shared by all
    /// departments, and NotifyColonizedStarSystemLost and WreckMothership copy it into each lost
    /// structure's countdown.
    /// </summary>
    public static int TradingCompanyStructureDestructionDelay = 10; // turns
    /// <summary>
    /// Tokenized from the registry in OnLoadGame and shared by all departments.
    /// </summary>
    public static object[] TradingRouteLengthModifierTokens = null;

    #endregion

    public DepartmentOfCommerce(Empire owner) : base(owner)
    {
    }

    #region Properties & Events

    /// <summary>
    /// Gets a collection of trading companies.
    /// </summary>
    public ReadOnlyCollection<TradingCompany> TradingCompanies
    {
        get
        {
            // AsReadOnly gives a live view of tradingCompanies, so companies added or removed
            // later show through the cached wrapper.
            if (tradingCompaniesReadOnly == null)
            {
                tradingCompaniesReadOnly = tradingCompanies.AsReadOnly();
            }
            return tradingCompaniesReadOnly;
        }
    }

    public IEnumerable<TradingCompanyStructure> EnumerableTradingCompanyHeadQuarters
    {
        get
        {
            // Walks by index rather than with the list enumerator, so the list can change during
            // iteration without an exception. A removal during the walk shifts later items down by
            // one.
            int headquarterIndex = 0;
            while (headquarterIndex < this.tradingCompanyHeadquarters.Count)
            {
                yield return this.tradingCompanyHeadquarters[headquarterIndex];
                headquarterIndex++;
            }
        }
    }

    public IEnumerable<TradingCompanyStructure> EnumerableTradingCompanySubsidiaries
    {
        get
        {
            int subsidiaryIndex = 0;
            while (subsidiaryIndex < this.tradingCompanySubsidiaries.Count)
            {
                yield return this.tradingCompanySubsidiaries[subsidiaryIndex];
                subsidiaryIndex++;
            }
        }
    }

    public IEnumerable<TradingCompanyStructure> EnumerableTradingCompanyStructures
    {
        get
        {
            // Yields all headquarters first, then all subsidiaries. Preprocessors and the
            // mothership and system handlers use it to reach every structure of this empire.
            int headquarterIndex = 0;
            while (headquarterIndex < this.tradingCompanyHeadquarters.Count)
            {
                yield return this.tradingCompanyHeadquarters[headquarterIndex];
                headquarterIndex++;
            }

            int subsidiaryIndex = 0;
            while (subsidiaryIndex < this.tradingCompanySubsidiaries.Count)
            {
                yield return this.tradingCompanySubsidiaries[subsidiaryIndex];
                subsidiaryIndex++;
            }
        }
    }

    /// <summary>
    /// Set when a blockade or relay ability changes. It forces the next UpdateTradingRoutes to
    /// recompute every route's blockade, and that method clears it at the end.
    /// </summary>
    public bool AllRoutesBlockadeDirty { get; set; }

    /// <summary>
    /// Set when a company is destroyed, so the next UpdateTradingRoutes rewrites the simulation
    /// totals even if no route changed.
    /// </summary>
    public bool SimulationDirty { get; private set; }

    private IEventService EventService
    {
        get
        {
            // Fetched again when it was never fetched or its target is gone.
            if (this.eventService == null || this.eventService.Target == null)
            {
                this.eventService = Services.GetServiceWeakRef<IEventService>();
                Game.Assert(this.eventService != null && this.eventService.Target != null);
            }
            return this.eventService.Target;
        }
    }

    public event EventHandler<TradingCompanyCollectionChangeEventArgs> TradingCompanyCollectionChange;

    public event EventHandler<TradingCompanyCreatedEventArgs> TradingCompanyCreated;

    public event EventHandler<TradingCompanyDestroyedEventArgs> TradingCompanyDestroyed;

    public event EventHandler<TradingCompanyStructureCollectionChangedEventArgs> TradingCompanyStructureCollectionChanged;

    public event EventHandler<EventArgs> TradingCompanyIncomeUpdated;

    #endregion

    #region Public methods

    /// <summary>
    /// Destroys every headquarters and subsidiary at the node. Both loops run backwards because
    /// DestroyTradingCompanyStructure removes the structure from the list being walked.
    /// </summary>
    public void DestroyTradingCompanyStructuresAtNodePosition(NodePosition nodePosition)
    {
        for (int headquarterIndex = this.tradingCompanyHeadquarters.Count - 1; headquarterIndex >= 0; headquarterIndex--)
        {
            TradingCompanyStructure tradingCompanyStructure = this.tradingCompanyHeadquarters[headquarterIndex];
            if (tradingCompanyStructure.NodePosition == nodePosition)
            {
                this.DestroyTradingCompanyStructure(tradingCompanyStructure);
            }
        }

        for (int subsidiaryIndex = this.tradingCompanySubsidiaries.Count - 1; subsidiaryIndex >= 0; subsidiaryIndex--)
        {
            TradingCompanyStructure tradingCompanyStructure = this.tradingCompanySubsidiaries[subsidiaryIndex];
            if (tradingCompanyStructure.NodePosition == nodePosition)
            {
                this.DestroyTradingCompanyStructure(tradingCompanyStructure);
            }
        }
    }

    /// <summary>
    /// Matches on the headquarters node and returns the first company found, or null.
    /// </summary>
    public TradingCompany GetTradingCompanyAtNodePosition(NodePosition nodePosition)
    {
        for (int i = 0; i < this.tradingCompanies.Count; i++)
        {
            if (this.tradingCompanies[i].Headquarters.NodePosition == nodePosition)
            {
                return this.tradingCompanies[i];
            }
        }

        return null;
    }

    public TradingCompanyStructure GetTradingCompanySubsidiaryAtNodePosition(NodePosition nodePosition)
    {
        for (int i = 0; i < this.tradingCompanySubsidiaries.Count; i++)
        {
            if (this.tradingCompanySubsidiaries[i].NodePosition == nodePosition)
            {
                return this.tradingCompanySubsidiaries[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Collects the subsidiaries of every other major empire that grants this empire the
    /// ShareTradingRouteBranches ability; these are the targets of external routes. Lost and
    /// disabled subsidiaries are included, and the callers skip them when creating routes.
    /// </summary>
    public List<TradingCompanyStructure> GetAvailableExternalSubsidiaries()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);

        List<TradingCompanyStructure> externalSubsidiaries = new List<TradingCompanyStructure>();
        foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
        {
            if (empire == this.empire)
            {
                continue;
            }

            if (DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, this.empire, DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches) == true)
            {
                DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
                Game.AssertNotNull(departmentOfCommerce);
                foreach (TradingCompanyStructure tradingCompanyStructure in departmentOfCommerce.EnumerableTradingCompanySubsidiaries)
                {
                    externalSubsidiaries.Add(tradingCompanyStructure);
                }
            }
        }

        return externalSubsidiaries;
    }

    /// <summary>
    /// Gets the <see cref="TradingCompany"/> matching the GUID from the headquarters; <c>null</c> otherwise.
    /// </summary>
    public TradingCompany GetTradingCompanyByHeadquartersGUID(GameEntityGUID guid)
    {
        // Linear search over the companies. It returns null when no headquarters has that GUID,
        // for example after the company was destroyed.
        for (int i = 0; i < this.TradingCompanies.Count; i++)
        {
            TradingCompany tradingCompany = this.TradingCompanies[i];
            if (tradingCompany.Headquarters.GUID == guid)
            {
                return tradingCompany;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the <see cref="TradingCompany"/> matching the GUID; <c>null</c> otherwise.
    /// </summary>
    public TradingCompany GetTradingCompanyByGUID(GameEntityGUID guid)
    {
        for (int i = 0; i < this.TradingCompanies.Count; i++)
        {
            TradingCompany tradingCompany = this.TradingCompanies[i];
            if (tradingCompany.GUID == guid)
            {
                return tradingCompany;
            }
        }

        return null;
    }

    /// <summary>
    /// Lazily yields this empire's routes whose path includes the node. With mustBeActive set,
    /// disabled or lost companies and disabled routes are skipped. A route whose path contains the
    /// node more than once is yielded once per occurrence.
    /// </summary>
    public IEnumerable<TradingRoute> GetTradingRoutesPassingThroughNode(NodePosition nodePosition, bool mustBeActive = false)
    {
        for (int companyIndex = 0; companyIndex < this.TradingCompanies.Count; companyIndex++)
        {
            TradingCompany tradingCompany = this.TradingCompanies[companyIndex];
            if (mustBeActive && (tradingCompany.IsDisabled || tradingCompany.IsLost))
            {
                continue;
            }

            foreach (var tradingRoute in tradingCompany.EnumerableTradingRoutes)
            {
                if (mustBeActive && tradingRoute.IsDisabled)
                {
                    continue;
                }

                int nodeIndex = 0;
                while (nodeIndex < tradingRoute.Path.Length)
                {
                    if (tradingRoute.Path[nodeIndex] == nodePosition)
                    {
                        yield return tradingRoute;
                    }

                    nodeIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Chains the routes of every major empire's department through the node, in empire order.
    /// </summary>
    public static IEnumerable<TradingRoute> GetAllTradingRoutesPassingThroughNode(NodePosition nodePosition, bool mustBeActive = false)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = (gameService.Game as Game);
        Game.AssertNotNull(game);

        foreach (Empire empire in game.EnumerableMajorEmpires)
        {
            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            Game.AssertNotNull(departmentOfCommerce);

            foreach (TradingRoute tradingRoute in departmentOfCommerce.GetTradingRoutesPassingThroughNode(nodePosition, mustBeActive))
            {
                yield return tradingRoute;
            }
        }
    }

    /// <summary>
    /// Checks if trading route pass through a node.
    /// </summary>
    /// <param name="nodePosition"></param>
    public bool HasTradingRoutesPassingThroughNode(NodePosition nodePosition, bool mustBeActive = false)
    {
        // Applies the same filtering as GetTradingRoutesPassingThroughNode but stops at the first
        // match.
        for (int companyIndex = 0; companyIndex < this.TradingCompanies.Count; companyIndex++)
        {
            TradingCompany tradingCompany = this.TradingCompanies[companyIndex];
            if (mustBeActive && (tradingCompany.IsDisabled || tradingCompany.IsLost))
            {
                continue;
            }

            foreach (var tradingRoute in tradingCompany.EnumerableTradingRoutes)
            {
                if (mustBeActive && tradingRoute.IsDisabled)
                {
                    continue;
                }

                for (int nodeIndex = 0; nodeIndex < tradingRoute.Path.Length; nodeIndex++)
                {
                    if (tradingRoute.Path[nodeIndex] == nodePosition)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Given the level of the company, computes the positive value that the accumulator must reach to increase by one the level of the company.
    /// </summary>
    /// <param name="tradingCompany">The TradingCompany for which you want the experience threshold</param>
    public float GetExperienceThreshold(TradingCompany tradingCompany)
    {
        // Without a loaded formula the threshold is float.MaxValue, so accumulated experience
        // never reaches it.
        if (this.TradingRoutesExperienceThresholdTokens == null)
        {
            return float.MaxValue;
        }
        lock (this.interpreterContext)
        {
            // The formula sees the company's simulation object under the name TradingCompany. An
            // evaluation error is logged and also gives float.MaxValue.
            this.interpreterContext.Clear();
            this.interpreterContext.Register(new StaticString("TradingCompany"), tradingCompany.SimulationObject);
            try
            {
                return (float)Interpreter.Execute(this.TradingRoutesExperienceThresholdTokens, this.interpreterContext);
            }
            catch (Exception e)
            {
                Game.LogException(e);
                return float.MaxValue;
            }
        }
    }

    #endregion

    #region Messages I Send

    /// <summary>
    /// Every other loaded major empire rechecks the blockade on the system's node; the system's
    /// owner is skipped.
    /// </summary>
    public static void NotifyColonizedStarSystemUpdated(ColonizedStarSystem colonizedStarSystem)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = (gameService.Game as Game);
        foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
        {
            if (empire == colonizedStarSystem.Empire)
            {
                continue;
            }

            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce != null && departmentOfCommerce.HasBeenLoaded == true)
            {
                departmentOfCommerce.UpdateBlockadeOnNode(colonizedStarSystem.Node);
            }
        }
    }

    /// <summary>
    /// Every loaded major empire, including the owner, marks its structures near the system as
    /// income-dirty.
    /// </summary>
    public static void NotifyColonizedStarSystemIncomeChanged(ColonizedStarSystem colonizedStarSystem)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = (gameService.Game as Game);
        foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
        {
            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce != null && departmentOfCommerce.HasBeenLoaded == true)
            {
                departmentOfCommerce.ColonizedStarSystem_TradeRouteSystemBaseIncomeChanged(colonizedStarSystem);
            }
        }
    }

    /// <summary>
    /// The guarding empire is skipped, and every other loaded department updates the blockade on
    /// the node.
    /// </summary>
    public static void NotifyNodeGuardStatusUpdated(GameNode gameNode, Empire guardingEmpire)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = (gameService.Game as Game);
        foreach (MajorEmpire empire in game.EnumerableMajorEmpires)
        {
            if (empire == guardingEmpire)
            {
                continue;
            }

            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce != null && departmentOfCommerce.HasBeenLoaded == true)
            {
                departmentOfCommerce.UpdateBlockadeOnNode(gameNode);
            }
        }
    }

    /// <summary>
    /// Reacts to a change of one diplomatic ability toward empireWithWhichTheAbilityChange. Block
    /// and relay abilities flag all of that department's route blockades dirty, while branch
    /// sharing recomputes its external routes at once. Other abilities are ignored.
    /// </summary>
    public static void NotifyDiplomaticAbilityChange(Empire empire, Empire empireWithWhichTheAbilityChange, DiplomaticAbilityDefinition diplomaticAbilityDefinition)
    {
        if (diplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.BlockTradingRoutes
            || diplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.RelayTradingRoutes)
        {
            DepartmentOfCommerce departmentOfCommerce = empireWithWhichTheAbilityChange.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce != null && departmentOfCommerce.HasBeenLoaded == true)
            {
                departmentOfCommerce.AllRoutesBlockadeDirty = true;
            }
        }
        else if (diplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches)
        {
            DepartmentOfCommerce departmentOfCommerce = empireWithWhichTheAbilityChange.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce != null && departmentOfCommerce.HasBeenLoaded == true)
            {
                departmentOfCommerce.CreateAndDestroyExternalRoutes();
            }
        }
    }

    /// <summary>
    /// Passes a structure change to the departments that route to it. A lost structure first raises
    /// a lost event. A headquarters makes its owner create any missing internal and external
    /// routes. A disabled or lost subsidiary loses its routes, while an active one gets a route
    /// from each company of its owner and from each company of every empire its owner shares
    /// branches with.
    /// </summary>
    public static void NotifyTradingCompanyStructureUpdated(TradingCompanyStructure structure)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = (gameService.Game as Game);
        // Get the owner of the structures.
        Empire structureOwner = game.Empires[structure.EmpireOwnerIndex];

        if (structure.IsLost == true)
        {
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
            {
                eventService.Notify(new EventTradingHeadquarterLost(structure));
            }
            else
            {
                eventService.Notify(new EventTradingSubsidiaryLost(structure));
            }
        }

        // Update the department of commerce of the owner.
        if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
        {
            DepartmentOfCommerce departmentOfCommerce = structureOwner.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce == null || departmentOfCommerce.HasBeenLoaded == false)
            {
                return;
            }

            departmentOfCommerce.CreateNewTradingRoutes();
            departmentOfCommerce.CreateAndDestroyExternalRoutes();
        }
        else
        {
            if (structure.IsDisabled || structure.IsLost)
            {
                // The structure destroys its own routes, and no department is told here.
                structure.DestroyTradingRoutes();
            }
            else
            {
                // Inform other departments.
                foreach (MajorEmpire majorEmpire in game.EnumerableMajorEmpires)
                {
                    DepartmentOfCommerce departmentOfCommerce = majorEmpire.GetAgency<DepartmentOfCommerce>();
                    if (departmentOfCommerce == null || departmentOfCommerce.HasBeenLoaded == false)
                    {
                        continue;
                    }

                    if (majorEmpire.Index == structure.EmpireOwnerIndex)
                    {
                        for (int i = 0; i < departmentOfCommerce.TradingCompanies.Count; i++)
                        {
                            TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[i];
                            departmentOfCommerce.CreateTradingRouteToSubsidiaryIFN(tradingCompany, structure);
                        }
                    }
                    else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(structureOwner, majorEmpire, DiplomaticAbilityDefinition.Names.ShareTradingRouteBranches) == true)
                    {
                        // The structure's owner is passed first, matching
                        // GetAvailableExternalSubsidiaries, which asks whether the subsidiary's
                        // owner grants branch sharing to the empire building the route.
                        for (int i = 0; i < departmentOfCommerce.TradingCompanies.Count; i++)
                        {
                            TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[i];
                            departmentOfCommerce.CreateExternalTradingRouteToSubsidiaryIFN(tradingCompany, structure);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the structure supported by the lost system as lost and starts its destruction
    /// countdown; only the first match is handled.
    /// GameClientState_Turn_End_DestroyLostTradingCompanies counts it down each turn.
    /// </summary>
    public void NotifyColonizedStarSystemLost(ColonizedStarSystem colonizedStarSystem)
    {
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.SupportingGameEntityGUID != colonizedStarSystem.GUID)
            {
                continue;
            }

            structure.IsLost = true;
            structure.TurnsBeforeDestruction = TradingCompanyStructureDestructionDelay;

            NotifyTradingCompanyStructureUpdated(structure);
            break;
        }
    }

    /// <summary>
    /// Clears the lost flag on the first structure supported by the retrieved system. Its countdown
    /// is left as it is, because it is only decremented while the structure is lost.
    /// </summary>
    public void NotifyColonizedStarSystemRetrieved(ColonizedStarSystem colonizedStarSystem)
    {
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.SupportingGameEntityGUID != colonizedStarSystem.GUID)
            {
                continue;
            }

            structure.IsLost = false;
            NotifyTradingCompanyStructureUpdated(structure);
            break;
        }
    }

    public void NotifyBlockadeAbilityChanged()
    {
        this.AllRoutesBlockadeDirty = true;
    }

    /// <summary>
    /// Every structure supported by the mothership moves to the node of the exploited system and is
    /// enabled again. Unlike the star system handlers, all matches are processed.
    /// </summary>
    public void AttachMothershipToColonizedStarSystem(Mothership mothership)
    {
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.SupportingGameEntityGUID != mothership.GUID)
            {
                continue;
            }

            structure.NodePosition = mothership.ExploitedStarSystem.NodePosition;
            structure.IsDisabled = false;
            NotifyTradingCompanyStructureUpdated(structure);
        }
    }

    /// <summary>
    /// Moves structures supported by the mothership to an invalid node and disables them. For a
    /// headquarters, every internal and external route is released, walking backwards because each
    /// is removed from its list, and both route counts are reset to zero.
    /// </summary>
    public void DetachMothershipFromColonizedStarSystem(Mothership mothership)
    {
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.SupportingGameEntityGUID != mothership.GUID)
            {
                continue;
            }

            structure.NodePosition = NodePosition.Invalid;
            structure.IsDisabled = true;
            NotifyTradingCompanyStructureUpdated(structure);

            if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
            {
                TradingCompany tradingCompany = this.GetTradingCompanyByHeadquartersGUID(structure.GUID);
                if (tradingCompany != null)
                {
                    // Remove all routes of the detached headquarters.
                    for (int tradingRouteIndex = tradingCompany.TradingRoutes.Count - 1; tradingRouteIndex >= 0; tradingRouteIndex--)
                    {
                        // Each route is flagged path-dirty before it is released and removed, the
                        // same sequence CreateAndDestroyExternalRoutes uses.
                        tradingCompany.TradingRoutes[tradingRouteIndex].MarkPathAsDirty();
                        tradingCompany.TradingRoutes[tradingRouteIndex].Release();
                        tradingCompany.TradingRoutes.RemoveAt(tradingRouteIndex);
                    }

                    for (int externalTradingRouteIndex = tradingCompany.ExternalTradingRoutes.Count - 1; externalTradingRouteIndex >= 0; externalTradingRouteIndex--)
                    {
                        tradingCompany.ExternalTradingRoutes[externalTradingRouteIndex].MarkPathAsDirty();
                        tradingCompany.ExternalTradingRoutes[externalTradingRouteIndex].Release();
                        tradingCompany.ExternalTradingRoutes.RemoveAt(externalTradingRouteIndex);
                    }

                    tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfTradingRoutes, 0f);
                    tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, 0f);
                    tradingCompany.Refresh(true);
                    // Makes the next UpdateTradingRoutes recompute the income of the now
                    // route-less company.
                    tradingCompany.IncomeDirty = true;
                }
            }
        }
    }

    /// <summary>
    /// A wrecked mothership leaves its structures at the wreckage node, lost and counting down like
    /// those of a lost system.
    /// </summary>
    public void WreckMothership(Mothership mothership)
    {
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.SupportingGameEntityGUID != mothership.GUID)
            {
                continue;
            }

            structure.NodePosition = mothership.WreckageNodePosition;
            structure.IsLost = true;
            structure.TurnsBeforeDestruction = TradingCompanyStructureDestructionDelay;
            NotifyTradingCompanyStructureUpdated(structure);
        }
    }

    public void ReclaimMothership(Mothership mothership)
    {
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.SupportingGameEntityGUID != mothership.GUID)
            {
                continue;
            }

            structure.IsLost = false;
            NotifyTradingCompanyStructureUpdated(structure);
        }
    }

    /// <summary>
    /// Updates the cumulated length modifiers of all trading routes passing through a star system.
    /// </summary>
    /// <param name="colonizedStarSystem">the star system the routes pass through</param>
    public static void UpdateIntermediateTradingRoutesIncome(ColonizedStarSystem colonizedStarSystem)
    {
        // result
        float cumulatedLengthModifier = 0f;

        // Only enabled routes of active companies of all major empires count. Two routes with
        // modifiers 0.2 and 0.3 give 0.5.
        foreach (TradingRoute route in DepartmentOfCommerce.GetAllTradingRoutesPassingThroughNode(colonizedStarSystem.NodePosition, mustBeActive: true))
        {
            cumulatedLengthModifier += route.LengthModifier;
        }

        colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.TradingRoutesCumulatedLengthModifiers, cumulatedLengthModifier);
        colonizedStarSystem.Refresh(true);
    }

    #endregion

    #region SerializationMethods

    public override void DumpAsText(StringBuilder content, string indent)
    {
        // The placeholders are out of argument order: {3} is the definition name and {2} the
        // headquarters node. The R format writes the incomes with enough digits to round-trip the
        // float.
        for (int index = 0; index < this.tradingCompanies.Count; index++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[index];

            content.AppendFormat("{0}[TradingCompany#{1}] {3} HQ#{2} dust:{4}, science:{5}\r\n", indent,
                tradingCompany.GUID,
                tradingCompany.HeadquartersNodePosition,
                tradingCompany.TradingCompanyDefinition.Name,
                tradingCompany.DustIncome.ToString("R"),
                tradingCompany.ScienceIncome.ToString("R"));
        }
    }

    public override byte[] DumpAsBytes()
    {
        // Writes the base bytes with no length prefix, then for each company its GUID,
        // headquarters node, definition name and both incomes. Disposing the writer also closes
        // the stream, and MemoryStream.ToArray still works afterwards.
        System.IO.MemoryStream stream = new System.IO.MemoryStream();
        using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream))
        {
            writer.Write(base.DumpAsBytes());
            for (int index = 0; index < this.tradingCompanies.Count; index++)
            {
                TradingCompany tradingCompany = this.tradingCompanies[index];
                writer.Write((ulong)tradingCompany.GUID);
                writer.Write((short)tradingCompany.HeadquartersNodePosition);
                writer.Write((string)tradingCompany.TradingCompanyDefinition.Name);
                writer.Write(tradingCompany.DustIncome);
                writer.Write(tradingCompany.ScienceIncome);
            }
        }
        var buffer = stream.ToArray();
        stream.Close();
        return buffer;
    }

    #endregion

    #region Serialization & Deserialization

    /// <summary>
    /// Only the two access flags are attributes; the lists and the reward flag are elements.
    /// </summary>
    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.privateHasAccessToMarketplace = serializer.SerializeAttribute<bool>("HasAccessToMarketplace", this.privateHasAccessToMarketplace);
        this.privateHasAccessToTradingCompanies = serializer.SerializeAttribute<bool>("HasAccessToTradingCompanies", this.privateHasAccessToTradingCompanies);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.tradingCompanies = serializer.SerializeElement<TradingCompany>("TradingCompanies", this.tradingCompanies);
        this.tradingCompanySubsidiaries = serializer.SerializeElement<TradingCompanyStructure>("TradingCompanySubsidiaries", this.tradingCompanySubsidiaries);
        this.tradingCompanyHeadquarters = serializer.SerializeElement<TradingCompanyStructure>("TradingCompanyHeadquarters", this.tradingCompanyHeadquarters);
        this.tradingCompanyHeadquartersRewarded = serializer.SerializeElement<bool>("TradingCompanyHeadquartersRewarded", this.tradingCompanyHeadquartersRewarded);
        // NodesBlockaded exists only from version 1, the version declared on the class. Older
        // saves keep the empty list.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            this.nodesBlockaded = serializer.SerializeElement<NodePosition>("NodesBlockaded", this.nodesBlockaded);
        }

    }

    /// <summary>
    /// Subscribes to science, industry and star system repository events and registers three turn
    /// passes. Every subscription has a matching removal in OnRelease.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();

        this.departmentOfScience = this.empire.GetAgency<DepartmentOfScience>();
        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked += new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
        }

        this.departmentOfIndustry = this.empire.GetAgency<DepartmentOfIndustry>();
        if (this.departmentOfIndustry != null)
        {
            this.departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_TradeCompanyHeadquartersStarSystemImprovementConstructionChange));
            this.departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_TradeCompanySubsidiaryStarSystemImprovementConstructionChange));
            this.departmentOfIndustry.StarSystemImprovementScrapped += new EventHandler<StarSystemImprovementScrappedEventArgs>(this.DepartmentOfIndustry_StarSystemImprovementScrapped);
        }

        this.systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(this.systemRepositoryService);
        this.systemRepositoryService.OnColonizedStarSystemCollectionChanged += SystemRepositoryService_OnColonizedStarSystemCollectionChanged;

        // The destruction countdown runs in the pre-resource-collection pass, experience at turn
        // end, and pending order posting in the server's turn-ended state.
        this.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "DestroyLostTradingCompanies", this.GameClientState_Turn_End_DestroyLostTradingCompanies);
        this.Empire.RegisterPass("GameClientState_Turn_End", "ComputeTradingRoutesExperience", this.GameClientState_Turn_End_ComputeTradingRoutesExperience);
        this.Empire.RegisterPass("GameServerState_Turn_Ended", "SendCommercePendingOrders", this.GameServerState_Turn_Ended_SendCommercePendingOrders);
    }

    /// <summary>
    /// Resolves the service weak references and creates the simulation wrapper, adding the
    /// DepartmentOfCommerce descriptor when the database has one. It then attaches the wrapper to
    /// the empire and registers every deserialized structure in the entity repository.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        this.GameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        this.TradingCompanyRepositoryService = Services.GetServiceWeakRef<ITradingCompanyRepositoryService>();
        this.TradingManagementService = Services.GetServiceWeakRef<ITradingManagementService>();
        this.PositioningService = Services.GetServiceWeakRef<IPositioningService>();

        // Created only once; a department loaded again keeps its existing wrapper.
        if (this.simulationObjectWrapper == null)
        {
            this.simulationObjectWrapper = new SimulationObjectWrapper(new StaticString("DepartmentOfCommerce"));
            SimulationDescriptor descriptor;
            var descriptorDatatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
            if (descriptorDatatabase != null && descriptorDatatabase.TryGetValue("DepartmentOfCommerce", out descriptor))
            {
                this.simulationObjectWrapper.AddDescriptor(descriptor, true);
            }
        }

        this.empire.AddChild(this.simulationObjectWrapper);
        this.empire.Refresh(false);

        // Structures are registered here, while companies are registered later in OnLoadGame.
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive && this.GameEntityRepositoryService.Target != null);
        foreach (TradingCompanyStructure tradingCompanyStructure in this.EnumerableTradingCompanyStructures)
        {
            this.GameEntityRepositoryService.Target.Register(tradingCompanyStructure);
        }
    }

    /// <summary>
    /// Loads tuning values and formulas from the registry. It then attaches and registers the
    /// deserialized companies and subscribes to structure changes in the other major empires'
    /// departments. The current static values are passed as fallbacks for the tuning entries.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);

        // Initialize values from registry.
        DepartmentOfCommerce.TradingCompanyStructureDestructionDelay = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingCompanyStructureDestructionDelay", DepartmentOfCommerce.TradingCompanyStructureDestructionDelay);
        ResourceIncome.NeighbourModifier = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Empire/Agencies/DepartmentOfCommerce/ResourceIncome/NeighbourModifier", ResourceIncome.NeighbourModifier);
        ResourceIncome.TradingCompanyHeadquartersModifier = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Empire/Agencies/DepartmentOfCommerce/ResourceIncome/TradingCompanyHeadquartersModifier", ResourceIncome.TradingCompanyHeadquartersModifier);
        ResourceIncome.TradingCompanySubsidiaryModifier = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>("Gameplay/Empire/Agencies/DepartmentOfCommerce/ResourceIncome/TradingCompanySubsidiaryModifier", ResourceIncome.TradingCompanySubsidiaryModifier);
        // All four formulas share one try block, so an exception stops the remaining assignments
        // and leaves those token fields at their previous values.
        try
        {
            string tradingRoutesIncomeThresholdFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingRoutesIncomeThresholdFormula");
            // Each formula is tokenized to reverse Polish notation once here, and
            // Interpreter.Execute evaluates it later.
            this.TradingRoutesIncomeThresholdTokens = Interpreter.TokenizeToReversePolishNotation(tradingRoutesIncomeThresholdFormula);
            string tradingRoutesExperienceThresholdFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingRoutesExperienceThresholdFormula");
            this.TradingRoutesExperienceThresholdTokens = Interpreter.TokenizeToReversePolishNotation(tradingRoutesExperienceThresholdFormula);
            string tradingCompanyIncomeMultiplierFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingCompanyIncomeMultiplierFormula");
            this.TradingCompanyIncomeMultiplierTokens = Interpreter.TokenizeToReversePolishNotation(tradingCompanyIncomeMultiplierFormula);
            string tradingRouteLengthModifierFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Empire/Agencies/DepartmentOfCommerce/TradingRouteLengthModifierFormula");
            TradingRouteLengthModifierTokens = Interpreter.TokenizeToReversePolishNotation(tradingRouteLengthModifierFormula);
        }
        catch (Exception e)
        {
            Game.LogException(e);
        }

        Game.Assert(this.TradingCompanyRepositoryService != null && this.TradingCompanyRepositoryService.IsAlive && this.TradingCompanyRepositoryService.Target != null);
        for (int tradingCompanyIndex = 0; tradingCompanyIndex < this.tradingCompanies.Count; tradingCompanyIndex++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[tradingCompanyIndex];
            this.simulationObjectWrapper.AddChild(tradingCompany);
            // Register trading company to repository.
            this.GameEntityRepositoryService.Target.Register(tradingCompany);
            this.TradingCompanyRepositoryService.Target.Register(tradingCompany);

            // Each company is added to the wrapper and to both repositories before Load is called
            // on it.
            tradingCompany.Load();
        }

        // Register to OnDepartmentTradingRoutesChange event for other departments.
        Game concreteGame = game as Game;
        // With these subscriptions, any structure collection change in another department makes
        // this one recompute its external routes.
        foreach (MajorEmpire empire in concreteGame.EnumerableMajorEmpires)
        {
            if (empire == this.empire)
            {
                continue;
            }

            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            Game.AssertNotNull(departmentOfCommerce);
            departmentOfCommerce.TradingCompanyStructureCollectionChanged += this.OtherDepartmentOfCommerce_TradingCompanyStructureCollectionChanged;
            this.otherDepartments.Add(departmentOfCommerce);
        }

        // Any base wormhole speed above float.Epsilon counts as having the technology.
        this.empireHasWormholeTechnology = this.empire.GetPropertyValue(SimulationProperties.Empire.BaseWormholeSpeed) > float.Epsilon;
    }

    protected virtual void OnTradingCompanyCollectionChange(TradingCompanyCollectionChangeEventArgs e)
    {
        if (this.TradingCompanyCollectionChange != null)
        {
            this.TradingCompanyCollectionChange(this, e);
        }
    }

    protected virtual void OnTradingCompanyCreated(TradingCompanyCreatedEventArgs e)
    {
        if (this.TradingCompanyCreated != null)
        {
            this.TradingCompanyCreated(this, e);
        }
    }

    protected virtual void OnTradingCompanyDestroyed(TradingCompanyDestroyedEventArgs e)
    {
        if (this.TradingCompanyDestroyed != null)
        {
            this.TradingCompanyDestroyed(this, e);
        }
    }

    protected virtual void OnTradingCompanyStructureCollectionChanged(TradingCompanyStructureCollectionChangedEventArgs e)
    {
        if (this.TradingCompanyStructureCollectionChanged != null)
        {
            this.TradingCompanyStructureCollectionChanged(this, e);
        }
    }

    private void OnTradingCompaniesIncomeUpdated()
    {
        if (this.TradingCompanyIncomeUpdated != null)
        {
            this.TradingCompanyIncomeUpdated(this, new EventArgs());
        }
    }

    /// <summary>
    /// Drops the service references and subscriptions, clears the shared interpreter context,
    /// disposes the wrapper, releases and empties both structure lists, and clears the static route
    /// interpreter before the base release.
    /// </summary>
    protected override void OnRelease()
    {
        this.TradingManagementService = null;
        this.TradingCompanyRepositoryService = null;
        this.GameEntityRepositoryService = null;
        if (this.systemRepositoryService != null)
        {
            this.systemRepositoryService.OnColonizedStarSystemCollectionChanged -= SystemRepositoryService_OnColonizedStarSystemCollectionChanged;
            this.systemRepositoryService = null;
        }

        if (this.interpreterContext != null)
        {
            this.interpreterContext.Clear();
            this.interpreterContext = null;
        }

        if (this.simulationObjectWrapper != null)
        {
            this.simulationObjectWrapper.Dispose();
            this.simulationObjectWrapper = null;
        }

        for (int headquarterIndex = 0; headquarterIndex < this.tradingCompanyHeadquarters.Count; headquarterIndex++)
        {
            this.tradingCompanyHeadquarters[headquarterIndex].Release();
        }

        this.tradingCompanyHeadquarters.Clear();

        for (int subsidiaryIndex = 0; subsidiaryIndex < this.tradingCompanySubsidiaries.Count; subsidiaryIndex++)
        {
            this.tradingCompanySubsidiaries[subsidiaryIndex].Release();
        }

        this.tradingCompanySubsidiaries.Clear();

        if (this.departmentOfIndustry != null)
        {
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_TradeCompanyHeadquartersStarSystemImprovementConstructionChange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_TradeCompanySubsidiaryStarSystemImprovementConstructionChange));
            this.departmentOfIndustry.StarSystemImprovementScrapped -= this.DepartmentOfIndustry_StarSystemImprovementScrapped;
            this.departmentOfIndustry = null;
        }

        if (this.departmentOfScience != null)
        {
            // A new delegate for the same instance method compares equal to the one added in
            // OnInitialize, so this removes that subscription.
            this.departmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
            this.departmentOfScience = null;
        }

        for (int index = 0; index < this.otherDepartments.Count; index++)
        {
            this.otherDepartments[index].TradingCompanyStructureCollectionChanged -= this.OtherDepartmentOfCommerce_TradingCompanyStructureCollectionChanged;
        }
        this.otherDepartments.Clear();

        // Clear the (library) interpreter.
        TradingRoute.ClearStaticInterpreter();
        base.OnRelease();
    }

    /// <summary>
    /// Runs only where the empire has a server controller. A completed headquarters construction in
    /// a known system queues its node, and the matching order is posted when the server turn ends.
    /// </summary>
    private void DepartmentOfIndustry_TradeCompanyHeadquartersStarSystemImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Game.Assert(e.Construction.ConstructibleElement != null && e.Construction.ConstructibleElement.Category == StarSystemImprovementDefinition.ReadOnlyCategory);
        Game.Assert(e.Construction.ConstructibleElement.SubCategory == IndustryConstructibleElement.SubCategoryTradingCompanyStructure);
        // We're not going to create construction orders on the client.
        if (this.empire.PlayerControllers == null || this.empire.PlayerControllers.Server == null)
        {
            return;
        }
        // Handle only completed constructions.
        ColonizedStarSystem colonizedStarSystem;
        // The construction context GUID must resolve to a colonized system; other contexts are
        // ignored.
        if (this.GameEntityRepositoryService.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem) == false)
        {
            return;
        }
        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                this.pendingTradingCompanyLocations.Add(colonizedStarSystem.NodePosition);
                break;
        }
    }

    /// <summary>
    /// Follows the same flow as the headquarters handler but queues into the subsidiary list.
    /// </summary>
    private void DepartmentOfIndustry_TradeCompanySubsidiaryStarSystemImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Game.Assert(e.Construction.ConstructibleElement != null && e.Construction.ConstructibleElement.Category == StarSystemImprovementDefinition.ReadOnlyCategory);
        Game.Assert(e.Construction.ConstructibleElement.SubCategory == IndustryConstructibleElement.SubCategoryTradingCompanyStructure);
        // We're not going to create construction orders on the client.
        if (this.empire.PlayerControllers == null || this.empire.PlayerControllers.Server == null)
        {
            return;
        }
        // Handle only completed constructions.
        ColonizedStarSystem colonizedStarSystem;
        if (this.GameEntityRepositoryService.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem) == false)
        {
            return;
        }
        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                this.pendingTradingCompanySubsidiaryLocations.Add(colonizedStarSystem.NodePosition);
                break;
        }
    }

    /// <summary>
    /// Scrapping an improvement destroys the first structure built on it, matched through
    /// ImprovementGUID.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemImprovementScrapped(object sender, StarSystemImprovementScrappedEventArgs e)
    {
        foreach (TradingCompanyStructure tradingCompanyStructure in this.EnumerableTradingCompanyStructures)
        {
            if (tradingCompanyStructure.ImprovementGUID != e.StarSystemImprovement.GUID)
            {
                continue;
            }

            this.DestroyTradingCompanyStructure(tradingCompanyStructure);
            break;
        }
    }

    /// <summary>
    /// Reads the empire's capabilities again after each unlocked technology. The access flags only
    /// switch from false to true. Gaining wormholes runs route creation again, because pathfinding
    /// receives the wormhole speed and neighbour searches receive the flag.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        if (this.HasAccessToMarketplace == false && empire.HasAccessToMarketplace == true)
        {
            // Goes through the private setter, which raises MarketplaceFeatureAvailabilityChanged.
            this.HasAccessToMarketplace = true;
        }

        if (this.HasAccessToTradingCompanies == false && empire.CanHaveTradingCompanies == true)
        {
            // The setter raises TradingFeatureAvailabilityChanged and can grant the first
            // headquarters slot.
            this.HasAccessToTradingCompanies = true;
        }

        if (this.empireHasWormholeTechnology == false && empire.HasWormholeTechnology == true)
        {
            this.empireHasWormholeTechnology = true;
            CreateNewTradingRoutes();
            CreateAndDestroyExternalRoutes();
        }
    }

    /// <summary>
    /// Removing one of this empire's systems destroys its structures on that node, iterating
    /// backwards because destruction removes from the lists. Any addition or removal, of any
    /// empire's system, flags this empire's routes through the node as blockade-dirty.
    /// </summary>
    private void SystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        var colonizedStarSystem = e.Element as ColonizedStarSystem;
        Game.AssertNotNull(colonizedStarSystem);

        if (colonizedStarSystem.Empire == this.empire && e.Action == CollectionChangeAction.Remove)
        {
            // Remove all improvements in this system.
            for (int headquarterIndex = this.tradingCompanyHeadquarters.Count - 1; headquarterIndex >= 0; headquarterIndex--)
            {
                if (this.tradingCompanyHeadquarters[headquarterIndex].NodePosition == colonizedStarSystem.NodePosition)
                {
                    this.DestroyTradingCompanyStructure(this.tradingCompanyHeadquarters[headquarterIndex]);
                }
            }
            for (int subsidiaryIndex = this.tradingCompanySubsidiaries.Count - 1; subsidiaryIndex >= 0; subsidiaryIndex--)
            {
                if (this.tradingCompanySubsidiaries[subsidiaryIndex].NodePosition == colonizedStarSystem.NodePosition)
                {
                    this.DestroyTradingCompanyStructure(this.tradingCompanySubsidiaries[subsidiaryIndex]);
                }
            }
        }

        // Also covers removals already handled above.
        foreach(var tradingRoute in this.GetTradingRoutesPassingThroughNode(colonizedStarSystem.NodePosition))
        {
            tradingRoute.BlockadeDirty = true;
        }
    }

    /// <summary>
    /// Counts lost structures down once per turn and destroys them at zero. With a delay of 10, a
    /// structure lost this turn is destroyed on the tenth pass. The loops run backwards because
    /// destruction removes from the list.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_DestroyLostTradingCompanies(string context, string name)
    {
        for (int headquarterIndex = tradingCompanyHeadquarters.Count - 1; headquarterIndex >= 0; headquarterIndex--)
        {
            TradingCompanyStructure tradingCompanyHeadquarter = tradingCompanyHeadquarters[headquarterIndex];
            if (tradingCompanyHeadquarter.IsLost == true)
            {
                tradingCompanyHeadquarter.TurnsBeforeDestruction--;
                if (tradingCompanyHeadquarter.TurnsBeforeDestruction <= 0)
                {
                    this.DestroyTradingCompanyStructure(tradingCompanyHeadquarter);
                }
            }
        }

        for (int subsidiaryIndex = tradingCompanySubsidiaries.Count - 1; subsidiaryIndex >= 0; subsidiaryIndex--)
        {
            TradingCompanyStructure tradingCompanySubsidiary = tradingCompanySubsidiaries[subsidiaryIndex];
            if (tradingCompanySubsidiary.IsLost == true)
            {
                tradingCompanySubsidiary.TurnsBeforeDestruction--;
                if (tradingCompanySubsidiary.TurnsBeforeDestruction <= 0)
                {
                    this.DestroyTradingCompanyStructure(tradingCompanySubsidiary);
                }
            }
        }

        yield break;
    }


    /// <summary>
    /// Turn-end pass in two steps. First, the empire's route income of each resource is converted
    /// into experience and added to the empire's income accumulator, which can unlock headquarters
    /// slots. Then each active company converts its own income per resource into experience and can
    /// gain a level.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_ComputeTradingRoutesExperience(string context, string name)
    {
        // While the empire has no company, nothing accumulates and
        // UpdateNumberOfAvailableCompanies is not called.
        if (tradingCompanies.Count == 0)
        {
            yield break;
        }

        float amount = 0f;
        for (int resourceIndex = 0; resourceIndex < DepartmentOfCommerce.TradingRouteIncomeResources.Length; resourceIndex++)
        {
            // The property name is built per resource, for example TradingRouteIncome_Luxury3.
            var tradingRouteIncomeResource = "TradingRouteIncome_" + DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex];
            float tradingRouteIncome = this.empire.GetPropertyValue(tradingRouteIncomeResource);
            if (tradingRouteIncome <= 0f)
            {
                continue;
            }

            float experienceGainedFromIncome;
            // A resource whose conversion fails or gives a non-positive result adds nothing.
            if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfCommerce.IncomeToExperienceConverterName, DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex], tradingRouteIncome, this.empire, out experienceGainedFromIncome) == false)
            {
                continue;
            }
            if (experienceGainedFromIncome <= 0f)
            {
                continue;
            }

            amount += experienceGainedFromIncome;
        }
        if (amount > 0f)
        {
            float empireEmpireDustAccumulator = this.empire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator);
            empireEmpireDustAccumulator += amount;
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator, empireEmpireDustAccumulator);
            this.empire.Refresh(true);
        }

        // Runs after the accumulator update, so a threshold crossed this turn unlocks a slot now.
        this.UpdateNumberOfAvailableCompanies();

        for (int companyIndex = 0; companyIndex < this.tradingCompanies.Count; companyIndex++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[companyIndex];
            // Lost or disabled companies gain no experience.
            if (tradingCompany.IsLost == true || tradingCompany.IsDisabled == true)
            {
                continue;
            }

            float experienceGain = 0f;
            for (int resourceIndex = 0; resourceIndex < DepartmentOfCommerce.TradingRouteIncomeResources.Length; resourceIndex++)
            {
                StaticString resource = DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex];

                float tradingCompanyResourceIncome = tradingCompany.GetPropertyValue(resource);
                if (tradingCompanyResourceIncome <= 0f)
                {
                    continue;
                }

                float additionalExperience;
                if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfCommerce.IncomeToExperienceConverterName, DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex], tradingCompanyResourceIncome, this.empire, out additionalExperience) == false)
                {
                    continue;
                }
                if (additionalExperience <= 0f)
                {
                    continue;
                }

                experienceGain += additionalExperience;
            }

            if (experienceGain > 0f)
            {
                // The threshold for the company's current level, read before the gain is added.
                float threshold = this.GetExperienceThreshold(tradingCompany);

                // Experience is added inside the condition and is not reduced on a level-up, and
                // at most one level is gained per turn. For example, 80 plus 30 against a
                // threshold of 100 reaches 110 and raises the level.
                if ((tradingCompany.Experience += experienceGain) >= threshold)
                {
                    tradingCompany.Level += 1;
                    tradingCompany.Refresh(true);
                    // The crossed threshold is kept as PreviousExperienceThreshold, and the
                    // threshold for the new level is computed after the refresh.
                    tradingCompany.PreviousExperienceThreshold = threshold;
                    threshold = this.GetExperienceThreshold(tradingCompany);
                }
                tradingCompany.ExperienceThreshold = threshold;
                tradingCompany.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Turns the empire's accumulated route income into headquarters slots. While the accumulator
    /// reaches the income threshold and the available count stays below the maximum, one slot is
    /// unlocked with an event and the threshold is evaluated again. The accumulator itself is never
    /// reduced here. If available slots exceed the maximum, they are lowered to it.
    /// </summary>
    private void UpdateNumberOfAvailableCompanies()
    {
        if (TradingRoutesIncomeThresholdTokens == null)
        {
            return;
        }

        // Both counts are float properties truncated to int, so 2.0 becomes 2.
        int hqMax = (int)this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
        int availableHQ = (int)this.empire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters);

        if (availableHQ < hqMax)
        {
            try
            {
                lock (this.interpreterContext)
                {
                    this.interpreterContext.Clear();
                    this.interpreterContext.Register(new StaticString("Empire"), this.empire.SimulationObject);
                    // The formula sees the empire under the name Empire, and its result is also
                    // published as the TradingRoutesIncomeThreshold property.
                    float incomeThreshold = (float)Interpreter.Execute(TradingRoutesIncomeThresholdTokens, this.interpreterContext);
                    this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomeThreshold, incomeThreshold);
                    float tradingRoutesIncome = this.empire.GetPropertyValue(SimulationProperties.Empire.TradingRoutesIncomeAccumulator);

                    // Example: an accumulator of 250, one of three slots available and a threshold
                    // of 100. One slot unlocks (2 available), the threshold is evaluated again,
                    // say to 200, another slot unlocks (3), and the loop stops at the maximum.
                    while (tradingRoutesIncome >= incomeThreshold && availableHQ < hqMax)
                    {
                        this.EventService.Notify(new EventTradingHeadquarterUnlocked(this.empire));

                        availableHQ++;
                        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters, availableHQ);
                        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomePreviousThreshold, incomeThreshold);
                        // The refresh comes before the new evaluation, so the formula sees the new
                        // available count and the previous threshold.
                        this.empire.Refresh(true);
                        incomeThreshold = (float)Interpreter.Execute(TradingRoutesIncomeThresholdTokens, this.interpreterContext);
                        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TradingRoutesIncomeThreshold, incomeThreshold);
                    }
                }
                this.empire.Refresh(true);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }
        else if (availableHQ > hqMax)
        {
            // Only the available count is lowered; the accumulator and threshold stay as they are.
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters, hqMax);
            this.empire.Refresh(true);
        }
    }

    /// <summary>
    /// Adds into resourceIncome the income of every colonized system the repository returns for the
    /// node, skipping systems with none, and returns the same object it received.
    /// </summary>
    private ResourceIncome ComputeResourceIncome(NodePosition nodePosition, ResourceIncome resourceIncome)
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);

        var colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(nodePosition);
        foreach (var colonizedStarSystem in colonizedStarSystems)
        {
            ResourceIncome resourceIncomey = ComputeResourceIncome(colonizedStarSystem);
            if (resourceIncomey.Count > 0)
            {
                resourceIncome.Add(resourceIncomey);
            }
        }
        return resourceIncome;
    }

    /// <summary>
    /// Reads TradingRouteSystemBaseIncome_ followed by each trading route resource name.
    /// </summary>
    private ResourceIncome ComputeResourceIncome(ColonizedStarSystem colonizedStarSystem)
    {
        ResourceIncome resourceIncome = new ResourceIncome();
        for (int resourceIndex = 0; resourceIndex < DepartmentOfCommerce.TradingRouteIncomeResources.Length; resourceIndex++)
        {
            StaticString resource = DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex];
            // Only positive amounts are kept, so a system with no income gives an empty result
            // that the caller does not add.
            var collectionBase = colonizedStarSystem.GetPropertyValue("TradingRouteSystemBaseIncome_" + resource);
            if (collectionBase > 0f)
            {
                resourceIncome.Add(resource, collectionBase);
            }
        }
        return resourceIncome;
    }

    /// <summary>
    /// Recomputes dirty structures. IncomeDirtyForExternals is cleared on every structure and set
    /// again only on those recomputed now, so it marks changes from this pass alone. Other empires'
    /// routes read it in UpdateTradingRoute.
    /// </summary>
    private void UpdateTradingCompanyStructures(ref List<TradingCompanyStructure> structures)
    {
        for (int structureIndex = 0; structureIndex < structures.Count; structureIndex++)
        {
            structures[structureIndex].IncomeDirtyForExternals = false;
            if (structures[structureIndex].IncomeDirty == false)
            {
                continue;
            }
            UpdateTradingCompanyStructure(structures[structureIndex]);
        }
    }

    private void UpdateTradingCompanyStructure(TradingCompanyStructure structure)
    {
        ComputeTradingCompanyStructureIncome(structure);
        structure.IncomeDirty = false;
        // Recording the node marks routes that start or end there as dirty in UpdateTradingRoute.
        nodesOnWhichAStructureIncomeUpdated.Add(structure.NodePosition);
        structure.IncomeDirtyForExternals = true;
    }

    private bool UpdateTradingCompanyRoutes(List<TradingRoute> tradingRoutes)
    {
        bool tradingCompanyDirty = false;
        for (int tradingRouteIndex = 0; tradingRouteIndex < tradingRoutes.Count; tradingRouteIndex++)
        {
            // The compound |= always calls UpdateTradingRoute, so every route is updated even
            // after an earlier one reported a change.
            tradingCompanyDirty |= UpdateTradingRoute(tradingRoutes[tradingRouteIndex]);
        }
        return tradingCompanyDirty;
    }

    /// <summary>
    /// Computes the income of a trading company structure from its own node and its explored neighbours.
    /// </summary>
    /// <param name="tradingCompanyStructure"></param>
    private void ComputeTradingCompanyStructureIncome(TradingCompanyStructure tradingCompanyStructure)
    {
        // Income is cleared first, so a structure at an invalid node, such as one on a detached
        // mothership, ends up with no income.
        tradingCompanyStructure.ResourceIncome.ClearItems();

        if (tradingCompanyStructure.NodePosition.IsValid == false)
        {
            return;
        }

        float income;
        // The structure's own node income is scaled by the headquarters or subsidiary modifier,
        // each explored neighbour's income by the neighbour modifier, and the results are summed.
        // Own income 10 with modifier 2 plus one neighbour with 4 and modifier 0.5 gives 20 + 2 =
        // 22.
        if (tradingCompanyStructure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
        {
            income = ResourceIncome.TradingCompanyHeadquartersModifier;
        }
        else
        {
            income = ResourceIncome.TradingCompanySubsidiaryModifier;
        }
        this.ComputeResourceIncome(tradingCompanyStructure.NodePosition, tradingCompanyStructure.ResourceIncome);
        // The multiplier is applied after summing, so every system at the node is scaled by the
        // same modifier.
        tradingCompanyStructure.ResourceIncome.Multiply(income);

        // Search colonized star systems around the trading structure.
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        GameNode gameNode = positioningService.GetGameNode(tradingCompanyStructure.NodePosition);
        Game.AssertNotNull(gameNode);
        foreach (GameNode neighbour in gameNode.GetNeighbours(this.empireHasWormholeTechnology, this.empire.Index))
        {
            // Neighbours this empire has not explored contribute nothing.
            if (neighbour.Exploration.GetState(this.empire) < EntityExploration.State.Explored)
            {
                continue;
            }

            ResourceIncome resourceIncome = new ResourceIncome();
            this.ComputeResourceIncome(neighbour.NodePosition, resourceIncome);
            resourceIncome.Multiply(ResourceIncome.NeighbourModifier);

            tradingCompanyStructure.ResourceIncome.Add(resourceIncome);
        }
    }

    /// <summary>
    /// Returns true if the trading company dirty.
    /// </summary>
    private bool UpdateTradingRoute(TradingRoute tradingRoute)
    {
        // A route to a disabled subsidiary that still holds income is emptied and reported as
        // unchanged.
        if (tradingRoute.TradingCompanySubsidiaryStructure.IsDisabled && tradingRoute.ResourceIncome.Count > 0)
        {
            tradingRoute.ResourceIncome.ClearItems();
            return false;
        }
        // The blockade is recomputed for routes flagged on their own or when
        // AllRoutesBlockadeDirty is set, and this forces an income recompute.
        if (tradingRoute.BlockadeDirty || AllRoutesBlockadeDirty)
        {
            this.UpdateBlockade(tradingRoute);
            tradingRoute.IncomeDirty = true;
        }
        bool isRouteDirty = tradingRoute.IncomeDirty;
        // A route is also dirty when structure income at its headquarters node changed this pass.
        // For the subsidiary end, an own subsidiary is checked the same way, while another
        // empire's subsidiary is checked through its IncomeDirtyForExternals flag.
        isRouteDirty |= nodesOnWhichAStructureIncomeUpdated.Contains(tradingRoute.TradingCompanyHeadquartersNodePosition);
        if (!isRouteDirty)
        {
            if (tradingRoute.TradingCompanySubsidiaryStructure.EmpireOwnerIndex == this.empire.Index)
            {
                isRouteDirty |= nodesOnWhichAStructureIncomeUpdated.Contains(tradingRoute.TradingCompanySubsidiaryNodePosition);
            }
            else
            {
                isRouteDirty |= tradingRoute.TradingCompanySubsidiaryStructure.IncomeDirtyForExternals;
            }
        }
        // Both flags are cleared whether or not the income is recomputed.
        tradingRoute.IncomeDirty = false;
        tradingRoute.BlockadeDirty = false;
        if (isRouteDirty)
        {
            this.ComputeTradingRouteIncome(tradingRoute);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compute the income of a given trading route.
    /// </summary>
    private void ComputeTradingRouteIncome(TradingRoute tradingRoute)
    {
        // Each path node is recorded once, so UpdateTradingRoutes can notify it after the totals
        // change.
        tradingRoute.ComputeIncome();

        // For all nodes on the trading route.
        for (int nodeIndex = 0; nodeIndex < tradingRoute.Path.Length; nodeIndex++)
        {
            // Add the node that its income has been updated.
            if (!this.nodesOnWhichARouteIncomeUpdated.Contains(tradingRoute.Path[nodeIndex]))
            {
                this.nodesOnWhichARouteIncomeUpdated.Add(tradingRoute.Path[nodeIndex]);
            }
        }
    }

    /// <summary>
    /// Sums the income of enabled, non-empty internal and external routes, cleans the sum, and
    /// scales it by the company multiplier, which is 1 when the formula fails.
    /// </summary>
    private void ComputeTradingCompanyIncome(TradingCompany tradingCompany)
    {
        tradingCompany.ResourceIncome.ClearItems();

        for (int tradingRouteIndex = 0; tradingRouteIndex < tradingCompany.TradingRoutes.Count; tradingRouteIndex++)
        {
            // A disabled route keeps its own income but is left out of the company sum.
            if (tradingCompany.TradingRoutes[tradingRouteIndex].IsDisabled == false && tradingCompany.TradingRoutes[tradingRouteIndex].ResourceIncome.Count > 0)
            {
                tradingCompany.ResourceIncome.Add(tradingCompany.TradingRoutes[tradingRouteIndex].ResourceIncome);
            }
        }

        for (int externalTradingRouteIndex = 0; externalTradingRouteIndex < tradingCompany.ExternalTradingRoutes.Count; externalTradingRouteIndex++)
        {
            if (tradingCompany.ExternalTradingRoutes[externalTradingRouteIndex].IsDisabled == false && tradingCompany.ExternalTradingRoutes[externalTradingRouteIndex].ResourceIncome.Count > 0)
            {
                tradingCompany.ResourceIncome.Add(tradingCompany.ExternalTradingRoutes[externalTradingRouteIndex].ResourceIncome);
            }
        }

        // The cleanup runs on the summed income before the multiplier is applied.
        tradingCompany.ResourceIncome.Clean();

        float multiplier = this.GetTradingCompanyIncomeMultiplier(tradingCompany);
        tradingCompany.ResourceIncome.Multiply(multiplier);
    }

    /// <summary>
    /// Builds a structure stamped with the current turn and this empire's index.
    /// SupportingGameEntityGUID is the mothership's GUID when the node holds an exploited system
    /// and the system's GUID otherwise; when this empire has no system there, it stays unset. The
    /// lost, retrieved and mothership handlers match structures on this GUID.
    /// </summary>
    private TradingCompanyStructure CreateTradingCompanyStructure(TradingCompanyStructureType tradingCompanyStructureType, GameEntityGUID tradingCompanyStructureGuid, NodePosition nodePosition, GameEntityGUID starSystemImprovementGUID)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        TradingCompanyStructure component = new TradingCompanyStructure(tradingCompanyStructureType, tradingCompanyStructureGuid, nodePosition, game.Turn, this.empire.Index, starSystemImprovementGUID);

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(this.empire, nodePosition);
        if (colonizedStarSystem != null)
        {
            // Exploited systems are supported by their mothership, so the attach, detach and wreck
            // handlers reach the structure through the mothership's GUID.
            if (colonizedStarSystem is ExploitedStarSystem)
            {
                component.SupportingGameEntityGUID = ((ExploitedStarSystem)colonizedStarSystem).Mothership.GUID;
            }
            else
            {
                component.SupportingGameEntityGUID = colonizedStarSystem.GUID;
            }
        }

        return component;
    }

    /// <summary>
    /// From each trading company create each remaining trading route in TradingCompany.TradingRoutes.
    /// </summary>
    private void CreateNewTradingRoutes()
    {
        // Skips companies that are inactive or already have as many internal routes as there are
        // subsidiaries. Otherwise every subsidiary is tried, and CreateTradingRouteToSubsidiaryIFN
        // ignores those already connected.
        if (this.tradingCompanies.Count == 0)
        {
            return;
        }

        for (int index = 0; index < this.tradingCompanies.Count; index++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[index];
            Game.AssertNotNull(tradingCompany);
            if (tradingCompany.IsDisabled == true || tradingCompany.IsLost == true || tradingCompany.TradingRoutes.Count == this.tradingCompanySubsidiaries.Count)
            {
                continue;
            }

            for (int subsidiaryIndex = 0; subsidiaryIndex < this.tradingCompanySubsidiaries.Count; subsidiaryIndex++)
            {
                TradingCompanyStructure structure = this.tradingCompanySubsidiaries[subsidiaryIndex];
                Game.AssertNotNull(structure);
                this.CreateTradingRouteToSubsidiaryIFN(tradingCompany, structure);
            }
        }
    }

    /// <summary>
    /// Returns the new route, or null when either end is lost or disabled, when a route to that
    /// subsidiary already exists, or when no path is found. A created route is added, the company's
    /// route count property is updated, its length modifier is computed, and a full
    /// UpdateTradingRoutes pass runs.
    /// </summary>
    private TradingRoute CreateTradingRouteToSubsidiaryIFN(TradingCompany tradingCompany, TradingCompanyStructure subsidiary)
    {
        if (subsidiary.IsDisabled == true || subsidiary.IsLost == true)
        {
            return null;
        }
        if (tradingCompany.IsLost == true || tradingCompany.IsDisabled == true)
        {
            return null;
        }

        // Check if trading route already exists.
        TradingRoute tradingRoute = tradingCompany.GetTradingRouteBySubsidiaryGUID(subsidiary.GUID);
        if (tradingRoute != null)
        {
            return null;
        }

        // Create trading route.
        tradingRoute = this.CreateTradingRoute(tradingCompany, subsidiary);
        if (tradingRoute == null)
        {
            return null;
        }
        // Add trading route to trading company.
        tradingCompany.TradingRoutes.Add(tradingRoute);
        tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfTradingRoutes, tradingCompany.TradingRoutes.Count);
        tradingCompany.Refresh(true);
        tradingRoute.UpdateLengthModifier(tradingCompany);
        // The new route's income is computed before this method returns.
        this.UpdateTradingRoutes();

        return tradingRoute;
    }

    /// <summary>
    /// Brings each company's external routes in line with the subsidiaries currently shared with
    /// this empire. Routes to subsidiaries no longer shared are released, and each removal marks
    /// the company dirty. Missing routes are created when the company has fewer external routes
    /// than there are shared subsidiaries. The external route count property is rewritten for every
    /// company.
    /// </summary>
    private void CreateAndDestroyExternalRoutes()
    {
        if (this.TradingCompanies.Count == 0)
        {
            return;
        }

        // Computed once and used for every company.
        List<TradingCompanyStructure> allowedSubsidiaries = this.GetAvailableExternalSubsidiaries();

        // Iterate over trading companies.
        for (int index = 0; index < this.tradingCompanies.Count; index++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[index];
            Game.AssertNotNull(tradingCompany);

            // First remove the routes that are not allowed anymore.
            for (int tradingRouteIndex = tradingCompany.ExternalTradingRoutes.Count - 1; tradingRouteIndex >= 0; tradingRouteIndex--)
            {
                // Walks backwards because each removal shifts the later entries.
                if (!allowedSubsidiaries.Contains(tradingCompany.ExternalTradingRoutes[tradingRouteIndex].TradingCompanySubsidiaryStructure))
                {
                    tradingCompany.ExternalTradingRoutes[tradingRouteIndex].MarkPathAsDirty();
                    tradingCompany.ExternalTradingRoutes[tradingRouteIndex].Release();
                    tradingCompany.ExternalTradingRoutes.RemoveAt(tradingRouteIndex);
                    // Makes the company's total be recomputed without the removed route.
                    tradingCompany.IncomeDirty = true;
                }
            }

            // Then if there are missing routes, create them.
            if (tradingCompany.ExternalTradingRoutes.Count < allowedSubsidiaries.Count)
            {
                // Example: two shared subsidiaries and one existing route. Both are tried, and
                // CreateExternalTradingRouteToSubsidiaryIFN skips the one already connected.
                for (int allowedSubsidiaryIndex = 0; allowedSubsidiaryIndex < allowedSubsidiaries.Count; allowedSubsidiaryIndex++)
                {
                    if (allowedSubsidiaries[allowedSubsidiaryIndex].IsLost == true || allowedSubsidiaries[allowedSubsidiaryIndex].IsDisabled == true)
                    {
                        continue;
                    }
                    this.CreateExternalTradingRouteToSubsidiaryIFN(tradingCompany, allowedSubsidiaries[allowedSubsidiaryIndex]);
                }
            }

            tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, tradingCompany.ExternalTradingRoutes.Count);
            tradingCompany.Refresh(true);
        }
    }

    /// <summary>
    /// Applies the same rules as CreateTradingRouteToSubsidiaryIFN, but the route goes into
    /// ExternalTradingRoutes and updates the external route count.
    /// </summary>
    private TradingRoute CreateExternalTradingRouteToSubsidiaryIFN(TradingCompany tradingCompany, TradingCompanyStructure subsidiary)
    {
        if (subsidiary.IsDisabled == true || subsidiary.IsLost == true)
        {
            return null;
        }
        if (tradingCompany.IsLost == true || tradingCompany.IsDisabled == true)
        {
            return null;
        }

        // Check if external trading route already exists.
        TradingRoute tradingRoute = tradingCompany.GetTradingRouteBySubsidiaryGUID(subsidiary.GUID);
        if (tradingRoute != null)
        {
            return null;
        }

        // Create trading route.
        tradingRoute = this.CreateTradingRoute(tradingCompany, subsidiary);
        if (tradingRoute == null)
        {
            return null;
        }
        // Add trading route to trading company.
        tradingCompany.ExternalTradingRoutes.Add(tradingRoute);
        tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, tradingCompany.ExternalTradingRoutes.Count);
        tradingCompany.Refresh(true);
        tradingRoute.UpdateLengthModifier(tradingCompany);
        this.UpdateTradingRoutes();

        return tradingRoute;
    }

    /// <summary>
    /// Finds a trade-route path from the company's headquarters to the subsidiary using this
    /// empire's warp and wormhole speeds; no path means no route. Every node on the path is raised
    /// to at least visibility layer 1 for this empire, and the area around it is revealed.
    /// </summary>
    private TradingRoute CreateTradingRoute(TradingCompany tradingCompany, TradingCompanyStructure subsidiary)
    {
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);
        PathfindingRequestSettings settings = new PathfindingRequestSettings(PathfindingFlags.TradeRoutes);
        var spaceEmpire = this.empire;
        var data = new PathfindingData(spaceEmpire.BaseWarpSpeed, 0f, spaceEmpire.BaseWormholeSpeed, 0f, spaceEmpire.Index);
        GalaxyPath galaxyPath = pathfindingService.FindPath(data, tradingCompany.HeadquartersNodePosition, subsidiary.NodePosition, settings);

        if (galaxyPath == null)
        {
            return null;
        }
        // Load binds the route to the company before its path is marked dirty.
        TradingRoute tradingRoute = new TradingRoute(galaxyPath.PathPositions, tradingCompany.Headquarters.GUID, subsidiary.GUID);
        tradingRoute.Load(tradingCompany);
        tradingRoute.MarkPathAsDirty();

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
        Game.AssertNotNull(visibilityService);
        for (int index = 0; index < tradingRoute.Path.Length; index++)
        {
            GameNode gameNode = positioningService.GetGameNode(tradingRoute.Path[index]);
            Game.AssertNotNull(gameNode);
            if ((byte)gameNode.Visibility.GetLayer(this.empire) < 1)
            {
                gameNode.Visibility.SetLayer(this.empire, (EntityVisibility.Layer)1, false);
            }
            visibilityService.RevealAround(gameNode.GalaxyPosition, 3f, this.empire);
        }

        return tradingRoute;
    }

    /// <summary>
    /// Writes the headquarters and subsidiary list sizes to the empire properties that the creation
    /// preprocessors compare with their maximums.
    /// </summary>
    private void UpdateStructuresCount()
    {
        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters, tradingCompanyHeadquarters.Count);
        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries, tradingCompanySubsidiaries.Count);
        this.empire.Refresh(false);
    }

    /// <summary>
    /// Tears down a structure. It raises the destroyed event and unregisters the structure. For a
    /// headquarters, it also unregisters, disposes and removes the company and sets
    /// SimulationDirty; for a subsidiary, it drops the routes. Listeners then get a removal event,
    /// the structure is released, and its improvement is removed from the supporting system or
    /// mothership. Callers walking the structure lists iterate backwards, because the structure
    /// leaves its list here.
    /// </summary>
    private void DestroyTradingCompanyStructure(TradingCompanyStructure structure)
    {
        // Inform listeners.
        if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
        {
            this.EventService.Notify(new EventTradingHeadquarterDestroyed(structure));
        }
        else
        {
            this.EventService.Notify(new EventTradingSubsidiaryDestroyed(structure));
        }

        // Unregister structure from repository.
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive && this.GameEntityRepositoryService.Target != null);
        this.GameEntityRepositoryService.Target.Unregister(structure);

        if (structure.TradingCompanyStructureType == TradingCompanyStructureType.Headquarters)
        {
            this.tradingCompanyHeadquarters.Remove(structure);
            // The search runs over companies and matches their Headquarters GUID, so removing the
            // structure from the headquarters list just before does not hide the company.
            TradingCompany tradingCompany = this.GetTradingCompanyByHeadquartersGUID(structure.GUID);
            Game.AssertNotNull(tradingCompany);

            foreach (var tradingRoute in tradingCompany.EnumerableTradingRoutes)
            {
                tradingRoute.MarkPathAsDirty();
            }

            Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive && this.GameEntityRepositoryService.Target != null);
            this.GameEntityRepositoryService.Target.Unregister(tradingCompany);

            Game.Assert(this.TradingCompanyRepositoryService != null && this.TradingCompanyRepositoryService.IsAlive && this.TradingCompanyRepositoryService.Target != null);
            this.TradingCompanyRepositoryService.Target.Unregister(tradingCompany);

            this.tradingCompanies.Remove(tradingCompany);

            this.simulationObjectWrapper.RemoveChild(tradingCompany);
            tradingCompany.Dispose();

            // UpdateStructuresCount at the end rewrites this property from the headquarters list.
            this.empire.SetPropertyBaseValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters, this.tradingCompanies.Count);
            this.empire.Refresh(true);
            this.OnTradingCompanyDestroyed(new TradingCompanyDestroyedEventArgs(tradingCompany));
            this.OnTradingCompanyCollectionChange(new TradingCompanyCollectionChangeEventArgs(TradingCompanyCollectionChangeAction.Remove, tradingCompany));
            // Makes the next UpdateTradingRoutes rebuild the empire totals without the destroyed
            // company.
            this.SimulationDirty = true;
        }
        else
        {
            this.tradingCompanySubsidiaries.Remove(structure);
            structure.DestroyTradingRoutes();
        }
        this.OnTradingCompanyStructureCollectionChanged(new TradingCompanyStructureCollectionChangedEventArgs(null, structure, System.ComponentModel.CollectionChangeAction.Remove));
        structure.Release();

        // The star system improvement is removed from the supporting star system
        IGameEntity supportingEntity = structure.GetSupportingEntity();
        if (supportingEntity is ColonizedStarSystem)
        {
            ColonizedStarSystem supportingStarSystem = (ColonizedStarSystem)supportingEntity;
            StarSystemImprovement starSystemImprovement = supportingStarSystem.GetStarSystemImprovementByGUID(structure.ImprovementGUID);
            if (starSystemImprovement != null)
            {
                supportingStarSystem.RemoveStarSystemImprovement(starSystemImprovement, true);
            }
        }
        else if (supportingEntity is Mothership)
        {
            Mothership supportingMothership = (Mothership)supportingEntity;

            // Here the star system improvement can either be attached to the mothership or to the exploited star system
            if(supportingMothership.IsAttached)
            {
                ColonizedStarSystem supportingStarSystem = supportingMothership.ExploitedStarSystem;
                StarSystemImprovement starSystemImprovement = supportingStarSystem.GetStarSystemImprovementByGUID(structure.ImprovementGUID);
                if (starSystemImprovement != null)
                {
                    supportingStarSystem.RemoveStarSystemImprovement(starSystemImprovement, true);
                }
            }
            else
            {
                // In this case the improvement is still attached to the mothership
                supportingMothership.RemoveSystemImprovementByGUID(structure.ImprovementGUID);
            }
        }
        // Counts are rewritten after every destruction, for both structure types.
        this.UpdateStructuresCount();
    }

    /// <summary>
    /// Returns false when the route is already in the requested state. Since IsDisabled is the
    /// opposite of enabled, equal values mean a change: IsDisabled true with enable true turns the
    /// route on, while IsDisabled false with enable true returns false and changes nothing.
    /// </summary>
    private bool EnableTradingRoute(TradingRoute tradingRoute, bool enable)
    {
        if (tradingRoute.IsDisabled != enable)
        {
            return false;
        }
        tradingRoute.IsDisabled = !enable;
        tradingRoute.MarkPathAsDirty();
        return true;
    }

    /// <summary>
    /// Central income update. Dirty structures are recomputed first because routes consult the
    /// nodes whose structure income changed; then come the routes of each company, then the company
    /// totals. If any company changed, or SimulationDirty is set, the empire and company simulation
    /// properties are rebuilt from all companies, touched path nodes are notified, and listeners
    /// are told. Both global dirty flags are cleared at the end.
    /// </summary>
    private void UpdateTradingRoutes()
    {
        // Both scratch lists start empty, so they reflect only this pass.
        this.nodesOnWhichAStructureIncomeUpdated.Clear();
        this.nodesOnWhichARouteIncomeUpdated.Clear();

        this.UpdateTradingCompanyStructures(ref this.tradingCompanyHeadquarters);
        this.UpdateTradingCompanyStructures(ref this.tradingCompanySubsidiaries);

        bool tradingCompanyDirty = false;

        for (int index = 0; index < this.TradingCompanies.Count; index++)
        {
            TradingCompany tradingCompany = this.TradingCompanies[index];
            Game.AssertNotNull(tradingCompany);
            // A disabled or lost company that still holds income has it cleared and is skipped;
            // one already without income continues through the route update below.
            if (tradingCompany.IsDisabled || tradingCompany.IsLost)
            {
                if (tradingCompany.ResourceIncome.Count > 0)
                {
                    tradingCompany.ResourceIncome.ClearItems();
                    continue;
                }
            }

            // Internal and external routes are both updated even when the first call already
            // reported a change.
            tradingCompany.IncomeDirty |= UpdateTradingCompanyRoutes(tradingCompany.TradingRoutes);
            tradingCompany.IncomeDirty |= UpdateTradingCompanyRoutes(tradingCompany.ExternalTradingRoutes);

            if (tradingCompany.IncomeDirty == true)
            {
                tradingCompanyDirty = true;
                ComputeTradingCompanyIncome(tradingCompany);
            }
            // Cleared after use, so only new changes mark the company again.
            tradingCompany.IncomeDirty = false;
        }

        if (tradingCompanyDirty || this.SimulationDirty)
        {
            // Totals are rebuilt from scratch: zero everything, add every company's income to the
            // empire properties, then to the company properties.
            this.ClearEmpireTradingCompaniesSimulation();
            this.UpdateEmpireTradingCompaniesSimulation();
            this.UpdateTradingCompaniesSimulation();

            Game.AssertNotNull(this.PositioningService);
            Game.Assert(this.PositioningService.Target != null && this.PositioningService.IsAlive);
            // Only nodes on routes whose income was recomputed in this pass are refreshed.
            for (int index = 0; index < this.nodesOnWhichARouteIncomeUpdated.Count; index++)
            {
                GameNode gameNode = this.PositioningService.Target.GetGameNode(this.nodesOnWhichARouteIncomeUpdated[index]);
                Game.AssertNotNull(gameNode);
                gameNode.OnTradingRoutesIncomeRefreshed();
            }

            this.Empire.Refresh(false);

            // Notify listeners.
            this.OnTradingCompaniesIncomeUpdated();
        }

        // Cleared even when nothing was rewritten, so a blockade flag set through diplomacy is
        // consumed by exactly one pass.
        this.AllRoutesBlockadeDirty = false;
        this.SimulationDirty = false;
    }

    /// <summary>
    /// Keeps the node in nodesBlockaded while it is guarded and crossed by one of this empire's
    /// routes, and drops it once it is unguarded. In both cases every route through the node is
    /// flagged blockade-dirty for the next UpdateTradingRoutes.
    /// </summary>
    private void UpdateBlockadeOnNode(GameNode gameNode)
    {
        if (this.tradingCompanies == null || this.tradingCompanies.Count == 0)
        {
            return;
        }
        if (gameNode.IsGuarded == true)
        {
            // A guarded node is added only when one of this empire's routes, active or not,
            // crosses it.
            if (!this.nodesBlockaded.Contains(gameNode.NodePosition) && this.HasTradingRoutesPassingThroughNode(gameNode.NodePosition))
            {
                nodesBlockaded.Add(gameNode.NodePosition);
            }
        }
        else
        {
            if (this.nodesBlockaded.Contains(gameNode.NodePosition))
            {
                nodesBlockaded.Remove(gameNode.NodePosition);
            }
        }

        foreach (var tradingRoute in this.GetTradingRoutesPassingThroughNode(gameNode.NodePosition))
        {
            for (int index = 0; index < tradingRoute.Path.Length; index++)
            {
                if (tradingRoute.Path[index] == gameNode.NodePosition)
                {
                    tradingRoute.BlockadeDirty = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A hard blockade disables the route, and its end enables the route again. EnableTradingRoute
    /// ignores requests that match the current state.
    /// </summary>
    private void UpdateBlockade(TradingRoute tradingRoute)
    {
        tradingRoute.UpdateBlockade(this.empire);
        bool enable = !tradingRoute.Blockade.IsBeingHardBlockaded;
        this.EnableTradingRoute(tradingRoute, enable);
    }

    /// <summary>
    /// Zeroes the empire's TradingRouteIncome_ property and each company's property for every
    /// resource, before UpdateEmpireTradingCompaniesSimulation adds the current incomes back.
    /// </summary>
    private void ClearEmpireTradingCompaniesSimulation()
    {
        for (int resourceIndex = 0; resourceIndex < DepartmentOfCommerce.TradingRouteIncomeResources.Length; resourceIndex++)
        {
            var tradingRouteIncome = "TradingRouteIncome_" + DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex];
            this.empire.SetPropertyBaseValue(tradingRouteIncome, 0.0f);
        }

        this.empire.Refresh(true);

        for (int tradingCompanyIndex = 0; tradingCompanyIndex < this.tradingCompanies.Count; tradingCompanyIndex++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[tradingCompanyIndex];
            for (int resourceIndex = 0; resourceIndex < DepartmentOfCommerce.TradingRouteIncomeResources.Length; resourceIndex++)
            {
                StaticString resource = DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex];
                tradingCompany.SetPropertyBaseValue(resource, 0f);
            }
            tradingCompany.Refresh(true);
        }
    }

    /// <summary>
    /// Adds each company's income items to the empire's TradingRouteIncome_ properties. Two
    /// companies earning 5 and 3 of the same resource leave 8 after the clear.
    /// </summary>
    private void UpdateEmpireTradingCompaniesSimulation()
    {
        for (int tradingCompanyIndex = 0; tradingCompanyIndex < this.tradingCompanies.Count; tradingCompanyIndex++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[tradingCompanyIndex];
            for (int incomeItemIndex = 0; incomeItemIndex < tradingCompany.ResourceIncome.Items.Count; incomeItemIndex++)
            {
                ResourceIncomeItem incomeItem = tradingCompany.ResourceIncome.Items[incomeItemIndex];
                var amount = incomeItem.Amount;
                var empirePropertyName = "TradingRouteIncome_" + incomeItem.ResourceDefinitionName;
                // Reads the base value, not the computed value, so successive additions during one
                // rebuild accumulate on the zeroed base.
                var baseValue = this.empire.SimulationObject.GetProperty(empirePropertyName).BaseValue;
                baseValue += amount;
                this.empire.SetPropertyBaseValue(empirePropertyName, baseValue);
            }
        }

        this.empire.Refresh(false);
    }

    /// <summary>
    /// Adds positive income items to the company's own resource properties, skipping resources the
    /// company has no property for.
    /// </summary>
    private void UpdateTradingCompaniesSimulation()
    {
        for (int tradingCompanyIndex = 0; tradingCompanyIndex < this.tradingCompanies.Count; tradingCompanyIndex++)
        {
            TradingCompany tradingCompany = this.tradingCompanies[tradingCompanyIndex];
            if (tradingCompany.ResourceIncome.Count == 0)
            {
                continue;
            }

            for (int incomeItemIndex = 0; incomeItemIndex < tradingCompany.ResourceIncome.Items.Count; incomeItemIndex++)
            {
                var incomeItem = tradingCompany.ResourceIncome.Items[incomeItemIndex];
                float amount = incomeItem.Amount;

                if (amount > 0)
                {
                    StaticString propertyName = incomeItem.ResourceDefinitionName;
                    if (!tradingCompany.HasProperty(propertyName))
                    {
                        continue;
                    }
                    float baseValue = tradingCompany.SimulationObject.GetProperty(propertyName).BaseValue;
                    baseValue += amount;
                    tradingCompany.SetPropertyBaseValue(propertyName, baseValue);
                }
            }
            tradingCompany.Refresh(true);
        }
    }

    /// <summary>
    /// Evaluates the multiplier formula with the company bound as TradingCompany. Any exception is
    /// logged, and 1 is used, which leaves the income unscaled.
    /// </summary>
    private float GetTradingCompanyIncomeMultiplier(TradingCompany tradingCompany)
    {
        lock (this.interpreterContext)
        {
            this.interpreterContext.Clear();
            this.interpreterContext.Register(new StaticString("TradingCompany"), tradingCompany.SimulationObject);
            try
            {
                return (float)Interpreter.Execute(this.TradingCompanyIncomeMultiplierTokens, this.interpreterContext);
            }
            catch (Exception e)
            {
                Game.LogException(e);
                return 1f;
            }
        }
    }

    /// <summary>
    /// Flags headquarters and subsidiaries near the changed system as income-dirty. Destroyed
    /// systems and systems without a node are ignored. IsNear receives the wormhole flag, as does
    /// the neighbour search in ComputeTradingCompanyStructureIncome.
    /// </summary>
    private void ColonizedStarSystem_TradeRouteSystemBaseIncomeChanged(ColonizedStarSystem colonizedStarSystem)
    {
        Game.AssertNotNull(colonizedStarSystem);
        if (colonizedStarSystem.Destroyed == true || colonizedStarSystem.Node == null)
        {
            return;
        }

        // A system this empire has not explored leaves its structures untouched.
        if (colonizedStarSystem.Node.Exploration.GetState(this.empire) < EntityExploration.State.Explored)
        {
            // Can't see the system, it means its not relevant.
            return;
        }

        for (int headquarterIndex = 0; headquarterIndex < this.tradingCompanyHeadquarters.Count; headquarterIndex++)
        {
            if (colonizedStarSystem.Node.IsNear(this.tradingCompanyHeadquarters[headquarterIndex].NodePosition, this.empireHasWormholeTechnology))
            {
                this.tradingCompanyHeadquarters[headquarterIndex].IncomeDirty = true;
            }
        }

        for (int subsidiaryIndex = 0; subsidiaryIndex < this.tradingCompanySubsidiaries.Count; subsidiaryIndex++)
        {
            if (colonizedStarSystem.Node.IsNear(this.tradingCompanySubsidiaries[subsidiaryIndex].NodePosition, this.empireHasWormholeTechnology))
            {
                this.tradingCompanySubsidiaries[subsidiaryIndex].IncomeDirty = true;
            }
        }
    }
    #endregion

    #region Trading Features

    /// <summary>
    /// Gets whether the empire has marketplace access.
    /// </summary>
    public bool HasAccessToMarketplace
    {
        get
        {
            return this.privateHasAccessToMarketplace;
        }
        private set
        {
            // The event is raised only on an actual change.
            if (this.privateHasAccessToMarketplace != value)
            {
                this.privateHasAccessToMarketplace = value;
                this.OnMarketplaceAvailabilityChanged();
            }
        }
    }

    public SimulationObjectWrapper SimulationObjectWrapper
    {
        get { return this.simulationObjectWrapper; }
    }

    /// <summary>
    /// Trigger when the empire has (or loose) access to the marketplace.
    /// </summary>
    public event EventHandler<EventArgs> MarketplaceFeatureAvailabilityChanged;

    /// <summary>
    /// Gets whether the empire has access to trading companies.
    /// </summary>
    public bool HasAccessToTradingCompanies
    {
        get
        {
            return this.privateHasAccessToTradingCompanies;
        }
        private set
        {
            if (this.privateHasAccessToTradingCompanies != value)
            {
                this.privateHasAccessToTradingCompanies = value;
                this.OnTradingCompaniesAvailabilityChanged();
            }
        }
    }

    public int NumberOfTradingCompanyHeadquarters
    {
        // The counts are float properties truncated to int.
        get { return (int)this.Empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters); }
    }

    public int AvailableNumberOfTradingCompanyHeadquarters
    {
        get { return (int)this.Empire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters); }
    }

    public int MaximumNumberOfTradingCompanyHeadquarters
    {
        get { return (int)this.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters); }
    }

    public int NumberOfTradingCompanySubsidiaries
    {
        get { return (int)this.Empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries); }
    }

    public int MaximumNumberOfTradingCompanySubsidiaries
    {
        get { return (int)this.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries); }
    }

    /// <summary>
    /// Trigger when the empire has (or loose) access to trading companies.
    /// </summary>
    public event EventHandler<EventArgs> TradingFeatureAvailabilityChanged;

    /// <summary>
    /// Weak references resolved in OnLoad and set to null in OnRelease.
    /// </summary>
    protected Cyrotor.WeakReference<IGameEntityRepositoryService> GameEntityRepositoryService { get; private set; }

    protected Cyrotor.WeakReference<ITradingCompanyRepositoryService> TradingCompanyRepositoryService { get; private set; }

    private Cyrotor.WeakReference<ITradingManagementService> TradingManagementService { get; set; }

    private Cyrotor.WeakReference<IPositioningService> PositioningService { get; set; }

    /// <summary>
    /// True when this empire has a colonized system at the node that is neither lost nor destroyed
    /// and holds an improvement with the given definition name.
    /// </summary>
    public bool IsSuitableTradingCompanyStructurePlacement(NodePosition nodePosition, StaticString requiredImprovementName)
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(this.empire, nodePosition);
        if (colonizedStarSystem == null || colonizedStarSystem.State == StarSystemState.Lost || colonizedStarSystem.Destroyed == true)
        {
            return false;
        }

        Game.AssertNotNull(colonizedStarSystem.StarSystemImprovements);
        for (int i = 0; i < colonizedStarSystem.StarSystemImprovements.Count; i++)
        {
            if (colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.Name == requiredImprovementName)
            {
                return true;
            }
        }

        return false;
    }

    protected virtual void OnMarketplaceAvailabilityChanged()
    {
        if (this.MarketplaceFeatureAvailabilityChanged != null)
        {
            this.MarketplaceFeatureAvailabilityChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Besides raising the event, the first gain of access grants one more available headquarters
    /// slot if that stays within the maximum. The flag makes this a one-time grant for the
    /// department.
    /// </summary>
    protected virtual void OnTradingCompaniesAvailabilityChanged()
    {
        if (this.TradingFeatureAvailabilityChanged != null)
        {
            this.TradingFeatureAvailabilityChanged(this, new EventArgs());
        }

        // here it is guaranteed that we don't go beyond MaximumNumberOfTradingCompanyHeadquarters
        if (this.HasAccessToTradingCompanies == true && this.tradingCompanyHeadquartersRewarded == false)
        {
            this.tradingCompanyHeadquartersRewarded = true;

            var maximum = this.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
            var availableHQ = this.Empire.GetPropertyValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters);

            // With a maximum of 3 and 2 available, a third slot is granted. With 3 already
            // available nothing is granted, yet the grant is still recorded as done.
            if (availableHQ + 1 <= maximum)
            {
                availableHQ++;
                this.Empire.SetPropertyBaseValue(SimulationProperties.Empire.AvailableNumberOfTradingCompanyHeadquarters, availableHQ);

                this.Empire.Refresh(true);
            }
        }
    }

    #endregion


    #region IGameStateUpdatable<GameClientState_Turn_Main> Members

    /// <summary>
    /// Both client turn states run the same income update each time they update this department.
    /// </summary>
    void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
    {
        UpdateTradingRoutes();
    }

    #endregion

    #region IGameStateUpdatable<GameClientState_Turn_Finished> Members

    void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        UpdateTradingRoutes();
    }

    /// <summary>
    /// Runs in the server's turn-ended state, posts one creation order per queued node, and then
    /// empties both queues. The orders then pass through the creation preprocessors, which reject
    /// nodes that no longer qualify.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_SendCommercePendingOrders(string context, string name)
    {
        for(int i = 0; i < this.pendingTradingCompanyLocations.Count; i++)
        {
            OrderCreateTradingCompany order = new OrderCreateTradingCompany(this.Empire.Index, this.pendingTradingCompanyLocations[i]);
            this.empire.PlayerControllers.Server.PostOrder(order);
        }
        this.pendingTradingCompanyLocations.Clear();

        for (int i = 0; i < this.pendingTradingCompanySubsidiaryLocations.Count; i++)
        {
            OrderCreateTradingCompanySubsidiary order = new OrderCreateTradingCompanySubsidiary(this.Empire.Index, this.pendingTradingCompanySubsidiaryLocations[i]);
            this.empire.PlayerControllers.Server.PostOrder(order);
        }
        this.pendingTradingCompanySubsidiaryLocations.Clear();

        yield break;
    }

    /// <summary>
    /// Any change to another empire's structure list brings this empire's external routes back in
    /// line.
    /// </summary>
    private void OtherDepartmentOfCommerce_TradingCompanyStructureCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        CreateAndDestroyExternalRoutes();
    }
    #endregion
}
