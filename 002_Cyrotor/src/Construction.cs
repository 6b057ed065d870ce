/*
 * Tracks one construction job bound to a simulation context and a cost-resolution context. It
 * keeps a stock array aligned by index with the constructible's Costs, and derives progress,
 * infinite and invested state from that array. The constructible is held both as an object and as
 * its name, so after deserialization the object is looked up lazily by name from the repository
 * service. OnLoadGame must then run to recover the context from the saved GUID, subscribe to
 * planet events, and resize stocks that no longer match Costs. When the subscribed planet is
 * destroyed or decolonized, the job asks the empire's DepartmentOfIndustry to cancel it.
 */
using Cyrotor; 
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Represent a game entity that define itself as a construction job in an empire city construction
/// queue.
/// </summary>
public class Construction : ISerializable, IGameEntity, ICostProvider, IResourceSurplusConsumer
{
    /// <summary>
    /// Planet whose destroy and decolonize events are subscribed; a non-null value also makes
    /// SubscribeToEvents return early, so it doubles as the "already subscribed" marker.
    /// </summary>
    protected Planet planet;
    private bool isInProgress = false;
    /// <summary>
    /// Set by PrepareCancellation and read by WillBeCancelled.
    /// </summary>
    private bool forceCancellation = false;
    /// <summary>
    /// Saved form of the construction context, kept in step by the ConstructionContext setter;
    /// after loading it is used to find both the context entity and the planet to watch.
    /// </summary>
    private GameEntityGUID constructionContextGuid = GameEntityGUID.Zero;
    private IConstructible constructibleElement;
    /// <summary>
    /// Name that survives serialization; the ConstructibleElement getter compares it with the
    /// cached element and reloads the element when they differ.
    /// </summary>
    private StaticString constructibleElementName;
    private ICostResolutionContext privateConstructionContext;

    /// <summary>
    /// Creates one zero stock per cost, in the same order, e.g. costs [Industry 100, Dust 20] give
    /// stocks [Industry 0, Dust 0]; Bind also subscribes to planet events for the context.
    /// </summary>
    public Construction(GameEntityGUID guid, IConstructible constructibleElement, SimulationObject context, ICostResolutionContext constructionContext, GameEntityGUID[] additionalGUIDs)
    {
        this.GUID = guid;
        this.ConstructibleElement = constructibleElement;
        this.Bind(context, constructionContext);
        this.IsInProgress = false;
        this.WasInProgress = false;
        // A null cost list still gets an empty stock array, so later length comparisons have an
        // array to work with.
        if (constructibleElement.Costs == null)
        {
            this.CurrentStocks = new ResourceStock[0];
        }
        else
        {
            this.CurrentStocks = new ResourceStock[constructibleElement.Costs.Length];
            for (int i = 0; i < constructibleElement.Costs.Length; i++)
            {
                this.CurrentStocks[i] = new ResourceStock(constructibleElement.Costs[i].ResourceName, 0f);
            }
        }

        this.AdditionalGUIDs = additionalGUIDs;
    }

    /// <summary>
    /// Convenience overload that passes an empty array of additional GUIDs.
    /// </summary>
    public Construction(GameEntityGUID guid, IConstructible constructibleElement, SimulationObject context, ICostResolutionContext constructionContext) : this(guid, constructibleElement, context, constructionContext, new GameEntityGUID[0])
    {
    }

    /// <summary>
    /// Used before deserialization; the empty name keeps the getter from looking anything up until
    /// SerializeElements has read the real name.
    /// </summary>
    protected Construction()
    {
        this.constructibleElementName = StaticString.Empty;
    }

    public static readonly string ReadOnlyCategory = "CategoryConstruction";

    /// <summary>
    /// Each call's result is assigned back, so the same code serves both reading and writing a
    /// save.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.constructionContextGuid = serializer.SerializeAttribute<GameEntityGUID>("ConstructionContextGUID", this.constructionContextGuid);
        this.FailedToCompute = serializer.SerializeAttribute<bool>("FailedToCompute", this.FailedToCompute);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // On write, the resolved element's name is preferred, with the stored name as a fallback
        // when no element is resolved.
        this.constructibleElementName = serializer.SerializeElement<StaticString>("ConstructibleElementName", this.constructibleElement != null ? this.constructibleElement.Name : this.constructibleElementName);
        this.CurrentStocks = serializer.SerializeElement<ResourceStock>("CurrentStocks", this.CurrentStocks);
        // IsInProgress is read into the field directly so that WasInProgress is left untouched
        // and is serialized on the next line with its own value.
        this.isInProgress = serializer.SerializeElement<bool>("IsInProgress", this.isInProgress);
        this.WasInProgress = serializer.SerializeElement<bool>("WasInProgress", this.WasInProgress);
        this.IsAlreadyBoughtOut = serializer.SerializeElement<bool>("IsBuyout", this.IsAlreadyBoughtOut);
        this.ConsiderAsCompleted = serializer.SerializeElement<bool>("ConsiderAsCompleted", this.ConsiderAsCompleted);
        this.GuiLastProgress = serializer.SerializeElement<float>("GuiLastProgress", this.GuiLastProgress);
        // The context is written polymorphically; on read, a missing context leaves the field
        // unchanged, and OnLoadGame then recovers the context from constructionContextGuid.
        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            ISerializableConstructibleContext serializableConstructionContext = this.ConstructionContext as ISerializableConstructibleContext;
            serializer.SerializeElement<ISerializableConstructibleContext>("SerializableConstructibleContext", serializableConstructionContext, SerializationOption.Polymorphic);
        }
        else if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            ISerializableConstructibleContext serializableConstructionContext = null;
            serializableConstructionContext = serializer.SerializeElement<ISerializableConstructibleContext>("SerializableConstructibleContext", serializableConstructionContext);
            if (serializableConstructionContext != null)
            {
                // Assigned to the field rather than through the setter, so the
                // constructionContextGuid already read from the attributes is not overwritten.
                this.privateConstructionContext = serializableConstructionContext;
            }
        }

        this.AdditionalGUIDs = serializer.SerializeElement<GameEntityGUID>("AdditionalGUIDs", this.AdditionalGUIDs);
    }

    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    public GameEntityGUID[] AdditionalGUIDs
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the constructible element that determines this <see cref="Construction" />.
    /// </summary>
    public IConstructible ConstructibleElement
    {
        // Resolves lazily: when a name is set and the cached element is missing or carries another
        // name, the element is fetched from the repository service. If the lookup fails, a warning
        // is logged and null is cached, so the next call tries again. A found element is told that
        // this construction uses it. With an empty name, whatever is cached is returned, which is
        // null after Dispose.
        get
        {
            if (!StaticString.IsNullOrEmpty(this.constructibleElementName))
            {
                if (this.constructibleElement == null || this.constructibleElement.Name != this.constructibleElementName)
                {
                    IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
                    IConstructible newConstructibleElement;
                    if (!constructibleRepositoryService.TryGetValue(this.constructibleElementName, out newConstructibleElement))
                    {
                        Game.LogWarning("Could not retrieve Constructible {0}", new object[] { this.constructibleElementName });
                    }

                    this.constructibleElement = newConstructibleElement;
                    if (this.constructibleElement != null)
                    {
                        this.constructibleElement.NotifyConstructionUsage(this, true);
                    }
                }
            }
            return this.constructibleElement;
        }

        // Usage notifications fire only when the reference actually changes: the old element is
        // told it is released and the new one that it is used. The name is kept in step so that
        // serialization and the getter agree.
        private set
        {
            bool replace = this.constructibleElement != value;
            if (replace && this.constructibleElement != null)
            {
                this.constructibleElement.NotifyConstructionUsage(this, false);
            }

            this.constructibleElement = value;
            if (this.constructibleElement == null)
            {
                this.constructibleElementName = string.Empty;
            }
            else
            {
                this.constructibleElementName = value.Name;
            }

            if (replace && this.constructibleElement != null)
            {
                this.constructibleElement.NotifyConstructionUsage(this, true);
            }
        }
    }

    /// <inheritdoc />
    public bool ConsumeResourceSurplus
    {
        get
        {
            // An element that does not implement IResourceSurplusConsumer counts as not consuming
            // surplus.
            IResourceSurplusConsumer resourceSurplusConsumer = this.ConstructibleElement as IResourceSurplusConsumer;

            return resourceSurplusConsumer != null && resourceSurplusConsumer.ConsumeResourceSurplus;
        }
    }

    /// <summary>
    /// Gets the context in which this construction job is enqueued.
    /// </summary>
    public SimulationObject Context
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the construction context of this <see cref="Construction" />.
    /// </summary>
    public ICostResolutionContext ConstructionContext
    {
        get
        {
            return this.privateConstructionContext;
        }
        // A null context resets the GUID to Zero, which makes SubscribeToEvents and OnLoadGame
        // skip their repository lookups.
        private set
        {
            this.privateConstructionContext = value;
            if (value != null)
            {
                this.constructionContextGuid = value.GUID;
            }
            else
            {
                this.constructionContextGuid = GameEntityGUID.Zero;
            }
        }
    }

    /// <inheritdoc />
    public ICost[] Costs
    {
        get
        {
            // Null when the element cannot be resolved; IsInfinite, IsAlreadyInvested, GetProgress
            // and OnLoadGame all check for this.
            if (this.ConstructibleElement != null)
            {
                return this.ConstructibleElement.Costs;
            }

            return null;
        }
    }

    /// <inheritdoc />
    IStock[] ICostProvider.CurrentStocks
    {
        get
        {
            return this.CurrentStocks;
        }
    }

    /// <inheritdoc />
    public CostReduction[] CostReductions
    {
        get
        {
            return this.ConstructibleElement.CostReductions;
        }
    }

    public float BuyoutCostModifier
    {
        get
        {
            return this.ConstructibleElement.BuyoutCostModifier;
        }
    }

    /// <summary>
    /// Gets the current stock level for each element reqired to build this construction job.
    /// </summary>
    public ResourceStock[] CurrentStocks
    {
        // Entry i holds the amount gathered for Costs[i]; OnLoadGame realigns the array when the
        // lengths differ.
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets a value that indicates if the construction job is bought out.
    /// </summary>
    public bool IsAlreadyBoughtOut
    {
        get;
        set;
    }

    /// <summary>
    /// Gets a value that indicates if the construction job is actually in progress.
    /// </summary>
    public bool IsInProgress
    {
        get
        {
            return this.isInProgress;
        }

        // Every assignment shifts the previous value into WasInProgress. From false, setting true
        // gives Was=false and Is=true; setting true again gives Was=true and Is=true.
        set
        {
            this.WasInProgress = this.isInProgress;
            this.isInProgress = value;
        }
    }

    /// <summary>
    /// Gets a value that indicates if the construction job costs are infinite.
    /// </summary>
    public bool IsInfinite
    {
        // True as soon as any cost is an InfiniteCost; null costs count as finite.
        get
        {
            if (this.Costs == null)
            {
                return false;
            }

            for (int i = 0; i < this.Costs.Length; i++)
            {
                ICost cost = this.Costs[i];
                if (cost is InfiniteCost)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value that indicates if this construction has been invested during last treasury update.
    /// </summary>
    public bool IsAlreadyInvested
    {
        // True when any finite, non-instant cost has a stock above float.Epsilon. For example,
        // costs [instant Industry, Dust] with stocks [5, 0] give false, because the instant entry
        // is skipped. A length mismatch is only logged, and the loop stops at the shorter array.
        get
        {
            if (this.Costs == null)
            {
                return false;
            }

            if (this.CurrentStocks == null)
            {
                return false;
            }

            if (this.Costs.Length != this.CurrentStocks.Length)
            {
                Game.LogWarning("{0} {1} has an invalid array of costs. Has {2}, should be {3}.", new object[]
                    {
                        this.GetType(),
                        this.ConstructibleElement.Name,
                        this.CurrentStocks.Length,
                        this.Costs.Length
                    });
            }

            for (int i = 0; i < this.Costs.Length && i < this.CurrentStocks.Length; i++)
            {
                ICost cost = this.Costs[i];

                if (cost is InfiniteCost)
                {
                    continue;
                }

                if (cost.Instant)
                {
                    continue;
                }

                ResourceStock resourceStock = this.CurrentStocks[i];

                if (resourceStock.Stock > float.Epsilon)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Gets a value that indicates if this <see cref="Construction" /> was in progress, least time a state transition was computed.
    /// </summary>
    public bool WasInProgress
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets or sets a value that is used only by the GUI to update the monitoring progress bar.
    /// </summary>
    public float GuiLastProgress
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value that indicates if this <see cref="Construction" /> can be considered as completed regardless of its current stock levels.
    /// </summary>
    public bool ConsiderAsCompleted
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value that indicates if this <see cref="Construction" /> failed to compute during the construction update.
    /// </summary>
    public bool FailedToCompute
    {
        get;
        set;
    }

    /// <summary>
    /// Computes the global progress of this construction.
    /// </summary>
    /// <returns></returns>
    public float GetProgress()
    {
        // Divides the summed stock by the summed production cost over the non-instant costs, each
        // cost resolved by DepartmentOfTheTreasury against the construction context. Costs of 100
        // and 50 with stocks of 30 and 20 give 50/150, about 0.33. The result is 1 when the job is
        // ConsiderAsCompleted, when Costs is null, or when the total is not positive, for example
        // when every cost is instant.
        if (!this.ConsiderAsCompleted)
        {
            float total = 0f;
            float current = 0f;
            if (this.Costs == null)
            {
                return 1f;
            }

            for (int i = 0; i < this.Costs.Length && i < this.CurrentStocks.Length; i++)
            {
                ICost cost = this.Costs[i];

                ResourceStock resourceStock = this.CurrentStocks[i];
                // The assert checks that the stock at index i really belongs to cost i.
                Game.Assert(cost.ResourceName == resourceStock.ResourceName);
                if (!cost.Instant)
                {
                    total += DepartmentOfTheTreasury.GetProductionCost(this.ConstructionContext, cost);
                    current += resourceStock.Stock;
                }
            }

            if (total > 0)
            {
                return current / total;
            }
        }

        return 1f;
    }

    /// <summary>
    /// Because SubscribeToEvents returns early while a planet is cached, switching to another
    /// context's planet needs Unbind first.
    /// </summary>
    public virtual void Bind(SimulationObject context, ICostResolutionContext constructionContext)
    {
        this.Context = context;
        this.ConstructionContext = constructionContext;
        this.SubscribeToEvents();
    }

    /// <summary>
    /// Unsubscribes while the planet is still known, then clears the contexts, which also resets
    /// the context GUID to Zero.
    /// </summary>
    public virtual void Unbind()
    {
        this.UnsubscribeFromEvents();
        this.Context = null;
        this.ConstructionContext = null;
    }

    /// <summary>
    /// Releasing the element goes through the setter, so the element is notified that it is no
    /// longer used; the stocks are emptied as well.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual void OnLoad()
    {
    }

    /// <summary>
    /// When no context came back from the save, the entity is looked up by its saved GUID and that
    /// entity's Empire becomes Context. Otherwise the restored serializable context gets its own
    /// OnLoadGame call.
    /// </summary>
    public virtual void OnLoadGame(Game game)
    {
        if (this.ConstructionContext == null)
        {
            if (this.constructionContextGuid.IsValid)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                IGameEntity gameEntity;
                if (gameEntityRepositoryService.TryGetValue(this.constructionContextGuid, out gameEntity))
                {
                    ICostResolutionContext constructionContext = gameEntity as ICostResolutionContext;
                    Game.Assert(constructionContext != null, "ConstructionContext is not of type IConstructionContext.");
                    this.SetContext(constructionContext.Empire, constructionContext);
                }

                Game.AssertNotNull(this.Context);
                Game.AssertNotNull(this.ConstructionContext);
            }
        }
        else
        {
            ISerializableConstructibleContext serializableConstructionContext = this.ConstructionContext as ISerializableConstructibleContext;
            if (serializableConstructionContext != null)
            {
                serializableConstructionContext.OnLoadGame(game);
            }
        }

        // Runs after the context is restored, because the planet lookup depends on
        // constructionContextGuid.
        this.SubscribeToEvents();
        // Stocks are realigned by resource name rather than by index, and costs with no match
        // start at zero. For example, saved [Industry 40] with costs now [Industry, Dust] gives
        // [Industry 40, Dust 0]. A stock whose length already matches but whose order differs is
        // not touched.
        if (this.ConstructibleElement != null && this.Costs != null && this.CurrentStocks.Length != this.Costs.Length)
        {
            Game.LogWarning("{0} {1} has an invalid array of costs. Resizing from {2} to {3}.", new object[]
                {
                    this.GetType(),
                    this.ConstructibleElement.Name,
                    this.CurrentStocks.Length,
                    this.Costs.Length
                });
            var newCurrentStock = new ResourceStock[this.Costs.Length];
            for (int i = 0; i < this.Costs.Length; i++)
            {
                StaticString resourceName = this.Costs[i].ResourceName;
                newCurrentStock[i] = new ResourceStock(resourceName, 0f);
                for (int j = 0; j < this.CurrentStocks.Length; j++)
                {
                    if (this.CurrentStocks[j].ResourceName == resourceName)
                    {
                        newCurrentStock[i].Stock = this.CurrentStocks[j].Stock;
                        // Zeroing the matched old stock means that a second cost with the same
                        // resource name picks up 0 rather than a copy of the same amount.
                        this.CurrentStocks[j].Stock = 0f;
                        break;
                    }
                }
            }

            this.CurrentStocks = newCurrentStock;
        }
    }

    /// <summary>
    /// Computes if this <see cref="Construction" /> must be cancelled.
    /// </summary>
    /// <returns>True if this construction must be canceled, false otherwise.</returns>
    public virtual bool WillBeCancelled()
    {
        // Prerequisites are checked with the Cancel flag against the construction context's
        // simulation object; a failing check cancels the job whether or not cancellation was
        // forced. This needs a non-null ConstructionContext.
        if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.ConstructionContext.SimulationObject, this.ConstructibleElement, ConstructionFlags.Cancel))
        {
            return true;
        }

        return this.forceCancellation;
    }

    /// <summary>
    /// Indicates that this <see cref="Construction" /> will be cancelled at the next construction simulation step.
    /// </summary>
    public void PrepareCancellation()
    {
        this.forceCancellation = true;
    }

    public override string ToString()
    {
        return "Construction #" + this.GUID + " (" + this.constructibleElementName + ")";
    }

    /// <summary>
    /// Unlike Bind, this does not subscribe; OnLoadGame calls SubscribeToEvents itself afterwards.
    /// </summary>
    internal void SetContext(SimulationObject context, ICostResolutionContext constructionContext)
    {
        this.Context = context;
        this.ConstructionContext = constructionContext;
    }

    /// <summary>
    /// Goes through the setter, so usage notifications fire; CurrentStocks is not resized here.
    /// </summary>
    internal void SwapConstructibleElement(IConstructible newElement)
    {
        this.ConstructibleElement = newElement;
    }

    protected virtual void Dispose(bool disposing)
    {
        this.ConstructibleElement = null;
        this.CurrentStocks = new ResourceStock[0];
    }

    /// <summary>
    /// The context GUID may name either a Planet or a ColonizedPlanet, and in the second case the
    /// colonized planet's Planet is watched.
    /// </summary>
    protected virtual void SubscribeToEvents()
    {
        if (this.planet != null)
        {
            return;
        }

        if (this.constructionContextGuid.IsValid)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            ColonizedPlanet colonizedPlanet;
            if (!gameEntityRepositoryService.TryGetValue<Planet>(this.constructionContextGuid, out this.planet) && gameEntityRepositoryService.TryGetValue<ColonizedPlanet>(this.constructionContextGuid, out colonizedPlanet))
            {
                this.planet = colonizedPlanet.Planet;
            }
        }

        if (this.planet != null)
        {
            this.planet.OnPlanetDestroyed += this.Planet_OnPlanetDestroyedOrDecolonized;
            this.planet.OnPlanetDecolonized += this.Planet_OnPlanetDestroyedOrDecolonized;
        }
    }

    protected virtual void UnsubscribeFromEvents()
    {
        // Clearing the cached planet lets a later SubscribeToEvents look the planet up again.
        if (this.planet != null)
        {
            this.planet.OnPlanetDestroyed -= this.Planet_OnPlanetDestroyedOrDecolonized;
            this.planet.OnPlanetDecolonized -= this.Planet_OnPlanetDestroyedOrDecolonized;
            this.planet = null;
        }
    }

    /// <summary>
    /// Cancels through the empire's DepartmentOfIndustry, passing the entity found at the context's
    /// stock location; nothing happens if that entity is not in the repository.
    /// </summary>
    protected void Planet_OnPlanetDestroyedOrDecolonized(object sender, System.EventArgs e)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity;
        if (gameEntityRepositoryService.TryGetValue(this.ConstructionContext.StockLocation.GUID, out gameEntity))
        {
            Empire empire = this.ConstructionContext.Empire;
            Game.AssertNotNull(empire);

            DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
            Game.AssertNotNull(departmentOfIndustry);
            departmentOfIndustry.ClientCancelConstruction(this, gameEntity);
        }
    }

    /// <summary>
    /// Returns 0 when there is no context, when the job is already bought out or infinite, or when
    /// the element has the NoBuyout tag; otherwise the treasury's bonus-adjusted buyout cost for
    /// the resource is returned.
    /// </summary>
    private float GetBuyoutCostFor(string resourceName)
    {
        if (this.ConstructionContext == null)
        {
            return 0f;
        }

        if (this.IsAlreadyBoughtOut || this.IsInfinite)
        {
            return 0f;
        }

        if (this.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
        {
            return 0f;
        }

        return DepartmentOfTheTreasury.GetBuyoutCostWithBonus(this.ConstructionContext, this, resourceName);
    }

    /// <summary>
    /// Returns the stock location GUID as a number, or 0 when there is no context.
    /// </summary>
    private ulong GetQueueProvider()
    {
        if (this.ConstructionContext == null)
        {
            return 0ul;
        }

        return (ulong) this.ConstructionContext.StockLocation.GUID;
    }
}
