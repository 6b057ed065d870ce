/*
 * Part of the interior agency that tears down its subscriptions and cached state when released,
 * runs per-frame server and client refresh passes over colonized star systems, decides whether the
 * local player may end the turn, and reacts to turn-phase steps and to finished constructions.
 * ServerUpdate and ClientUpdate act on dirty flags stored on each system and clear each flag once
 * they have acted on it. The turn-step iterators do all their work on the first MoveNext and then
 * yield break. The construction handlers look up the construction's context GUID in the game
 * entity repository and, apart from asserts and that lookup, do nothing unless the action is
 * Completed. The decolonize handler stores system GUIDs in pendingDecolonizations, and
 * GameServerState_Turn_Ended_SendInteriorPendingOrders later turns them into orders and empties
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    /// <summary>
    /// Undoes what the agency holds: it drops service references, disposes the time bubbles, the
    /// uniques child and the populations, and detaches every handler hooked to industry, foreign
    /// affairs, science, the home node and the end-turn service. Each handler is removed by
    /// building a new delegate over the same method and target, which C# delegate equality treats
    /// as equal to the one that was added.
    /// </summary>
    protected override void OnRelease()
    {
        // The base release runs before any field is cleared.
        base.OnRelease();
        this.eventService = null;
        this.majorEmpires = null;
        // Each time bubble is released, then disposed, then its slot is nulled, and only after the
        // loop is the list emptied.
        for (int i = 0; i < this.timeBubbles.Count; i++)
        {
            this.timeBubbles[i].Release();
            this.timeBubbles[i].Dispose();
            this.timeBubbles[i] = null;
        }
        this.timeBubbles.Clear();
        if (this.uniques != null)
        {
            // The uniques object is detached from the empire only while an empire is still set,
            // but it is disposed and nulled in either case.
            if (base.Empire != null)
            {
                Empire.RemoveChild(this.uniques);
            }
            this.uniques.Dispose();
            this.uniques = null;
        }
        // The home node handler is only detached for minor empires, the only case in which this
        // file expects it to be attached.
        if (this.HomeSystemNode != null && this.empire != null && this.empire is MinorEmpire)
        {
            this.HomeSystemNode.SystemWhichInfluencesChanged -= new EventHandler<SystemWhichInfluencesChangeEventArgs>(this.MinorHomeSystemNode_SystemWhichInfluencesChanged);
        }
        if (this.departmentOfIndustry != null)
        {
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<AnomalyReductionDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_AnomalyReductionConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetColonizationConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetCuriosityExpeditionConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetImprovementConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetTerraformationConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<Recipe>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_RecipeConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemDecolonizeImprovementConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
            // Headquarters and subsidiary improvements share the generic star system improvement
            // handler, so the same method must be removed once for each of these element types.
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemPopulationTransformImprovementConstructionChange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange));
            this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemTimeBubbleImprovementConstructionChange));
        }
        if (this.departmentOfForeignAffairs != null)
        {
            this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= new EventHandler<DiplomaticAbilityChangeEventArgs>(this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged);
            this.departmentOfForeignAffairs = null;
        }
        if (this.departmentOfScience != null)
        {
            this.departmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
            this.departmentOfScience = null;
        }
        foreach (Population population in this.populationsByAffinity.Values)
        {
            population.Dispose();
        }
        this.populationsByAffinity.Clear();
        this.gameEntityRepository = null;
        this.colonizedStarSystemRepository = null;
        this.positioningService = null;
        this.gameService = null;
        this.starSystems.Clear();
        this.nodeExplorationStates = null;
        this.nodeExplorationStatesProgress = null;
        // The validator is only unregistered while the end-turn service still reports IsAlive;
        // otherwise the field is left as it is.
        if (this.endTurnService != null && this.endTurnService.IsAlive)
        {
            this.endTurnService.Target.UnregisterValidator(new Func<bool, bool>(this.EndTurnValidator));
            this.endTurnService = null;
        }
        if (this.interpreterContext != null)
        {
            this.interpreterContext.Clear();
            this.interpreterContext = null;
        }
        // These three interpreter contexts are static, so clearing them here affects every
        // instance of this class; they are emptied but not set to null.
        if (DepartmentOfTheInterior.influenceConversionGainInterpreterContext != null)
        {
            DepartmentOfTheInterior.influenceConversionGainInterpreterContext.Clear();
        }
        if (DepartmentOfTheInterior.growthInterpreterContext != null)
        {
            DepartmentOfTheInterior.growthInterpreterContext.Clear();
        }
        if (DepartmentOfTheInterior.planetScoreInterpreterContext != null)
        {
            DepartmentOfTheInterior.planetScoreInterpreterContext.Clear();
        }
    }

    /// <summary>
    /// Starts sieges on systems whose siege state is dirty, first for this empire's own systems and
    /// then for other empires' systems that this empire influences.
    /// </summary>
    private void ServerUpdate()
    {
        // The global flag is read once, so that a single request marks every system in both passes
        // as due for a siege check.
        bool allSystemsSiegeDirty = this.AllSystemsSiegeDirty;
        for (int i = 0; i < this.starSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.starSystems[i];
            if (allSystemsSiegeDirty || colonizedStarSystem.SiegeDirty)
            {
                // The per-system flag is cleared before the siege call, so each dirty system is
                // handled once per update.
                colonizedStarSystem.SiegeDirty = false;
                colonizedStarSystem.ServerStartSiegeIFN();
            }
        }

        // The second pass walks every colonized system in the repository, grouped by node
        // position, to find systems owned by other empires.
        if (this.colonizedStarSystemRepository.Target != null)
        {
            MultiMap<NodePosition, ColonizedStarSystem> unsafe_ColonizedStarSystems = this.colonizedStarSystemRepository.Target.Unsafe_ColonizedStarSystems;
            foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> nodeEntry in unsafe_ColonizedStarSystems)
            {
                for (int j = 0; j < nodeEntry.Value.Count; j++)
                {
                    ColonizedStarSystem candidateSystem = nodeEntry.Value[j];
                    if (allSystemsSiegeDirty || candidateSystem.SiegeDirty)
                    {
                        // Only foreign systems whose influencing system belongs to this empire
                        // qualify. For example, a dirty system of another empire that is
                        // influenced by one of ours is processed here, while our own systems were
                        // already handled by the first loop.
                        if (candidateSystem.Empire != this.Empire && candidateSystem.SystemWhichInfluences != null && candidateSystem.SystemWhichInfluences.Empire == this.Empire)
                        {
                            candidateSystem.SiegeDirty = false;
                            candidateSystem.ServerStartSiegeIFN();
                        }
                    }
                }
            }
        }
        // The global flag is reset only after both passes, so the second pass still sees the
        // request.
        this.AllSystemsSiegeDirty = false;
    }
    
    /// <summary>
    /// On the client, recomputes intermediate trading route income and leech values for systems
    /// flagged dirty, then runs the migration update.
    /// </summary>
    private void ClientUpdate()
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (colonizedStarSystem.IntermediateTradingRouteIncomeDirty)
            {
                // Each flag is cleared only after its recomputation has run, so a system is
                // recomputed once per dirty mark.
                DepartmentOfCommerce.UpdateIntermediateTradingRoutesIncome(colonizedStarSystem);
                colonizedStarSystem.IntermediateTradingRouteIncomeDirty = false;
            }
            if (colonizedStarSystem.LeechDirty)
            {
                TransferResourcesFleetAction.UpdateLeechValues(colonizedStarSystem);
                colonizedStarSystem.LeechDirty = false;
            }
        }
        this.ClientUpdateMigration();
    }

    /// <summary>
    /// Returns false to block the end of the turn. The check applies only to the empire of the
    /// active player controller and only when the end is not forced; in every other case it returns
    /// true.
    /// </summary>
    private bool EndTurnValidator(bool force)
    {
        bool canEndTurn = true;
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        global::Game.Assert(playerControllerRepositoryService != null);
        if (playerControllerRepositoryService.ActivePlayerController.Empire == base.Empire && !force)
        {
            for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
                if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.OutpostMigrationSource == null)
                {
                    // Outposts with no migration source are only checked when
                    // TurnsSpentWithoutAColony is a multiple of 5, that is at 0, 5, 10 and so on.
                    // At 3 turns there is no check, while at 5 an outpost that can be fed blocks
                    // the turn.
                    if (colonizedStarSystem.TurnsSpentWithoutAColony % 5 == 0)
                    {
                        bool hasMigrationProvider = false;
                        for (int j = 0; j < this.ColonizedStarSystems.Count; j++)
                        {
                            ColonizedStarSystem sourceSystem = this.ColonizedStarSystems[j];
                            // The inner search stops at the first own system that can emigrate to
                            // this outpost; the notification and the block happen only when such a
                            // system exists.
                            if (sourceSystem.CanEmigrateToOutpost(colonizedStarSystem, null))
                            {
                                hasMigrationProvider = true;
                                break;
                            }
                        }
                        if (hasMigrationProvider)
                        {
                            this.eventService.Target.Notify(new EventOutpostHasNoMigrationProvider(this.empire, colonizedStarSystem));
                            canEndTurn = false;
                        }
                    }
                }
            }
            // The &= operator always evaluates its right side, so the unused time bubble
            // notification still runs even when an outpost has already blocked the turn; any
            // earlier false result is kept.
            canEndTurn &= !this.NotifyUnusedTimeBubble();
        }
        return canEndTurn;
    }

    /// <summary>
    /// Asks every own colonized system to discover its curiosities automatically at the end of the
    /// client turn.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_AutoDiscoverCuriosities(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            colonizedStarSystem.AutoDiscoverCuriosities();
        }
        yield break;
    }

    /// <summary>
    /// Updates ownership for every system returned by AllColonizedStarSystems, not only for
    /// ColonizedStarSystems, passing false each time.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateOwnership(string context, string name)
    {
        foreach (ColonizedStarSystem colonizedStarSystem in this.AllColonizedStarSystems)
        {
            colonizedStarSystem.UpdateOwnership(false);
        }
        yield break;
    }

    private IEnumerator GameClientState_Turn_End_ComputeLostSystemsDecay(string context, string name)
    {
        // The loop walks backward, so if removing a system also drops it from starSystemsLost, the
        // indices still to be visited stay valid.
        for (int i = this.starSystemsLost.Count - 1; i >= 0; i--)
        {
            ColonizedStarSystem colonizedStarSystem = this.starSystemsLost[i];
            // A lost system is removed only when ClientComputeDecay returns true. Before the
            // removal, any trading company structures at its node are destroyed when the commerce
            // agency exists.
            if (colonizedStarSystem.ClientComputeDecay())
            {
                DepartmentOfCommerce departmentOfCommerce = this.empire.GetAgency<DepartmentOfCommerce>();
                if (departmentOfCommerce != null)
                {
                    departmentOfCommerce.DestroyTradingCompanyStructuresAtNodePosition(colonizedStarSystem.NodePosition);
                }
                this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
            }
        }
        yield break;
    }

    /// <summary>
    /// For a minor empire, counts the distinct major and minor empires that own colonized systems
    /// anywhere in the constellation of its home system and stores both counts on the empire. This
    /// empire is counted among the minor empires if its own systems are found in the repository.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateNeighbourEmpiresCount(string context, string name)
    {
        global::Game.Assert(this.empire is MinorEmpire);
        global::Game.AssertNotNull(this.HomeSystemNode);
        global::Game.AssertNotNull(this.HomeSystemNode.Constellation);
        List<int> knownMinorEmpires = new List<int>();
        List<int> knownMajorEmpires = new List<int>();
        Constellation constellationPositionData = this.HomeSystemNode.Constellation;
        IEnumerable<StarSystemNode> starSystemNodes = constellationPositionData.StarSystemNodes;
        // Contains checks keep each empire index at most once. For example, two systems of the
        // same major empire plus one system of another major empire give a major count of 2.
        foreach (StarSystemNode starSystemNode in starSystemNodes)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystemRepository.Target.GetValues(starSystemNode.NodePosition))
            {
                if (colonizedStarSystem.Empire is MajorEmpire)
                {
                    if (!knownMajorEmpires.Contains(colonizedStarSystem.Empire.Index))
                    {
                        knownMajorEmpires.Add(colonizedStarSystem.Empire.Index);
                    }
                }
                else if (colonizedStarSystem.Empire is MinorEmpire && !knownMinorEmpires.Contains(colonizedStarSystem.Empire.Index))
                {
                    knownMinorEmpires.Add(colonizedStarSystem.Empire.Index);
                }
            }
        }
        this.Empire.SetPropertyBaseValue<float>(SimulationProperties.Empire.NeighbouringMajorEmpiresCount, knownMajorEmpires.Count);
        this.Empire.SetPropertyBaseValue<float>(SimulationProperties.Empire.NeighbouringMinorEmpiresCount, knownMinorEmpires.Count);
        // The refresh comes after both base values are set, so properties derived from them are
        // recomputed.
        this.Empire.Refresh(false);
        yield break;
    }

    private IEnumerator GameClientState_Turn_End_UpdateMigration(string context, string name)
    {
        // Marking every system dirty makes the migration update below recompute every system, not
        // just the flagged ones.
        this.AllMigrationDirty = true;
        this.ClientUpdateMigration();
        yield break;
    }

    /// <summary>
    /// Raises a locked-outpost event once for each outpost that holds population.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_NotifyLockedOutposts(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.PopulationCount > 0 && !colonizedStarSystem.OutpostLockedNotified)
            {
                if (this.eventService.Target != null)
                {
                    this.eventService.Target.Notify(new EventOutpostLocked(this.empire, colonizedStarSystem));
                }
                // The flag is set even when no event service is available, so in that case the
                // notification for that outpost is skipped for good.
                colonizedStarSystem.OutpostLockedNotified = true;
            }
        }
        yield break;
    }

    /// <summary>
    /// Notifies once when a free super colonization becomes available, and only for empires that
    /// have a super colonizer.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_NotifyFreeSuperColonization(string context, string name)
    {
        if (!this.empire.HasSuperColonizer)
        {
            yield break;
        }
        // Rounding up means a fractional value such as 0.3 counts as one turn still to wait; only
        // a value of 0 or less counts as free.
        int turnsBeforeFreeSuperColonization = Mathf.CeilToInt(this.Empire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextFreeSuperColonization));
        if (turnsBeforeFreeSuperColonization <= 0 && !this.superColonizationWasFree)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventEmpireFreeSuperColonization(this.empire));
        }
        // The field remembers whether the previous turn was already free, so the event fires only
        // on the change. With turn values of 2, 1, 0, 0 it fires once, on the first 0.
        this.superColonizationWasFree = (turnsBeforeFreeSuperColonization <= 0);
        yield break;
    }

    /// <summary>
    /// For each affinity that has population and no active boost, raises an event when the treasury
    /// could pay the boost cost.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_NotifyAvailablePopulationBoosts(string context, string name)
    {
        IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
        global::Game.AssertNotNull(populationsManagementService);
        foreach (KeyValuePair<StaticString, Population> affinityEntry in this.PopulationsByAffinity)
        {
            if (affinityEntry.Value.Count > 0)
            {
                StaticString affinity = affinityEntry.Key;
                if (populationsManagementService.GetPopulationBoost(this.empire, affinity) == null)
                {
                    ResourceStock populationBoostCost = populationsManagementService.GetPopulationBoostCost(this.empire, affinity);
                    // The cost is negated because the affordability check is asked about a
                    // withdrawal. For example, a cost stock of 30 is tested as a transfer of -30.
                    // The value is passed by ref, so the check may change it.
                    float signedCost = -populationBoostCost.Stock;
                    if (this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, populationBoostCost.ResourceName, ref signedCost))
                    {
                        global::Game.Assert(this.eventService != null && this.eventService.IsAlive);
                        this.eventService.Target.Notify(new EventPopulationBoostAvailable(this.empire, affinity));
                    }
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// On the server at turn end, lets each system supervisor finish its turn, then posts a
    /// decolonize order for each GUID queued during the turn.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_SendInteriorPendingOrders(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            SystemSupervisor systemSupervisor = colonizedStarSystem.Supervisor;
            if (systemSupervisor == null)
            {
                continue;
            }
            systemSupervisor.ServerEndTurn();
        }
        // Both flags are read once, before the loop, so every order in this batch gets the same
        // options.
        bool canBuyOutposts = this.CanBuyOutposts;
        bool canUseRoots = this.CanUseRoots();
        for (int j = 0; j < this.pendingDecolonizations.Count; j++)
        {
            // The third argument is true only when the empire can neither buy outposts nor use
            // roots; the fourth argument passes on whether outposts can be bought.
            OrderDecolonize order = new OrderDecolonize(this.empire.Index, this.pendingDecolonizations[j], !canBuyOutposts && !canUseRoots, canBuyOutposts);
            this.empire.PlayerControllers.Server.PostOrder(order);
        }
        // The list is emptied after posting, so each queued system is sent only once.
        this.pendingDecolonizations.Clear();
        yield break;
    }

    /// <summary>
    /// When a decolonize improvement completes on a fully owned system, grants the resources
    /// computed for it, clears the system's construction queue and, where a server controller
    /// exists, queues the system for decolonization at turn end.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemDecolonizeImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a planet colonization.");
            return;
        }
        ConstructionChangeEventAction action = e.Action;
        if (action != ConstructionChangeEventAction.Completed)
        {
            return;
        }
        // Ownership below 1 stops the handler with nothing granted or cleared; a system with
        // ownership 0.8, for example, gets nothing.
        if (colonizedStarSystem.GetOwnership() < 1f)
        {
            return;
        }
        StarSystemDecolonizeImprovementDefinition starSystemDecolonizeImprovementDefinition = (StarSystemDecolonizeImprovementDefinition)e.Construction.ConstructibleElement;
        Pair<StaticString, float>[] resourceAmounts = this.ComputeResourceAmounts(starSystemDecolonizeImprovementDefinition, colonizedStarSystem);
        if (resourceAmounts != null)
        {
            for (int i = 0; i < resourceAmounts.Length; i++)
            {
                // Each pair holds a resource name and an amount; a null array means no transfers
                // are made.
                this.departmentOfTheTreasury.TryTransferResources(this.empire, resourceAmounts[i].First, resourceAmounts[i].Second);
            }
        }
        ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(colonizedStarSystem);
        this.departmentOfIndustry.ClearConstructionQueue(constructionQueue, e.Construction);
        // Only the server side queues the GUID, but the resource transfers and the queue clearing
        // above run wherever this handler fires.
        if (this.empire.PlayerControllers.Server != null)
        {
            this.pendingDecolonizations.Add(colonizedStarSystem.GUID);
        }
    }

    /// <summary>
    /// When a star system improvement completes, first removes any fast-forwarded improvement on
    /// the system, then creates the improvement with the first additional GUID as its identity and
    /// adds it, passing true.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a planet colonization.");
            return;
        }
        ConstructionChangeEventAction action = e.Action;
        if (action != ConstructionChangeEventAction.Completed)
        {
            return;
        }
        if (colonizedStarSystem.FastForwardedImprovementGUID.IsValid)
        {
            colonizedStarSystem.DestroyFastForwardedImprovement();
        }
        // The construction must carry at least one additional GUID, since that GUID becomes the
        // identity of the new improvement.
        global::Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
        StarSystemImprovement star = this.CreateStarSystemImprovement(e.Construction.ConstructibleElement, e.Construction.AdditionalGUIDs[0], colonizedStarSystem);
        this.AddStarSystemImprovement(colonizedStarSystem, star, true);
    }

    /// <summary>
    /// Runs the generic improvement handler first, which adds the improvement on completion, and
    /// then moves population between affinities on the system.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemPopulationTransformImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        this.DepartmentOfIndustry_StarSystemImprovementConstructionchange(sender, e);
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a population change improvement.");
            return;
        }
        StarSystemPopulationTransformImprovementDefinition starSystemPopulationTransformImprovementDefinition = e.Construction.ConstructibleElement as StarSystemPopulationTransformImprovementDefinition;
        if (e.Action == ConstructionChangeEventAction.Completed)
        {
            // A source population and a destination population are each found with their own
            // filter and chosen with their own heuristic, using the fields of the definition.
            IEnumerable<Population> populations = StarSystemPopulationTransformImprovementDefinition.GetPopulations(starSystemPopulationTransformImprovementDefinition.PopulationSource, colonizedStarSystem, colonizedStarSystem.Empire, !starSystemPopulationTransformImprovementDefinition.CreateIfNotAvailable, starSystemPopulationTransformImprovementDefinition.CreateIfNotAvailable, starSystemPopulationTransformImprovementDefinition.IgnoreInvinciblePopulation);
            Population population = StarSystemPopulationTransformImprovementDefinition.ChoosePopulation(populations, starSystemPopulationTransformImprovementDefinition.PopulationSourceHeuristic);
            IEnumerable<Population> destinationPopulations = StarSystemPopulationTransformImprovementDefinition.GetPopulations(starSystemPopulationTransformImprovementDefinition.PopulationDestination, colonizedStarSystem, colonizedStarSystem.Empire, false, true, true);
            Population destinationPopulation = StarSystemPopulationTransformImprovementDefinition.ChoosePopulation(destinationPopulations, starSystemPopulationTransformImprovementDefinition.PopulationDestinationHeuristic);
            int transformCount = starSystemPopulationTransformImprovementDefinition.PopulationToTransformCount;
            // The transform count is taken from the source affinity and added to the destination
            // affinity. With a count of 2, source A and destination B, A loses 2 and B gains 2.
            // Either step is skipped when its population is null, so the destination can gain even
            // without a source.
            if (population != null)
            {
                this.TransferPopulationOnStarSystem(colonizedStarSystem, population.Affinity, -transformCount, null, starSystemPopulationTransformImprovementDefinition.IgnoreInvinciblePopulation);
            }
            if (destinationPopulation != null)
            {
                this.TransferPopulationOnStarSystem(colonizedStarSystem, destinationPopulation.Affinity, transformCount, null, false);
            }
        }
    }

    /// <summary>
    /// When a resource improvement completes, evaluates each resource formula against the empire
    /// and credits the result to the system.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a planet colonization.");
            return;
        }
        ConstructionChangeEventAction action = e.Action;
        if (action != ConstructionChangeEventAction.Completed)
        {
            return;
        }
        StarSystemResourceImprovementDefinition starSystemResourceImprovementDefinition = (StarSystemResourceImprovementDefinition)e.Construction.ConstructibleElement;
        // The interpreter context is shared by this instance, so it is locked, cleared and given
        // only the Empire variable before any formula runs.
        lock (this.interpreterContext)
        {
            this.interpreterContext.Clear();
            this.interpreterContext.Register("Empire", this.empire.SimulationObject);
            try
            {
                for (int i = 0; i < starSystemResourceImprovementDefinition.Resources.Length; i++)
                {
                    // Each formula is turned into reverse Polish notation and then executed; the
                    // result is cast to float and credited under the resource's name.
                    object[] formulaTokens = Interpreter.TokenizeToReversePolishNotation(starSystemResourceImprovementDefinition.Resources[i].Formula);
                    float resourceAmount = (float)Interpreter.Execute(formulaTokens, this.interpreterContext);
                    string name = (string)starSystemResourceImprovementDefinition.Resources[i].Name;
                    colonizedStarSystem.TryTransferResources(name, resourceAmount, false);
                }
                this.empire.Refresh(false);
            }
            catch (Exception exc)
            {
                // An exception stops the remaining formulas and skips the refresh, but transfers
                // made before it are kept.
                global::Game.LogException(exc);
            }
        }
    }

    /// <summary>
    /// When a planet improvement completes, clears any fast-forwarded improvement on the planet's
    /// system, then creates the improvement with the first additional GUID and attaches it to the
    /// planet.
    /// </summary>
    private void DepartmentOfIndustry_PlanetImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedPlanet colonizedPlanet;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedPlanet))
        {
            Diagnostics.LogError("Invalid planet guid while trying to queue/dequeue a planet improvement.");
            return;
        }
        // The system is read from the planet, because this construction's context is a planet
        // rather than a system.
        ColonizedStarSystem colonizedStarSystem = colonizedPlanet.ColonizedStarSystem;
        ConstructionChangeEventAction action = e.Action;
        if (action != ConstructionChangeEventAction.Completed)
        {
            return;
        }
        if (colonizedStarSystem.FastForwardedImprovementGUID.IsValid)
        {
            colonizedStarSystem.DestroyFastForwardedImprovement();
        }
        global::Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
        PlanetImprovement star = this.CreatePlanetImprovement(e.Construction.ConstructibleElement, e.Construction.AdditionalGUIDs[0]);
        this.AddPlanetImprovement(colonizedPlanet, star);
    }

    /// <summary>
    /// When a colonization improvement completes, colonizes the target planet as a colony using the
    /// first additional GUID as the colonizing population.
    /// </summary>
    private void DepartmentOfIndustry_PlanetColonizationConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        global::Game.AssertNotNull(e.Construction.ConstructibleElement);
        global::Game.Assert(e.Construction.ConstructibleElement.Category == PlanetColonizationConstructibleElement.ReadOnlyCategory);
        global::Game.AssertNotNull(e.Construction.ConstructionContext);
        global::Game.Assert(e.Construction.ConstructionContext.GUID.IsValid);
        ConstructionChangeEventAction action = e.Action;
        if (action != ConstructionChangeEventAction.Completed)
        {
            return;
        }
        global::Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
        Planet value;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out value))
        {
            global::Game.LogError("Could not retrieve entity #{0}", new object[]
            {
                e.Construction.ConstructionContext.GUID
            });
            return;
        }
        // The cache is cleared first, so the assert message shows the first failure reason from
        // this check only, or "null" when there is none.
        this.failureInfoCache.Clear();
        global::Game.Assert(value.IsColonizable(this.empire, this.failureInfoCache), "{0} is not colonizable by {1}: {2}", new object[]
        {
            value,
            this.empire,
            (this.failureInfoCache.Count > 0) ? this.failureInfoCache[0].ToString() : "null"
        });
        // The planet's system must already be held by this empire and must not be an outpost when
        // this colonization completes.
        ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystemRepository.Target.GetValue(this.empire, value.StarSystemNode.NodePosition);
        global::Game.Assert(colonizedStarSystem != null && colonizedStarSystem.State != StarSystemState.Outpost, "Invalid system state for planet colonization");
        GameEntityGUID colonizingPopulationGUID = e.Construction.AdditionalGUIDs[0];
        TransitingPopulation[] transitingPopulations = new TransitingPopulation[0];
        // Zero GUIDs and an empty array of transiting populations are passed, and the colonization
        // is tagged as done by improvement.
        this.ColonizePlanetAndStarSystem(value, GameEntityGUID.Zero, colonizingPopulationGUID, GameEntityGUID.Zero, transitingPopulations, StarSystemState.Colony, null, ColonizationContext.ColonizationByImprovement, false);
    }

    /// <summary>
    /// When a time bubble improvement completes on one of this empire's systems, adds one bubble of
    /// its definition to the stock.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemTimeBubbleImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        // Unlike the other handlers, the action is checked before the repository lookup, so
        // unfinished constructions never reach that lookup or its error log.
        if (e.Action != ConstructionChangeEventAction.Completed)
        {
            return;
        }
        global::Game.Assert(e.Context is ColonizedStarSystem);
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out colonizedStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a time bubble improvement.");
            return;
        }
        global::Game.Assert(this.starSystems.Contains(colonizedStarSystem));
        global::Game.Assert(e.Construction.ConstructibleElement != null);
        StarSystemTimeBubbleImprovementDefinition starSystemTimeBubbleImprovementDefinition = e.Construction.ConstructibleElement as StarSystemTimeBubbleImprovementDefinition;
        global::Game.AssertNotNull(starSystemTimeBubbleImprovementDefinition);
        global::Game.AssertNotNull(starSystemTimeBubbleImprovementDefinition.TimeBubbleDefinition);
        this.AddBubbleToStock(starSystemTimeBubbleImprovementDefinition.TimeBubbleDefinition, 1);
    }
}
