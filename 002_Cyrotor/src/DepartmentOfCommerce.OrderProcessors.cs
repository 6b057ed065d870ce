/*
 * Validates and carries out one empire's commerce orders: buying and selling heroes, resources and
 * ships on the market, creating, renaming and improving trading companies, and placing
 * subsidiaries. Each order type has two methods. A preprocessor checks the empire's state, returns
 * false to reject the order, and writes derived values such as prices, owner shares, GUIDs and
 * UIDs into the order. A coroutine processor then reads those stored values to move resources,
 * create or remove entities and raise events, looking entities up again by GUID or UID first. No
 * processor yields a value, so each runs to completion in one step, and the shared interpreter
 * context is locked while cost formulas run.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

[OrderProcessor(typeof(OrderBuyoutTradable), "BuyoutTradable")]
[OrderProcessor(typeof(OrderBuyoutTradingCompanyImprovement), "BuyoutTradingCompanyImprovement")]
[OrderProcessor(typeof(OrderChangeTradingCompanyName), "ChangeTradingCompanyName")]
[OrderProcessor(typeof(OrderCreateTradingCompany), "CreateTradingCompany")]
[OrderProcessor(typeof(OrderCreateTradingCompanySubsidiary), "CreateTradingCompanySubsidiary")]
[OrderProcessor(typeof(OrderPostMarketplaceAdvertisement), "PostMarketplaceAdvertisement")]
[OrderProcessor(typeof(OrderSelloutTradableHero), "SelloutTradableHero")]
[OrderProcessor(typeof(OrderSelloutTradableResource), "SelloutTradableResource")]
[OrderProcessor(typeof(OrderSelloutTradableShips), "SelloutTradableShips")]
[SerializationVersion(1)]
public partial class DepartmentOfCommerce
{
    #region OrderBuyoutTradable

    /// <summary>
    /// Checks a buyout of order.Quantity units of a market tradable and prices it. The checks run
    /// in this order: the tradable must exist, the empire must meet its category prerequisites, the
    /// market must hold enough units, and the empire must afford the price. Only then are the owner
    /// share and, for a purchase placed on a node, a GUID stored. On success, order.Price,
    /// order.PriceShareForOwner and possibly order.GeneratedGUID hold the values
    /// BuyoutTradableProcessor uses without recomputing them.
    /// </summary>
    private bool BuyoutTradablePreprocessor(OrderBuyoutTradable order)
    {
        Game.AssertNotNull(order);
        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);

        // An unknown UID rejects the order with a warning before any order field is written.
        Tradable tradable = null;
        // Get tradable from refered tradable
        if (this.TradingManagementService.Target.TryGetTradableByUID(order.TradableUID, out tradable) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Tradable #{2}", this.empire, order.GetType(), order.TradableUID);
            return false;
        }

        // Check tradable prerequisitse.
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(this.empire.SimulationObject);
        // The empire's simulation object is bound under the interpreter's context name, so
        // prerequisite expressions are evaluated against this empire.
        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.empire.SimulationObject);
        var failureFlags = new System.Collections.Generic.List<FailureInfo>();
        // The tradable's category is passed for both the prerequisite and the meta-prerequisite
        // check, and every failure is collected in failureFlags.
        if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, tradable.Category, tradable.Category, failureFlags) == false)
        {
            // Only the first recorded failure is logged, or an empty string when the check failed
            // without recording one.
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites failed with flag '{2}'", this.empire, order.GetType(), failureFlags.Count > 0 ? failureFlags[0].ToString() : string.Empty);
            return false;
        }

        // Check that there is enough tradables on the market
        if (tradable.Quantity < order.Quantity)
        {
            // Example: a lot of 3 units cannot serve an order for 5, so the order is rejected; an
            // order for exactly 3 passes.
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Demands {2} of Tradable #{3} but has only {4}", this.empire, order.GetType(), order.Quantity, order.TradableUID, tradable.Quantity);
            return false;
        }

        // Get buyout price for the whole lot
        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
        // The value covers only the requested quantity, not the whole lot, and is then converted
        // into a price in order.CurrencyName for this empire.
        float value = tradable.GetValue(TradableTransactionType.Buyout, order.Quantity);
        // The price stored here is the exact amount the processor later withdraws.
        order.Price = this.TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Buyout, order.CurrencyName, this.empire, value);

        // Check that the empire has enough credit to afford the transaction
        float price = -order.Price;
        DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);
        // The treasury takes the signed amount by reference, and a purchase is a withdrawal, so a
        // price of 120 is tested as a transfer of -120.
        if (departmentOfTheTreasury.IsTransferOfResourcePossible(this.Empire.SimulationObject, order.CurrencyName, ref price) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", this.empire, order.GetType(), order.Price, order.CurrencyName);
            return false;
        }

        // The owner share is derived from the same value as the price and stored, so the processor
        // pays it without computing it again.
        order.PriceShareForOwner = this.TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Buyout, this.empire, value);
        // Check if the order has a valid position, and generate a GUID if so. If not, it means that the tradable will be an item.
        if (order.NodePosition.IsValid == true)
        {
            // Log GUID
            Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive);
            // The GUID is generated during preprocessing and kept in the order, so the processor
            // allocates the tradable under it instead of creating one itself.
            order.GeneratedGUID = this.GameEntityRepositoryService.Target.GenerateGUID();
            if (order.GeneratedGUID.IsValid == false)
            {
        Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", this.empire, order.GetType());
                return false;
            }
        }

        // Every check has passed, and the order now carries all the values the processor reads.
        return true;
    }

    /// <summary>
    /// Carries out a buyout validated by BuyoutTradablePreprocessor, using the price, owner share,
    /// GUID and node position stored in the order. Money is withdrawn first, and then the units are
    /// moved from the market to the empire. If that move fails, the same amount is paid back. The
    /// market owner's share is paid only after a successful allocation, and the UI notification
    /// comes last.
    /// </summary>
    private System.Collections.IEnumerator BuyoutTradableProcessor(OrderBuyoutTradable order)
    {
        #region Preamble
        Game.AssertNotNull(order);
        order.Log();
        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
        #endregion

        Tradable tradable = null;
        // The tradable is looked up again by UID. If it is gone, the processor stops before any
        // money moves.
        if (this.TradingManagementService.Target.TryGetTradableByUID(order.TradableUID, out tradable) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Tradable #{2}", this.empire, order.GetType(), order.TradableUID);
            yield break;
        }

        // Check treasury.
        DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);

        // The stored order.Price is withdrawn with a negative sign. If this fails, both the
        // treasury and the market stay unchanged.
        if (departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, order.CurrencyName, -order.Price) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", this.empire, order.GetType(), order.Price, order.CurrencyName);
            yield break;
        }

        // The name is read before allocation, which consumes units of the tradable. The
        // notification at the end uses this stored name.
        string tradableReferenceName = tradable.GetReferenceName();

        // Apply tradable to player empire
        if (this.TradingManagementService.Target.TryConsumeAndAllocateTradable(order.TradableUID, order.Quantity, this.empire, order.GeneratedGUID, order.NodePosition) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot allocate {2}", this.empire, order.GetType(), order.Price, tradable);
            // Refund of the amount withdrawn above, transferred back with a positive sign.
            departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, order.CurrencyName, order.Price);
            yield break;
        }

        // The owner share goes to the market owner's treasury, not to the buyer. It is paid only
        // when it is positive and the market has an owner.
        if (order.PriceShareForOwner > 0f && this.TradingManagementService.Target.Owner != null)
        {
            var ownerTreasury = this.TradingManagementService.Target.Owner.GetAgency<DepartmentOfTheTreasury>();
            ownerTreasury.TryTransferResources(this.TradingManagementService.Target.Owner.SimulationObject, order.CurrencyName, order.PriceShareForOwner);
        }

        // Notify UI
        this.TradingManagementService.Target.NotifyTradableTransactionComplete(TradableTransactionType.Buyout, this.empire, tradableReferenceName, order.Quantity, order.Price, order.CurrencyName);
        yield break;
    }

    #endregion

    #region OrderBuyoutTradingCompanyImprovement

    /// <summary>
    /// Checks that an improvement can be bought for a trading company and reserves its costs in the
    /// order. The company must exist as a TradingCompany entity and not be disabled. The
    /// improvement definition must exist, and its prerequisites must pass on the company. Each cost
    /// is evaluated with bonuses and tested against the treasury, and the evaluated amounts go into
    /// order.ResourceStocks, so the processor deducts exactly what was checked.
    /// </summary>
    private bool BuyoutTradingCompanyImprovementPreprocessor(OrderBuyoutTradingCompanyImprovement order)
    {
        Game.Assert(this.GameEntityRepositoryService.IsAlive && this.GameEntityRepositoryService.Target != null);

        // Retrieve trading company from GUID
        IGameEntity gameEntity;
        if (GameEntityRepositoryService.Target.TryGetValue(order.TradingCompanyGUID, out gameEntity) == false)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", this.empire, order.GetType(), order.TradingCompanyGUID);
            return false;
        }

        // Check entity type
        TradingCompany tradingCompany = gameEntity as TradingCompany;
        // The GUID can name any game entity; the as cast gives null for anything that is not a
        // trading company, and the order is rejected.
        if (tradingCompany == null)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not a TradingCompany.", this.empire, order.GetType(), gameEntity);
            return false;
        }

        // Disabled
        if (tradingCompany.IsDisabled == true)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: The trading company is disabled", this.empire, order.GetType());
            return false;
        }

        // Retrieve TradingCompanyImprovementDefinition from name
        TradingCompanyImprovementDefinition tradingCompanyImprovementDefinition = null;
        // A missing database and a missing definition both reject the order with a warning.
        IDatabase<TradingCompanyImprovementDefinition> tradingCompanyImprovementDefinitionDatabase = Databases.GetDatabase<TradingCompanyImprovementDefinition>(false);
        if (tradingCompanyImprovementDefinitionDatabase == null || tradingCompanyImprovementDefinitionDatabase.TryGetValue(order.TradingCompanyImprovementDefinitionName, out tradingCompanyImprovementDefinition) == false)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve TradingCompanyImprovementDefinition '{2}'", this.empire, order.GetType(), order.TradingCompanyImprovementDefinitionName);
            return false;
        }

        // Prerequisites
        bool prerequisitesMet = Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(tradingCompany.SimulationObject, tradingCompanyImprovementDefinition);
        // Prerequisites are evaluated on the trading company's simulation object, not on the
        // empire's.
        if (prerequisitesMet == false)
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: Prerequisites failed", this.empire, order.GetType(), order.TradingCompanyImprovementDefinitionName);
            return false;
        }

        // Resources
        order.ResourceStocks = new ConstructionResourceStock[0];
        // The order starts with an empty stock array, so a definition without costs produces an
        // order that deducts nothing.
        if (tradingCompanyImprovementDefinition.Costs != null && tradingCompanyImprovementDefinition.Costs.Length > 0)
        {
            ConstructionResourceStock[] resourceStocks = new ConstructionResourceStock[tradingCompanyImprovementDefinition.Costs.Length];
            // The empire acts as the cost resolution context. The interpreter context below also
            // binds the company under the context name and the empire under StockLocation.
            ICostResolutionContext costResolutionContext = this.empire;
            DepartmentOfTheTreasury treasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(treasury);

            // interpreterContext is a shared field that GetExperienceThreshold,
            // UpdateNumberOfAvailableCompanies and GetTradingCompanyIncomeMultiplier also clear
            // and fill. The lock keeps one evaluation from clearing the variables another is
            // using.
            lock (this.interpreterContext)
            {
                this.interpreterContext.Clear();
                this.interpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, tradingCompany.SimulationObject);
                this.interpreterContext.Register(new StaticString("StockLocation"), this.empire);

                for (int i = 0; i < tradingCompanyImprovementDefinition.Costs.Length; i++)
                {
                    // Each cost is evaluated and checked on its own. For costs of 100 of one
                    // resource and 20 of another, the first one the empire cannot afford rejects
                    // the whole order.
                    float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, tradingCompanyImprovementDefinition, tradingCompanyImprovementDefinition.Costs[i], this.interpreterContext);
                    float negativeOfProductionCost = -productionCost;

                    if (treasury.IsTransferOfResourcePossible(this.empire.SimulationObject, tradingCompanyImprovementDefinition.Costs[i].ResourceName, ref negativeOfProductionCost) == false)
                    {
                        Game.LogWarning("[{0}] {1} preprocessor failed: Cannot afford {2} {3}", this.empire, order.GetType(), productionCost, tradingCompanyImprovementDefinition.Costs[i].ResourceName);
                        // Returning here also leaves the lock. order.ResourceStocks is still the
                        // empty array at this point.
                        return false;
                    }

                    // Each stock records the resource name, the empire's simulation object and the
                    // evaluated amount, which the processor later subtracts.
                    resourceStocks[i] = new ConstructionResourceStock(tradingCompanyImprovementDefinition.Costs[i].ResourceName, this.empire.SimulationObject);
                    resourceStocks[i].Stock = productionCost;
                }
            }

            // Assigned only after every cost has passed, so a rejected order never carries a
            // partial set of stocks.
            order.ResourceStocks = resourceStocks;
        }

        return true;
    }

    /// <summary>
    /// Deducts the stored costs and raises the improvement's level on the trading company by one.
    /// Costs are taken from order.ResourceStocks, not evaluated again, and the company and
    /// definition are looked up again before the level changes. Every route of the company is then
    /// marked for recomputation.
    /// </summary>
    private System.Collections.IEnumerator BuyoutTradingCompanyImprovementProcessor(OrderBuyoutTradingCompanyImprovement order)
    {
        // Resources
        if (order.ResourceStocks != null && order.ResourceStocks.Length > 0)
        {
            ICostResolutionContext costResolutionContext = this.empire;
            DepartmentOfTheTreasury treasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(treasury);

            for (int i = 0; i < order.ResourceStocks.Length; i++)
            {
                ConstructionResourceStock resourceStock = order.ResourceStocks[i];
                if (resourceStock.Stock > 0f)
                {
                    // Each positive stock is withdrawn as a negative transfer from the cost
                    // context's stock location.
                    treasury.TryTransferResources(costResolutionContext.StockLocationSimulationObject, resourceStock.PropertyName, -resourceStock.Stock);
                }
            }
        }

        // Update trading company level
        IGameEntity gameEntity;
        // The level update is skipped without a log entry when the repository is unavailable or
        // the GUID no longer resolves.
        if (this.GameEntityRepositoryService.IsAlive && this.GameEntityRepositoryService.Target != null && this.GameEntityRepositoryService.Target.TryGetValue(order.TradingCompanyGUID, out gameEntity))
        {
            TradingCompany tradingCompany = gameEntity as TradingCompany;
            if (tradingCompany != null)
            {
                TradingCompanyImprovementDefinition tradingCompanyImprovementDefinition = null;
                // Retrieve TradingCompanyImprovementDefinition from name
                Game.AssertNotNull(Databases.GetDatabase<TradingCompanyImprovementDefinition>(false));
                if (Databases.GetDatabase<TradingCompanyImprovementDefinition>(false).TryGetValue(order.TradingCompanyImprovementDefinitionName, out tradingCompanyImprovementDefinition) == false)
                {
                    Game.LogError("[{0}] {1} preprocessor failed: Could not retrieve TradingCompanyImprovementDefinition '{2}'", this.empire, order.GetType(), order.TradingCompanyImprovementDefinitionName);
                    yield break;
                }

                // The definition names the property that holds the level. Its current value plus
                // one becomes the new base value; for example, 2 becomes 3.
                float improvementLevel = tradingCompany.GetPropertyValue(tradingCompanyImprovementDefinition.PropertyName);
                improvementLevel = improvementLevel + 1f;
                tradingCompany.SetPropertyBaseValue(tradingCompanyImprovementDefinition.PropertyName, improvementLevel);
                // The refresh recomputes the company's properties from the new base value before
                // the routes read them.
                tradingCompany.Refresh(false);

                // Each route gets its length modifier recalculated from the refreshed company and
                // is flagged income-dirty and path-dirty, so the next UpdateTradingRoutes pass
                // recomputes its income.
                foreach (TradingRoute tradingRoute in tradingCompany.EnumerableTradingRoutes)
                {
                    tradingRoute.UpdateLengthModifier(tradingCompany);
                    tradingRoute.IncomeDirty = true;
                    tradingRoute.MarkPathAsDirty();
                }
            }
        }

        yield break;
    }

    #endregion

    #region OrderChangeTradingCompanyName

    /// <summary>
    /// Rejects a rename when the new name is null or empty, when the company is not one of this
    /// department's companies, or when the name equals the current localized name.
    /// </summary>
    private bool ChangeTradingCompanyNamePreprocessor(OrderChangeTradingCompanyName order)
    {
        if (string.IsNullOrEmpty(order.TradingCompanyName) == true)
        {
            Game.LogError("The new trading company name is null or empty.");
            return false;
        }

        // GetTradingCompanyByGUID searches only this department's companies, so renaming another
        // empire's company is rejected here.
        TradingCompany tradingCompany = GetTradingCompanyByGUID(order.TradingCompanyGUID);
        if (tradingCompany == null)
        {
            Game.LogError("The trading company hasn't been found in the empire's department of commerce.");
            return false;
        }

        if (tradingCompany.LocalizedName == order.TradingCompanyName)
        {
            Game.LogWarning("The new trading company name is the same as the previous one.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Applies the rename. An invalid GUID, or a company that can no longer be found, leaves the
    /// name unchanged.
    /// </summary>
    private System.Collections.IEnumerator ChangeTradingCompanyNameProcessor(OrderChangeTradingCompanyName order)
    {
        if (order.TradingCompanyGUID.IsValid == false)
        {
            Game.LogError("The trading company GUID is not valid");
            yield break;
        }

        TradingCompany tradingCompany = GetTradingCompanyByGUID(order.TradingCompanyGUID);
        if (tradingCompany != null)
        {
            tradingCompany.LocalizedName = order.TradingCompanyName;
        }

        yield break;
    }

    #endregion

    #region OrderCreateTradingCompany

    /// <summary>
    /// Validates building a new trading company headquarters at
    /// order.TradingCompanyHeadquartersNodePosition and reserves its identity. The empire must be
    /// below its headquarters maximum, must own a suitable system with the headquarters improvement
    /// at that node, and must have no active structure there. The repository service supplies the
    /// next definition name for this empire. Two GUIDs are generated, one for the company and one
    /// for its headquarters structure, and all of these are stored for
    /// CreateTradingCompanyProcessor.
    /// </summary>
    private bool CreateTradingCompanyPreprocessor(OrderCreateTradingCompany order)
    {
        float maximum = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanyHeadquarters);
        float value = this.empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanyHeadquarters);
        // Both counts are float properties of the empire. With a maximum of 2, two existing
        // headquarters reject the order and one passes.
        if (value >= maximum)
        {
            Game.LogWarning("{0} preprocessing failed because the empire has too many headquarters", order.GetType());
            return false;
        }

        if (IsSuitableTradingCompanyStructurePlacement(order.TradingCompanyHeadquartersNodePosition, DepartmentOfCommerce.StarSystemImprovementTradingCompanyHeadquarters) == false)
        {
            Game.LogWarning("{0} preprocessing failed because the system is not suitable for subsidiary placement", order.GetType());
            return false;
        }

        // Disabled structures do not occupy the node, so a headquarters can be placed where only a
        // disabled structure stands.
        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.IsDisabled == false && structure.NodePosition == order.TradingCompanyHeadquartersNodePosition)
            {
                Game.LogWarning("{0} preprocessing failed because there already is a TradingCompanyStructure on this node.", order.GetType());
                return false;
            }
        }

        ITradingCompanyRepositoryService tradingCompanyRepositoryService = Services.GetService<ITradingCompanyRepositoryService>();
        Game.AssertNotNull(tradingCompanyRepositoryService);

        StaticString tradingCompanyDefinitionName;
        // The name is requested per empire index. A false result rejects the order before any GUID
        // is generated.
        if (tradingCompanyRepositoryService.TryGetNextTradingCompanyDefinitionName(this.Empire.Index, out tradingCompanyDefinitionName) == false)
        {
            Game.LogWarning("{0} preprocessing failed because ITradingCompanyRepositoryService failed to find a name", order.GetType());
            return false;
        }

        // Stored so the processor resolves exactly this definition.
        order.TradingCompanyDefinitionName = tradingCompanyDefinitionName;

        // Log GUID
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.Target != null && this.GameEntityRepositoryService.IsAlive);
        // Both GUIDs come from the entity repository, and either one being invalid rejects the
        // order.
        order.TradingCompanyGUID = this.GameEntityRepositoryService.Target.GenerateGUID();
        order.TradingCompanyHeadquartersGUID = this.GameEntityRepositoryService.Target.GenerateGUID();

        if (order.TradingCompanyGUID.IsValid == false || order.TradingCompanyHeadquartersGUID.IsValid == false)
        {
            Game.LogWarning("{0} preprocessing failed because GUID generation failed", order.GetType());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the trading company from the values stored by the preprocessor. It checks the system
    /// and its headquarters improvement again, creates the headquarters structure, and then creates
    /// the company that owns it. The company is then connected to the simulation tree, the
    /// repositories and the event listeners. Finally, structure listeners are notified, which for a
    /// headquarters creates routes to the subsidiaries the company can reach.
    /// </summary>
    private System.Collections.IEnumerator CreateTradingCompanyProcessor(OrderCreateTradingCompany order)
    {
        if (order.TradingCompanyGUID.IsValid == false || order.TradingCompanyHeadquartersGUID.IsValid == false)
        {
            Game.LogError("{0} processing failed because GUIDs are invalid", order.GetType());
            yield break;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        // Only a system owned by this empire at the node counts. A lost or destroyed system stops
        // the processor before anything is created.
        var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(empire, order.TradingCompanyHeadquartersNodePosition);
        if (colonizedStarSystem == null || colonizedStarSystem.State == StarSystemState.Lost || colonizedStarSystem.Destroyed == true)
        {
            Game.LogError("{0} processing failed because System is invalid", order.GetType());
            yield break;
        }

        StarSystemImprovement starSystemImprovement = null;
        Game.AssertNotNull(colonizedStarSystem.StarSystemImprovements);
        // The first improvement with the headquarters definition name supplies the GUID the
        // structure keeps as ImprovementGUID. DestroyTradingCompanyStructure later uses that GUID
        // to remove the improvement.
        for (int i = 0; i < colonizedStarSystem.StarSystemImprovements.Count; i++)
        {
            if (colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.Name == DepartmentOfCommerce.StarSystemImprovementTradingCompanyHeadquarters)
            {
                starSystemImprovement = colonizedStarSystem.StarSystemImprovements[i];
                break;
            }
        }

        if (starSystemImprovement == null)
        {
            Game.LogError("{0} processing failed because System doesn't have the right improvement", order.GetType());
            yield break;
        }

        TradingCompanyDefinition tradingCompanyDefinition = null;
        // The definition is resolved from the name chosen during preprocessing.
        IDatabase<TradingCompanyDefinition> tradingCompanyDefinitionDatabase = Databases.GetDatabase<TradingCompanyDefinition>(true);
        if (tradingCompanyDefinitionDatabase.TryGetValue(order.TradingCompanyDefinitionName, out tradingCompanyDefinition) == false)
        {
            Game.LogError("{0} processing failed because '{1}' could not be found in the TradingCompanyDefinition database", order.GetType(), order.TradingCompanyDefinitionName);
            yield break;
        }

        // The structure is created and added to the headquarters list before the company, because
        // the company constructor takes it as its headquarters.
        TradingCompanyStructure structure = this.CreateTradingCompanyStructure(TradingCompanyStructureType.Headquarters, order.TradingCompanyHeadquartersGUID, order.TradingCompanyHeadquartersNodePosition, starSystemImprovement.GUID);
        Game.AssertNotNull(structure);
        this.tradingCompanyHeadquarters.Add(structure);

        // Create trading company.
        TradingCompany tradingCompany = new TradingCompany(this.Empire.Index, order.TradingCompanyGUID, tradingCompanyDefinition, structure);
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        // Initialization receives the department and the number of major empires.
        tradingCompany.Initialize(this, game.MajorEmpiresCount);
        // The company joins tradingCompanies before the events and registrations below, so
        // listeners can already find it through TradingCompanies.
        this.tradingCompanies.Add(tradingCompany);
        // OnLoad attaches the wrapper to the empire, so adding the company as a child places it in
        // the empire's simulation tree.
        this.simulationObjectWrapper.AddChild(tradingCompany);
        tradingCompany.Refresh(false);
        // The threshold is computed after the refresh, so the formula sees the company's current
        // properties. It is float.MaxValue when no formula is loaded.
        tradingCompany.ExperienceThreshold = GetExperienceThreshold(tradingCompany);

        // Tells empire he has a new trading company, so it can update some numbers.
        base.Empire.Refresh(false);

        // Notify trading company collection change
        this.OnTradingCompanyCreated(new TradingCompanyCreatedEventArgs(tradingCompany));
        this.OnTradingCompanyCollectionChange(new TradingCompanyCollectionChangeEventArgs(TradingCompanyCollectionChangeAction.Add, tradingCompany));

        // Register to global repositories
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.Target != null && this.GameEntityRepositoryService.IsAlive);
        // The company is registered in both the entity repository and the trading company
        // repository. DestroyTradingCompanyStructure unregisters it from both.
        this.GameEntityRepositoryService.Target.Register(tradingCompany);
        Game.Assert(this.TradingCompanyRepositoryService != null && this.TradingCompanyRepositoryService.Target != null && this.TradingCompanyRepositoryService.IsAlive);
        this.TradingCompanyRepositoryService.Target.Register(tradingCompany);

        // Writes both list sizes to the empire, so the next creation preprocessor compares the new
        // headquarters count with the maximum.
        this.UpdateStructuresCount();

        // Register structure to global repositories
        this.GameEntityRepositoryService.Target.Register(structure);

        // Notify listeners that a new trading company has been created
        this.OnTradingCompanyStructureCollectionChanged(new TradingCompanyStructureCollectionChangedEventArgs(tradingCompany, structure, System.ComponentModel.CollectionChangeAction.Add));
        // For a headquarters, this makes the owner create internal routes to its active
        // subsidiaries and external routes to subsidiaries shared by other empires.
        NotifyTradingCompanyStructureUpdated(structure);

        Game.AssertNotNull(this.EventService);
        this.EventService.Notify(new EventTradingCompanyCreated(this.Empire, tradingCompany));

        yield break;
    }

    #endregion

    #region OrderCreateTradingCompanySubsidiary

    /// <summary>
    /// Validates placing a subsidiary at order.TradingCompanyStructureNodePosition. The empire must
    /// be below its subsidiary maximum, must own a suitable system with the subsidiary improvement
    /// there, and must have no active structure on the node. Only one GUID is generated, because no
    /// definition or company is involved.
    /// </summary>
    private bool CreateTradingCompanySubsidiaryPreprocessor(OrderCreateTradingCompanySubsidiary order)
    {
        float maximum = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries);
        float value = this.empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries);
        if (value >= maximum)
        {
            // Rejected without a log entry when the maximum is reached.
            return false;
        }

        if (IsSuitableTradingCompanyStructurePlacement(order.TradingCompanyStructureNodePosition, DepartmentOfCommerce.StarSystemImprovementTradingCompanySubsidiary) == false)
        {
            Game.LogWarning("{0} preprocessing failed because the system is not suitable for subsidiary placement", order.GetType());
            return false;
        }

        foreach (TradingCompanyStructure structure in this.EnumerableTradingCompanyStructures)
        {
            if (structure.IsDisabled == false && structure.NodePosition == order.TradingCompanyStructureNodePosition)
            {
                Game.LogWarning("{0} preprocessing failed because there already is a TradingCompanyStructure on this node.", order.GetType());
                return false;
            }
        }

        // Log GUID
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.Target != null && this.GameEntityRepositoryService.IsAlive);
        order.TradingCompanyStructureGUID = this.GameEntityRepositoryService.Target.GenerateGUID();

        if (order.TradingCompanyStructureGUID.IsValid == false)
        {
            Game.LogWarning("{0} preprocessing failed because GUID generation failed", order.GetType());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates the subsidiary structure after checking its system and improvement again. The
    /// structure is added to the subsidiary list, the empire's structure counts are updated, and
    /// the structure is registered. NotifyTradingCompanyStructureUpdated then builds routes to it
    /// from this empire's companies and from the companies of empires its owner shares branches
    /// with.
    /// </summary>
    private System.Collections.IEnumerator CreateTradingCompanySubsidiaryProcessor(OrderCreateTradingCompanySubsidiary order)
    {
        if (order.TradingCompanyStructureGUID.IsValid == false)
        {
            Game.LogError("{0} processing failed because GUID generation failed", order.GetType());
            yield break;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        var colonizedStarSystem = colonizedStarSystemRepositoryService.GetValue(empire, order.TradingCompanyStructureNodePosition);
        if (colonizedStarSystem == null || colonizedStarSystem.State == StarSystemState.Lost || colonizedStarSystem.Destroyed == true)
        {
            Game.LogError("{0} processing failed because System is invalid", order.GetType());
            yield break;
        }

        StarSystemImprovement starSystemImprovement = null;
        Game.AssertNotNull(colonizedStarSystem.StarSystemImprovements);
        for (int i = 0; i < colonizedStarSystem.StarSystemImprovements.Count; i++)
        {
            if (colonizedStarSystem.StarSystemImprovements[i].StarSystemImprovementDefinition.Name == DepartmentOfCommerce.StarSystemImprovementTradingCompanySubsidiary)
            {
                starSystemImprovement = colonizedStarSystem.StarSystemImprovements[i];
                break;
            }
        }

        if (starSystemImprovement == null)
        {
            Game.LogError("{0} processing failed because System doesn't have the right improvement", order.GetType());
            yield break;
        }

        TradingCompanyStructure structure = this.CreateTradingCompanyStructure(TradingCompanyStructureType.Subsidiary, order.TradingCompanyStructureGUID, order.TradingCompanyStructureNodePosition, starSystemImprovement.GUID);
        Game.AssertNotNull(structure);
        // Added to the list before UpdateStructuresCount, so the new count includes it.
        this.tradingCompanySubsidiaries.Add(structure);

        this.UpdateStructuresCount();

        // Register structure to global repositories
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.Target != null && this.GameEntityRepositoryService.IsAlive);
        this.GameEntityRepositoryService.Target.Register(structure);

        // Inform ui
        NotifyTradingCompanyStructureUpdated(structure);

        Game.AssertNotNull(this.EventService);
        // Other empires learn about the subsidiary through NotifyTradingCompanyStructureUpdated
        // above, not through TradingCompanyStructureCollectionChanged, which is not raised here.
        this.EventService.Notify(new ScoreProviderEvent(this.Empire, ScoreProviderEvent.TradingCompanyBranchPlaced));

        yield break;
    }

    #endregion

    #region OrderPostMarketplaceAdvertisement

    private bool PostMarketplaceAdvertisementPreprocessor(OrderPostMarketplaceAdvertisement order)
    {
        Game.AssertNotNull(order);
        return false;
    }

    /// <summary>
    /// Charges order.Price in EmpireMoney and then posts an advertisement built from the order's
    /// item name, turn count, anonymity flag and notification flag.
    /// </summary>
    private System.Collections.IEnumerator PostMarketplaceAdvertisementProcessor(OrderPostMarketplaceAdvertisement order)
    {
        Game.AssertNotNull(order);
        order.Log();

        DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);
        if (departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Price) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} EmpireMoney", this.empire, order.GetType(), order.Price);
            yield break;
        }

        MarketplaceAdvertisement newMarketplaceAdvertisement = new MarketplaceAdvertisement(this.empire.Index, order.ItemName, order.Turns, order.Anonymous, order.WithNotification);
        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
        this.TradingManagementService.Target.PostAdvertisement(newMarketplaceAdvertisement);
        yield break;
    }

    #endregion

    #region OrderSelloutTradableHero

    /// <summary>
    /// The common last step of every sellout: it places the new tradable on the market and pays the
    /// seller. The tradable's category must exist. If the category accepts the tradable, it is
    /// collected and the sale is reported, but a failed collection disposes it and returns before
    /// any payment. The seller then receives price, and the market owner receives
    /// priceShareForOwner when it is positive. Payment also happens when the category does not
    /// accept the tradable.
    /// </summary>
    private void CollectTradable(Tradable tradable, int quantity, float price, StaticString currency, float priceShareForOwner)
    {
        TradableCategory tradableCategory;
        if (this.TradingManagementService.Target.TryGetTradableCategory(tradable.Category.Name, out tradableCategory) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] Tradable collection failed: Could not retrieve Category", this.empire);
            return;
        }

        if (tradableCategory.CanAddTradable(tradable) == true)
        {
            // The name is read before collection hands the tradable to the market.
            string tradableReferenceName = tradable.GetReferenceName();

            if (this.TradingManagementService.Target.TryCollectTradable(tradable) == false)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] Tradable collection failed: Could not collect {1}", this.empire, tradable);
                // A tradable the market did not take is disposed here, and the seller is not paid.
                tradable.Dispose();
                return;
            }

            // Reports the quantity, price and currency of this sale.
            this.TradingManagementService.Target.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, this.empire, tradableReferenceName, quantity, price, currency);
        }

        DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
        // The seller is paid with a positive transfer of the price computed during preprocessing.
        departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, currency, price);

        if (priceShareForOwner > 0f && this.TradingManagementService.Target.Owner != null)
        {
            var ownerTreasury = this.TradingManagementService.Target.Owner.GetAgency<DepartmentOfTheTreasury>();
            ownerTreasury.TryTransferResources(this.TradingManagementService.Target.Owner.SimulationObject, currency, priceShareForOwner);
        }
    }

    /// <summary>
    /// Checks that a hero can be sold. The GUID must resolve to a Hero and the hero must be
    /// assignable; otherwise the failure reason is logged. The price and owner share are derived
    /// from the hero's market value, and a market UID is reserved, all stored in the order.
    /// </summary>
    private bool SelloutTradableHeroPreprocessor(OrderSelloutTradableHero order)
    {
        Game.AssertNotNull(order);

        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive);
        Hero hero;
        if (this.GameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.HeroGUID);
            return false;
        }

        FailureInfo reason;
        if (hero.CanBeAssigned(out reason) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", this.empire, order.GetType(), reason);
            return false;
        }

        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
        // The hero's value comes from the market service; the empire enters only at the pricing
        // step.
        float value = this.TradingManagementService.Target.GetTradableHeroValue(hero);
        order.Price = this.TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, order.CurrencyName, this.empire, value);
        order.PriceShareForOwner = this.TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Sellout, this.empire, value);
        // Reserving the UID now fixes the identity under which the processor creates the tradable.
        order.UID = this.TradingManagementService.Target.GenerateUID();

        return true;
    }

    /// <summary>
    /// Takes the hero out of the empire's education department and sells it as a TradableHero
    /// created under the reserved UID. The stored price is paid through CollectTradable.
    /// </summary>
    private System.Collections.IEnumerator SelloutTradableHeroProcessor(OrderSelloutTradableHero order)
    {
        #region Preamble
        Game.AssertNotNull(order);
        order.Log();
        #endregion

        // Retrieve hero
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive);
        Hero hero;
        if (this.GameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.HeroGUID);
            yield break;
        }

        // The hero's ship health is set before the hero leaves the empire and is wrapped as a
        // tradable.
        hero.Ship.SetHealth(1f);

        // Remove hero from the empire.
        DepartmentOfEducation departmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
        Game.AssertNotNull(departmentOfEducation);
        departmentOfEducation.RemoveHero(hero);

        // THen make the hero tradable...
        // Get the Tradable hero definition.
        TradableHeroDefinition tradableDefinition = TradableHeroDefinition.GetTradableDefinition(hero.Definition);
        if (tradableDefinition == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", this.empire, order.GetType());
            yield break;
        }

        // Create new tradable for the hero.
        Tradable tradable = new TradableHero(order.UID, tradableDefinition, hero);
        // All three sellout processors call InitializeValue on the new tradable before handing it
        // to CollectTradable.
        tradable.InitializeValue();

        this.CollectTradable(tradable, 1, order.Price, order.CurrencyName, order.PriceShareForOwner);
    }

    #endregion

    #region OrderSelloutTradableResource

    /// <summary>
    /// Checks a sale of order.Quantity units of order.ResourceName. The resource needs a tradable
    /// definition, the empire must meet the prerequisites of the definition's category, and the
    /// empire must hold the quantity. The price and owner share are derived from the value of the
    /// whole quantity, and a UID is reserved.
    /// </summary>
    private bool SelloutTradableResourcePreprocessor(OrderSelloutTradableResource order)
    {
        #region Preamble
        Game.AssertNotNull(order);
        #endregion

        // Get  TradableDefinition
        TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
        if (tradableDefinition == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TradableDefinition for {2}", this.empire, order.GetType(), order.ResourceName);
            return false;
        }

        // Check prerequisites for tradable
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(this.empire.SimulationObject);
        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.empire.SimulationObject);
        var failureFlags = new System.Collections.Generic.List<FailureInfo>();
        if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, tradableDefinition.Category, tradableDefinition.Category, failureFlags) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites failed with flag '{2}'", this.empire, order.GetType(), failureFlags.Count > 0 ? failureFlags[0].ToString() : string.Empty);
            return false;
        }

        // Check that player has enough resources to afford the transaction
        DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
        // Without a treasury the stock check is skipped rather than rejecting the order.
        if (departmentOfTheTreasury != null)
        {
            // Selling withdraws the resource, so selling 30 units tests a transfer of -30 of that
            // resource.
            float quantity = -order.Quantity;
            if (departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire.SimulationObject, order.ResourceName, ref quantity) == false)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", this.empire, order.GetType(), order.Quantity, order.ResourceName);
                return false;
            }
        }

        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
        // The value is computed for the whole quantity at once, not per unit.
        float value = this.TradingManagementService.Target.GetTradableResourceValue(TradableTransactionType.Sellout, order.ResourceName, order.Quantity);

        // Get sellout price for the whole lot
        order.Price = this.TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, order.CurrencyName, this.empire, value);
        order.PriceShareForOwner = this.TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Sellout, this.empire, value);
        order.UID = this.TradingManagementService.Target.GenerateUID();

        return true;
    }

    /// <summary>
    /// Withdraws the sold resource from the empire and wraps the quantity in a TradableResource
    /// under the reserved UID. CollectTradable then pays the stored price.
    /// </summary>
    private System.Collections.IEnumerator SelloutTradableResourceProcessor(OrderSelloutTradableResource order)
    {
        #region Preamble
        Game.AssertNotNull(order);
        #endregion

        DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(departmentOfTheTreasury);
        // The withdrawal comes first; if it fails, the empire and the market stay untouched.
        if (departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ResourceName, -order.Quantity) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", this.empire, order.GetType(), order.Quantity, order.ResourceName);
            yield break;
        }

        TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
        if (tradableDefinition == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition for {2}", this.empire, order.GetType(), order.ResourceName);
            yield break;
        }

        // The tradable holds the sold quantity and the resource name.
        Tradable tradable = new TradableResource(order.UID, order.Quantity, tradableDefinition, order.ResourceName);
        tradable.InitializeValue();

        this.CollectTradable(tradable, order.Quantity, order.Price, order.CurrencyName, order.PriceShareForOwner);
    }

    #endregion

    #region OrderSelloutTradableShip

    /// <summary>
    /// Validates selling several ships in one order. For each GUID in order.ShipsGUID, the ship
    /// must exist and be scrappable unless order.Force is set. It must also have a tradable
    /// definition for its design role and pass that definition category's prerequisites. Any single
    /// failure rejects the whole order. Prices and owner shares are stored per ship in arrays
    /// aligned with ShipsGUID, and one UID per ship is reserved in a single call.
    /// </summary>
    private bool SelloutTradableShipsPreprocessor(OrderSelloutTradableShips order)
    {
        #region Preamble
        Game.AssertNotNull(order);
        Game.Assert(this.GameEntityRepositoryService != null && this.GameEntityRepositoryService.IsAlive);
        Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
        #endregion

        // The arrays are sized to ShipsGUID, so index i of Prices and PriceSharesForOwner, and
        // later of UIDs, belongs to ShipsGUID[i]. Three GUIDs give three prices.
        order.Prices = new float[order.ShipsGUID.Length];
        order.PriceSharesForOwner = new float[order.ShipsGUID.Length];
        for (int i = 0; i < order.ShipsGUID.Length; i++)
        {
            #region Retrieve ship
            Ship ship;
            if (this.GameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[i], out ship) == false)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.ShipsGUID[i]);
                return false;
            }
            #endregion

            #region Check if the ship can be sold.
            FailureInfo reason;
            // Force skips only the scrap check; the definition and prerequisite checks below still
            // apply.
            if (order.Force == false && DepartmentOfDefense.CanScrapShip(ship, out reason) == false)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", this.empire, order.GetType(), reason.ToString());
                return false;
            }
            #endregion

            // Get  TradableDefinition
            TradableShipDefinition tradableDefinition = TradableShipDefinition.GetTradableDefinition(ship.ShipDesign.Role);
            if (tradableDefinition == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TradableDefinition for {2}", this.empire, order.GetType(), ship.ShipDesign.Role);
                return false;
            }

            // Check prerequisites for tradable
            PrerequisiteContext prerequisiteContext = new PrerequisiteContext(this.empire.SimulationObject);
            prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.empire.SimulationObject);
            var failureFlags = new System.Collections.Generic.List<FailureInfo>();
            if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, tradableDefinition.Category, tradableDefinition.Category, failureFlags) == false)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Prerequisites failed with flag '{2}'", this.empire, order.GetType(), failureFlags.Count > 0 ? failureFlags[0].ToString() : string.Empty);
                return false;
            }

            Game.Assert(this.TradingManagementService != null && this.TradingManagementService.IsAlive);
            // Each ship is priced on its own from its own value.
            float value = this.TradingManagementService.Target.GetTradableShipValue(ship);
            order.Prices[i] = this.TradingManagementService.Target.GetTradablePrice(TradableTransactionType.Sellout, order.CurrencyName, this.empire, value);
            order.PriceSharesForOwner[i] = this.TradingManagementService.Target.GetTradablePriceShareForOwner(TradableTransactionType.Sellout, this.empire, value);
        }

        // The UIDs are generated after the loop, so a rejected order reserves none.
        order.UIDs = this.TradingManagementService.Target.GenerateUID(order.ShipsGUID.Length);

        return true;
    }

    /// <summary>
    /// Sells the ships of a validated order. All ships are resolved first, so a missing one stops
    /// the processor before any ship is removed. The ships are then counted per garrison, removed
    /// from their garrison and unregistered. Each is wrapped in a TradableShip under its reserved
    /// UID and passed to CollectTradable with its own price.
    /// </summary>
    private System.Collections.IEnumerator SelloutTradableShipsProcessor(OrderSelloutTradableShips order)
    {
        #region Preamble
        Game.AssertNotNull(order);
        order.Log();
        #endregion

        System.Collections.Generic.List<Ship> ships = new System.Collections.Generic.List<Ship>();

        for (int i = 0; i < order.ShipsGUID.Length; i++)
        {
            #region Retrieve ship
            Ship ship;
            if (GameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[i], out ship) == false)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: GameEntity {2} could not be found.", this.empire, order.GetType(), order.ShipsGUID[i]);
                yield break;
            }
            #endregion

            ships.Add(ship);
        }

        // Counts how many of the sold ships sit in each garrison, keyed by garrison GUID. Two
        // ships from fleet A and one from fleet B give A:2 and B:1.
        System.Collections.Generic.Dictionary<GameEntityGUID, int> shipsForFleet = new System.Collections.Generic.Dictionary<GameEntityGUID, int>();
        for (int j = 0; j < ships.Count; j++)
        {
            Ship ship = ships[j];
            if (ship.Garrison == null)
            {
                continue;
            }

            if (!shipsForFleet.ContainsKey(ship.Garrison.GUID))
            {
                shipsForFleet.Add(ship.Garrison.GUID, 0);
            }
            shipsForFleet[ship.Garrison.GUID]++;
        }

        // Index k walks the ships in ShipsGUID order, which keeps order.UIDs[k], Prices[k] and
        // PriceSharesForOwner[k] matched to the ship.
        for (int k = 0; k < ships.Count; k++)
        {
            Ship ship = ships[k];
            // Ships without a garrison were not counted above and are skipped here, so they are
            // neither removed nor turned into tradables.
            if (ship.Garrison == null)
            {
                continue;
            }

            DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(departmentOfDefense);
            Fleet fleet = ship.Garrison as Fleet;

            // Remove from garrison.
            shipsForFleet[ship.Garrison.GUID]--;
            // The count drops as each ship leaves, and only the last sold ship of a garrison
            // reaches zero. With A:2, the first removal leaves 1 and passes true as the third
            // argument; the second leaves 0 and passes false.
            bool removeFromEmpire = shipsForFleet[ship.Garrison.GUID] == 0;
            ship.Garrison.RemoveShip(ship, true, removeFromEmpire == false);

            // The cast gives null for garrisons that are not fleets. A fleet left empty is
            // reported to the defense department.
            if (fleet != null && fleet.IsEmpty == true)
            {
                departmentOfDefense.OnFleetEmptied(fleet);
            }

            // Remove from global repositories
            GameEntityRepositoryService.Target.Unregister(ship);

            // Turn the ship into a tradable
            // First get ahold of the ship TradableDefinition
            TradableShipDefinition tradableDefinition = TradableShipDefinition.GetTradableDefinition(ship.ShipDesign.Role);
            if (tradableDefinition == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", this.empire, order.GetType());
                yield break;
            }

            // Then create tradable and place it in one unified collection.
            Tradable tradable = new TradableShip(order.UIDs[k], tradableDefinition, ship);
            tradable.InitializeValue();

            // Each ship is sold as one unit at its own stored price and owner share.
            this.CollectTradable(tradable, 1, order.Prices[k], order.CurrencyName, order.PriceSharesForOwner[k]);
        }
    }

    #endregion
}
