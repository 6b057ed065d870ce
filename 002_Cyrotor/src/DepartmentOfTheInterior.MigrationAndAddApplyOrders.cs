/*
 * Handles an empire's population migration and a set of order handlers. Three cost formulas are
 * read from the registry once and cached as reverse Polish notation tokens. Turn-end coroutines
 * run on the server and client: the server ones post OrderSendAutomatedShip orders for
 * system-to-system and outpost migration, and the client ones advance outpost timers. Each order
 * type has a preprocessor that checks the order and may write derived values into it, such as cost
 * or duration, returning false to reject it. Its processor later checks again and applies the
 * change.
 */
#define ENABLE_DIAGNOSTICS
using Base.Simulation.Game.Orders.DepartmentOfLabour;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, System.Collections.Generic.IEnumerable<SpaceRoots>, System.Collections.IEnumerable {
    /// <summary>
    /// Fills each of the three cached token lists only while it is still null, so a successful
    /// parse is never repeated. Each list has its own try block, so an exception in one formula is
    /// logged and does not stop the others. A list whose lookup or parse threw stays null, and the
    /// next call tries it again.
    /// </summary>
    private void RetrieveManpowerFormulasTokensIFN() {
        if (enrollInfluenceCostFormulaTokens == null) {
            try {
                string influenceCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(EnrollInfluenceCostFormulaRegistryKey);
                enrollInfluenceCostFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(influenceCostFormula);
            }
            catch (System.Exception ex) {
                global::Game.LogException(ex);
            }
        }
        if (enrollGrowthCostFormulaTokens == null) {
            try {
                string growthCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(EnrollSystemGrowthCostFormulaRegistryKey);
                enrollGrowthCostFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(growthCostFormula);
            }
            catch (System.Exception ex) {
                global::Game.LogException(ex);
            }
        }
        // This early return works the same as the guarded blocks above. It has to stay last,
        // because returning here any earlier would skip the remaining formulas.
        if (manpowerGainFormulaTokens != null) {
            return;
        }
        try {
            string manpowerGainFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(EnrollManpowerGainFormulaRegistryKey);
            manpowerGainFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(manpowerGainFormula);
        }
        catch (System.Exception ex) {
            global::Game.LogException(ex);
        }
    }
    /// <summary>
    /// When set, the next ClientUpdateMigration pass refreshes every colonized system, whatever its
    /// own MigrationDirty flag says. That pass clears it again at its end.
    /// </summary>
    public bool AllMigrationDirty
    {
        get;
        set;
    }
    /// <summary>
    /// Returns the colony that should feed migration into the outpost at gameNode, or null when no
    /// colony qualifies. The best non-blockaded colony and the best blockaded colony are tracked
    /// separately, each by highest NetSystemGrowth. A non-blockaded colony always wins, even if its
    /// growth is lower. For example, a non-blockaded colony with growth 2 and a blockaded colony
    /// with growth 9 give the growth-2 colony.
    /// </summary>
    public ColonizedStarSystem GetMostSuitableColonyForOutpostMigration(GameNode gameNode) {
        ColonizedStarSystem bestColony = null;
        float bestGrowth = float.MinValue;
        ColonizedStarSystem bestBlockadedColony = null;
        float bestBlockadedGrowth = float.MinValue;
        // One failure list is created here and passed to every CanEmigrateToOutpost call in the
        // loop below.
        System.Collections.Generic.List<FailureInfo> failures = new System.Collections.Generic.List<FailureInfo>();
        for (int i = 0; i < ColonizedStarSystems.Count; i++) {
            ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
            // A colony counts only when CanEmigrateToOutpost passes and the shared failure list
            // holds no SystemIsBeingBlockaded flag.
            if (colonizedStarSystem.CanEmigrateToOutpost(gameNode, empire, failures) && !FailureInfo.ContainsFlag(FailureFlags.SystemIsBeingBlockaded, failures)) {
                if (colonizedStarSystem.IsBeingBlockaded) {
                    // Starting from float.MinValue means the first candidate is always taken.
                    // Using strict < means a later colony with equal growth replaces an earlier
                    // one.
                    if (colonizedStarSystem.NetSystemGrowth < bestBlockadedGrowth) {
                        continue;
                    }
                    bestBlockadedColony = colonizedStarSystem;
                    bestBlockadedGrowth = colonizedStarSystem.NetSystemGrowth;
                }
                else {
                    // The same tie rule applies here: on equal NetSystemGrowth, the later colony
                    // in ColonizedStarSystems is kept.
                    if (colonizedStarSystem.NetSystemGrowth < bestGrowth) {
                        continue;
                    }
                    bestColony = colonizedStarSystem;
                    bestGrowth = colonizedStarSystem.NetSystemGrowth;
                }
            }
        }
        if (bestColony != null) {
            return bestColony;
        }
        if (bestBlockadedColony != null) {
            return bestBlockadedColony;
        }
        return null;
    }
    /// <summary>
    /// Recomputes migration on the client only for systems that need it, either because
    /// AllMigrationDirty is set or because the system's own flag is set.
    /// </summary>
    private void ClientUpdateMigration() {
        for (int i = 0; i < ColonizedStarSystems.Count; i++) {
            ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
            if (AllMigrationDirty || colonizedStarSystem.MigrationDirty) {
                colonizedStarSystem.UpdateMigration();
                // Each system's flag is cleared right after its update, so it is not recomputed
                // again until something marks it dirty.
                colonizedStarSystem.MigrationDirty = false;
            }
        }
        // Cleared only after the loop, so a forced refresh reaches every system in the list.
        AllMigrationDirty = false;
    }
    /// <summary>
    /// Runs as a turn-end coroutine. It has no yield before its end, so the whole loop completes on
    /// the first step. It asks every colonized system's spaceport to send its population through
    /// the server player controller.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Ended_SendSpaceportPopulations(string context, string name) {
        int index = 0;
        while (index < ColonizedStarSystems.Count) {
            ColonizedStarSystems[index].Spaceport.ServerSendPopulation(empire.PlayerControllers.Server);
            int next = index + 1;
            index = next;
        }
        yield break;
    }
    /// <summary>
    /// On the server at turn end, each system that has a migration destination and at least one
    /// movable population may post one automated ship. This happens once SystemMigrationGrowthStock
    /// reaches the span between its growth limits. For example, limits 10 and 40 give a threshold
    /// of 30: a stock of 30 posts an order and 29.9 does not. At most one order is posted per
    /// system per turn.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Ended_ComputeMigration(string context, string name) {
        int index = 0;
        while (index < ColonizedStarSystems.Count) {
            ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[index];
            if (colonizedStarSystem.MigrationDestinationSystem != null && colonizedStarSystem.MovablePopulationCount > 0) {
                colonizedStarSystem.GetGrowthLimits(out float minimumGrowth, out float maximumGrowth);
                float growthThreshold = maximumGrowth - minimumGrowth;
                // The threshold must be positive. If the maximum equals the minimum, the threshold
                // is 0 and any non-negative stock would pass the check below.
                global::Game.Assert(growthThreshold > 0f, "Invalid Growth threshold on {0}: {1}", colonizedStarSystem, growthThreshold);
                if (colonizedStarSystem.SystemMigrationGrowthStock >= growthThreshold) {
                    // The ship carries the population picked by
                    // GetPopulationWithHighestScoreOrHighestCount. If that returns null, no order
                    // is posted, even when the stock is high enough.
                    Population populationWithHighestScoreOrHighestCount = GetPopulationWithHighestScoreOrHighestCount<Population>(colonizedStarSystem, null);
                    if (populationWithHighestScoreOrHighestCount != null) {
                        TransitingPopulation[] population = new TransitingPopulation[1] {
                            new TransitingPopulation(populationWithHighestScoreOrHighestCount.Affinity, 1, false)
                        };
                        // The order is issued under the destination system's empire index, not
                        // this empire's. Its cost type charges both migration growth and
                        // population.
                        Order order = new OrderSendAutomatedShip(colonizedStarSystem.MigrationDestinationSystem.Empire.Index, colonizedStarSystem.GUID, colonizedStarSystem.MigrationDestinationSystem.GUID, population, OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation);
                        empire.PlayerControllers.Server.PostOrder(order);
                    }
                }
            }
            int next = index + 1;
            index = next;
        }
        yield break;
    }
    /// <summary>
    /// Client turn-end step for outposts only. An outpost receiving migration advances its flux by
    /// one turn. Any other outpost increments TurnsSpentWithoutAColony instead. The else binds to
    /// the inner if, so systems that are not outposts are left untouched.
    /// </summary>
    private System.Collections.IEnumerator GameClientState_Turn_Ended_PrepareOutpostMigration(string context, string name) {
        for (int i = 0; i < ColonizedStarSystems.Count; i++) {
            ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[i];
            if (colonizedStarSystem.State == StarSystemState.Outpost)
                if (colonizedStarSystem.IsReceivingOutpostMigration)
                    colonizedStarSystem.OutpostMigrationFlux.EndTurn();
                else
                    colonizedStarSystem.TurnsSpentWithoutAColony++;
        }

        yield break;
    }
    /// <summary>
    /// On the server, posts one automated ship for each outpost that is receiving migration and
    /// whose flux countdown has reached zero or below. The ship runs from OutpostMigrationSource to
    /// the outpost and carries the outpost's migration growth stock as its amount.
    /// </summary>
    private System.Collections.IEnumerator GameServerState_Turn_Ended_ComputeOutpostMigration(string context, string name) {
        int index = 0;
        while (index < ColonizedStarSystems.Count) {
            ColonizedStarSystem colonizedStarSystem = ColonizedStarSystems[index];
            if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.IsReceivingOutpostMigration && colonizedStarSystem.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest <= 0f) {
                float systemOutpostMigrationGrowthStock = colonizedStarSystem.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock;
                // A zero or negative stock posts nothing, even when the countdown has expired.
                if (!(systemOutpostMigrationGrowthStock <= 0f)) {
                    // Unlike system migration, this order is issued under this empire's own index.
                    Order order = new OrderSendAutomatedShip(empire.Index, colonizedStarSystem.OutpostMigrationSource.GUID, colonizedStarSystem.GUID, systemOutpostMigrationGrowthStock, OrderSendAutomatedShip.AutomatedShipCostType.SystemOutpostMigrationGrowth);
                    empire.PlayerControllers.Server.PostOrder(order);
                }
            }
            int next = index + 1;
            index = next;
        }
        yield break;
    }
    /// <summary>
    /// Rejects the order, with a warning, when the empire has no home system, when PoliticsName is
    /// missing from the PoliticsDefinition database, or when Count is zero or negative. The
    /// looked-up definition is discarded here; the processor fetches it again.
    /// </summary>
    private bool AddRepresentativesPreprocessor(OrderAddRepresentatives order) {
        if (HomeSystem == null) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire has no HomeSystem.", new object[2] {
                this.empire,
                order.GetType()
            });
            return false;
        }
        Cyrotor.Unity.Framework.IDatabase<PoliticsDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<PoliticsDefinition>(false);
        global::Game.AssertNotNull(database);
        if (!database.TryGetValue(order.PoliticsName, out var _)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve PoliticsDefinition '{2}'", new object[3] {
                this.empire,
                order.GetType(),
                order.PoliticsName
            });
            return false;
        }
        if (order.Count <= 0) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid count {2}", new object[3] {
                this.empire,
                order.GetType(),
                order.Count
            });
            return false;
        }
        return true;
    }
    /// <summary>
    /// Repeats the home-system and definition checks, logging errors instead of warnings. On
    /// success it adds Count representatives of the given affinity to the home system's council.
    /// Without the HomeSystem check, a null home system would throw at GetCouncil.
    /// </summary>
    private System.Collections.IEnumerator AddRepresentativesProcessor(OrderAddRepresentatives order) {
        global::Game.AssertNotNull(order);
        order.Log();
        if (HomeSystem == null) {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Empire has no HomeSystem.", new object[2] {
                this.empire,
                order.GetType()
            });
            yield break;
        }
        Cyrotor.Unity.Framework.IDatabase<PoliticsDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<PoliticsDefinition>(false);
        global::Game.AssertNotNull(database);
        if (!database.TryGetValue(order.PoliticsName, out var value)) {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve PoliticsDefinition '{2}'", new object[3] {
                this.empire,
                order.GetType(),
                order.PoliticsName
            });
        }
        else {
            Council council = HomeSystem.GetCouncil();
            global::Game.AssertNotNull(council);
            council.AddFakeRepresentatives(value, order.PopulationAffinity, order.Count);
        }
    }
    /// <summary>
    /// Count is signed. A negative Count removes bubbles, so the empire must already hold that
    /// definition with enough stock. A positive or negative Count must also keep TimeBubblesCount
    /// within MaximumTimeBubblesCount.
    /// </summary>
    private bool AddTimeBubbleStockPreprocessor(OrderAddTimeBubbleStock order) {
        Cyrotor.Unity.Framework.IDatabase<TimeBubbleDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<TimeBubbleDefinition>(false);
        // GetValue is expected to return null for an unknown name, which the next check relies on.
        TimeBubbleDefinition timeBubbleDefinition = database.GetValue(order.DefinitionName);
        if (timeBubbleDefinition == null) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TimeBubbleDefinition '{2}'", new object[3] {
                base.Empire,
                order.GetType(),
                order.DefinitionName
            });
            return false;
        }
        // Example: a stock of 3 and a Count of -4 gives -1, so the order is rejected. A stock of 3
        // and a Count of -3 leaves 0 and passes.
        if (order.Count < 0 && (!TimeBubblesStock.TryGetValue(timeBubbleDefinition, out var value) || value + order.Count < 0)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Insufficient {2} stock", new object[3] {
                base.Empire,
                order.GetType(),
                order.DefinitionName
            });
            return false;
        }
        // Example: with 4 bubbles held and a maximum of 5, a Count of 2 gives 6 and is rejected. A
        // negative Count always lowers the total here.
        if (TimeBubblesCount + order.Count > MaximumTimeBubblesCount) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot add {2} {3} (max bubbles: {4})", new object[5] {
                base.Empire,
                order.GetType(),
                order.Count,
                order.DefinitionName,
                MaximumTimeBubblesCount
            });
            return false;
        }
        return true;
    }
    /// <summary>
    /// Looks up the definition again and passes the signed Count to AddBubbleToStock. The stock and
    /// cap checks were done only in the preprocessor.
    /// </summary>
    private System.Collections.IEnumerator AddTimeBubbleStockProcessor(OrderAddTimeBubbleStock order) {
        global::Game.AssertNotNull(order);
        order.Log();
        Cyrotor.Unity.Framework.IDatabase<TimeBubbleDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<TimeBubbleDefinition>(false);
        TimeBubbleDefinition value = database.GetValue(order.DefinitionName);
        if (value == null) {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TimeBubbleDefinition '{2}'", new object[3] {
                base.Empire,
                order.GetType(),
                order.DefinitionName
            });
        }
        else {
            AddBubbleToStock(value, order.Count);
        }
        yield break;
    }
    /// <summary>
    /// Checks that the population exists with a positive count and can be boosted, and that the
    /// empire can pay the boost cost. On success it stores the resource, the signed cost and the
    /// boost duration on the order, so the processor uses these values without asking the service
    /// again.
    /// </summary>
    private bool ApplyPopulationBoostPreprocessor(OrderApplyPopulationBoost order) {
        if (!PopulationsByAffinity.TryGetValue(order.PopulationName, out var value)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve population {2}", new object[3] {
                this.empire,
                order.GetType(),
                order.PopulationName
            });
            return false;
        }
        if (value.Count <= 0) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} count = 0", new object[3] {
                this.empire,
                order.GetType(),
                order.PopulationName
            });
            return false;
        }
        if (!value.CanBeBoosted) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be boosted", new object[3] {
                this.empire,
                order.GetType(),
                order.PopulationName
            });
            return false;
        }
        IPopulationsManagementService populationsManagementService = Cyrotor.Unity.Framework.Services.GetService<IPopulationsManagementService>();
        Gui.AssertNotNull(populationsManagementService);
        ResourceStock populationBoostCost = populationsManagementService.GetPopulationBoostCost(this.empire, order.PopulationName);
        global::Game.AssertNotNull(departmentOfTheTreasury);
        // Negated because the transfer is a withdrawal. A boost cost of 50 is checked as -50.
        float stock = 0f - populationBoostCost.Stock;
        // The amount is passed by ref, so the check may adjust it. The adjusted value is what gets
        // stored as order.Cost.
        if (!departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, populationBoostCost.ResourceName, ref stock)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[4] {
                this.empire,
                order.GetType(),
                populationBoostCost.Stock,
                populationBoostCost.ResourceName
            });
            return false;
        }
        order.ResourceName = populationBoostCost.ResourceName;
        order.Cost = stock;
        order.Duration = populationsManagementService.GetPopulationBoostDuration(this.empire);
        return true;
    }
    /// <summary>
    /// Withdraws the already-negative Cost first and stops if that fails, so the boost is only
    /// applied once it has been paid for. After applying the boost, it refreshes the empire and
    /// raises EventPopulationBoostApplied.
    /// </summary>
    private System.Collections.IEnumerator ApplyPopulationBoostProcessor(OrderApplyPopulationBoost order) {
        global::Game.AssertNotNull(order);
        order.Log();
        if (!departmentOfTheTreasury.TryTransferResources(this.empire, order.ResourceName, order.Cost)) {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[4] {
                this.empire,
                order.GetType(),
                order.Cost,
                order.ResourceName
            });
            yield break;
        }
        IPopulationsManagementService populationsManagementService = Cyrotor.Unity.Framework.Services.GetService<IPopulationsManagementService>();
        Gui.AssertNotNull(populationsManagementService);
        populationsManagementService.ApplyPopulationBoost(this.empire, order.PopulationName, order.Duration);
        this.empire.Refresh(false);
        eventService.Target.Notify((Cyrotor.Unity.Event.GameEvent)(object)new EventPopulationBoostApplied(this.empire, order.PopulationName));
    }
    /// <summary>
    /// Checks every desire in the order. The affinity must belong to this empire, the aspiration
    /// database must exist, and the desire name must be non-null and defined. The first failure
    /// rejects the whole order.
    /// </summary>
    private bool ApplyPopulationDesiresPreprocessor(OrderApplyPopulationDesires order) {
        for (int i = 0; i < order.DesiresToApply.Count; i++) {
            OrderApplyPopulationDesires.DesireToApplyData desireToApplyData = order.DesiresToApply[i];
            if (GetPopulationByAffinity(desireToApplyData.Affinity) == null) {
                Cyrotor.Diagnostics.LogError("Order preprocessing failed because the affinity '{0}' is not present in the empire #{1}.", new object[2] {
                    desireToApplyData.Affinity,
                    order.EmpireIndex
                });
                return false;
            }
            Cyrotor.StaticString name = desireToApplyData.Name;
            PopulationAspirationDefinition value = null;
            Cyrotor.Unity.Framework.IDatabase<PopulationAspirationDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationAspirationDefinition>(false);
            if (database == null) {
                Cyrotor.Diagnostics.LogError("Order preprocessing failed because the aspiration database can not be found.");
                return false;
            }
            if (name == null || !database.TryGetValue(name, out value)) {
                Cyrotor.Diagnostics.LogError("Order preprocessing failed because the desire '{0}' is not defined", name);
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Adds each desire's aspiration to its population in list order. If an entry fails, the
    /// coroutine stops there: desires already added stay, and the refresh and election step below
    /// are skipped.
    /// </summary>
    private System.Collections.IEnumerator ApplyPopulationDesiresProcessor(OrderApplyPopulationDesires order) {
        for (int index = 0; index < order.DesiresToApply.Count; index++) {
            OrderApplyPopulationDesires.DesireToApplyData desire = order.DesiresToApply[index];
            if (GetPopulationByAffinity(desire.Affinity) == null) {
                Cyrotor.Diagnostics.LogWarning("Order processing failed because the affinity '{0}' is not present in the empire #{1}.", desire.Affinity, order.EmpireIndex);
                yield break;
            }
            Cyrotor.StaticString name = desire.Name;
            PopulationAspirationDefinition aspiration = null;
            Cyrotor.Unity.Framework.IDatabase<PopulationAspirationDefinition> aspirationsDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationAspirationDefinition>(false);
            if (aspirationsDatabase == null) {
                Cyrotor.Diagnostics.LogWarning("Order processing failed because the aspiration database can not be found.");
                yield break;
            }
            if (name == null || !aspirationsDatabase.TryGetValue(name, out aspiration)) {
                Cyrotor.Diagnostics.LogWarning("Order processing failed because the desire '{0}' is not defined", name);
                yield break;
            }
            // The population is fetched again by affinity. The check at the top of this iteration
            // ensures it is not null.
            GetPopulationByAffinity(desire.Affinity).AddActiveAspiration(aspiration);
        }
        // Aspirations are refreshed once, after every desire has been added, rather than once per
        // desire.
        this.RefreshPopulationsAspirations();
        // The election only moves to ProcessedPopulationDesires when the empire has a
        // DepartmentOfDomesticAffairs agency.
        DepartmentOfDomesticAffairs agency = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (agency != null)
            agency.Election.ChangeState(Election.ElectionProcessingState.ProcessedPopulationDesires);
    }
    /// <summary>
    /// Finds the colonized system by GUID and triggers the first suppression action whose name
    /// matches ActionName, then stops. A warning is logged when the system is unknown, when its
    /// action array is null, or when no name matches.
    /// </summary>
    private System.Collections.IEnumerator ApplyRebellionSuppressionActionProcessor(OrderApplyRebellionSuppressionAction order) {
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.StarSystemGUID, out var value)) {
            Cyrotor.Diagnostics.LogWarning("Order processing failed because StarSystemGUID '{0}' is unknown", order.StarSystemGUID);
        }
        else if (value.RebellionSuppressionActions == null) {
            Cyrotor.Diagnostics.LogWarning("Order processing failed because RebellionSuppressionActions is uninitialized", order.StarSystemGUID);
        }
        else {
            // This is a linear search. If two actions share a name, only the first one is
            // triggered.
            for (int i = 0; i < value.RebellionSuppressionActions.Length; i++) {
                RebellionSuppressionAction rebellionSuppressionAction = value.RebellionSuppressionActions[i];
                if (!(rebellionSuppressionAction.Name == order.ActionName)) {
                    continue;
                }
                rebellionSuppressionAction.TriggerAction();
                yield break;
            }

            Cyrotor.Diagnostics.LogWarning("Order processing RebellionSuppressionAction '{0}' is unknown", order.ActionName);
        }
    }
    /// <summary>
    /// Rejects an empty affinity, an affinity that CanAssimilatePopulation refuses, and an affinity
    /// without enough population for assimilation, logging a warning for each.
    /// </summary>
    private bool AssimilatePopulationPreprocessor(OrderAssimilatePopulation order) {
        if (Cyrotor.StaticString.IsNullOrEmpty(order.AssimilatedPopulationAffinity)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid AssimilatedPopulationAffinity", new object[2] {
                this.empire,
                order.GetType()
            });
            return false;
        }
        if (!CanAssimilatePopulation(order.AssimilatedPopulationAffinity)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be assimilated.", new object[3] {
                this.empire,
                order.GetType(),
                order.AssimilatedPopulationAffinity
            });
            return false;
        }
        if (!HasEnoughPopulationForAssimilation(order.AssimilatedPopulationAffinity)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire has not enough {2} population count.", new object[3] {
                this.empire,
                order.GetType(),
                order.AssimilatedPopulationAffinity
            });
            return false;
        }
        return true;
    }
    /// <summary>
    /// Checks only that the affinity is non-empty before calling AssimilatePopulation. Eligibility
    /// and population count are checked only in the preprocessor.
    /// </summary>
    private System.Collections.IEnumerator AssimilatePopulationProcessor(OrderAssimilatePopulation order) {
        order.Log();
        if (Cyrotor.StaticString.IsNullOrEmpty(order.AssimilatedPopulationAffinity)) {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid AssimilatedPopulationAffinity", new object[2] {
                this.empire,
                order.GetType()
            });
        }
        else {
            AssimilatePopulation(order.AssimilatedPopulationAffinity);
        }
        yield break;
    }
    /// <summary>
    /// Checks the old owner index, the CaptureSystemsWithInfluence diplomatic ability toward that
    /// empire, and that the system exists. Unless the order is Free, it also checks the buyout
    /// price and whether the empire can afford it. Once every check passes, it posts an
    /// OrderCaptureStarSystemWithInfluence from here, during preprocessing.
    /// </summary>
    private bool BuyoutSystemPreprocessor(OrderBuyoutSystem order) {
        global::Game.AssertNotNull(order);
        if (base.Empire.Index == order.OldOwnerEmpireIndex) {
            global::Game.LogWarning("The old owner must be an other empire that the current owner.");
            return false;
        }
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        global::Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        global::Game.AssertNotNull(game);
        // The index must lie in 0 to Empires.Length - 1. For example, with 4 empires, index 4 is
        // rejected.
        if (order.OldOwnerEmpireIndex < 0 || order.OldOwnerEmpireIndex >= game.Empires.Length) {
            global::Game.LogWarning("Invalid old owner empire index ({0}).", order.OldOwnerEmpireIndex);
            return false;
        }
        // This local shadows the field. From here on, this.empire is the buyer and empire is the
        // old owner.
        Empire empire = game.Empires[order.OldOwnerEmpireIndex];
        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, empire, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DiplomaticAbility '{2}' required", new object[3] {
                this.empire,
                order.GetType(),
                DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence
            });
            return false;
        }
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var value)) {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3] {
                this.empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            return false;
        }
        if (!order.Free) {
            // CanBuyout supplies the price. It returns false without this method logging a
            // warning.
            if (!departmentOfTheTreasury.CanBuyout(value, order.ResourceName, out float amount, null)) {
                return false;
            }
            // The price is stored on the order so the processor withdraws the same amount that was
            // checked here.
            order.BuyoutCost = amount;
            float stock = 0f - order.BuyoutCost;
            if (!departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire.SimulationObject, order.ResourceName, ref stock)) {
                Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[4] {
                    this.empire,
                    order.GetType(),
                    order.BuyoutCost,
                    order.ResourceName
                });
                return false;
            }
        }
        // The capture order carries the old owner index, the system and the buying empire.
        OrderCaptureStarSystemWithInfluence captureOrder = new OrderCaptureStarSystemWithInfluence(order.OldOwnerEmpireIndex, value, this.empire);
        this.empire.PlayerControllers.Server.PostOrder(captureOrder);
        return true;
    }
    /// <summary>
    /// Finds the system again. Unless the order is Free, it withdraws the negated BuyoutCost and
    /// logs an error when the transfer fails. It then raises EventSystemBuyout for this empire and
    /// the system.
    /// </summary>
    private System.Collections.IEnumerator BuyoutSystemProcessor(OrderBuyoutSystem order) {
        global::Game.AssertNotNull(order);
        order.Log();
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out var value)) {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] {
                this.empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
        }
        else {
            if (!order.Free && !departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ResourceName, 0f - order.BuyoutCost)) {
                Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[4] {
                    this.empire,
                    order.GetType(),
                    order.BuyoutCost,
                    order.ResourceName
                });
            }
            eventService.Target.Notify((Cyrotor.Unity.Event.GameEvent)(object)new EventSystemBuyout(this.empire, value));
        }
        yield break;
    }

    /// <summary>
    /// Ground-battle capture has no checks of its own beyond the null assertion. It uses the shared
    /// owner-swap validation.
    /// </summary>
    private bool CaptureStarSystemWithGroundBattlePreprocessor(OrderCaptureStarSystemWithGroundBattle order) {
        global::Game.AssertNotNull(order);
        return SwapColonizedStarSystemOwnerPreprocessor(order);
    }
}
