using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Class that represents a route that a Trading Company will follow to gather resources.
/// </summary>
public class TradingRoute : ISerializable
{
    /// <summary>
    /// Set by Load from the stored GUIDs or through the property setters. These references are not
    /// serialized.
    /// </summary>
    private TradingCompanyStructure privateTradingCompanyHeadquartersStructure;
    private TradingCompanyStructure privateTradingCompanySubsidiaryStructure;
    private TradingCompany tradingCompany;

    private Cyrotor.WeakReference<IPositioningService> positioningService;
    private NodePosition[] path;
    private ResourceIncome privateLeechedResourceIncome = new ResourceIncome();
    private ResourceIncome rawResourceIncome = new ResourceIncome();
    private ResourceIncome resourceIncome = new ResourceIncome();
    private Dictionary<int, ResourceIncome> leechedIncomeByEmpireIndex = new Dictionary<int, ResourceIncome>();
    /// <summary>
    /// These GUIDs are what gets saved. The structure setters keep them in step when given a
    /// non-null value.
    /// </summary>
    private GameEntityGUID tradingCompanyHeadquartersStructureGUID;
    private GameEntityGUID tradingCompanySubsidiaryStructureGUID;
    /// <summary>
    /// One context is shared by every route, so UpdateLengthModifier locks it and clears it before
    /// use.
    /// </summary>
    private static InterpreterContext interpreterContext = new InterpreterContext();

    #region Constructors
    /// <summary>
    /// Path must be assigned before the blockade is built, because the TradingRouteBlockade
    /// constructor sizes its node array from Path.Length.
    /// </summary>
    public TradingRoute(NodePosition[] path, GameEntityGUID headquartersGUID, GameEntityGUID subsidiaryGUID)
        : this()
    {
        this.Path = path;
        this.tradingCompanyHeadquartersStructureGUID = headquartersGUID;
        this.tradingCompanySubsidiaryStructureGUID = subsidiaryGUID;
        this.Blockade = new TradingRouteBlockade(this);
        // This makes the first update pass compute the blockade. Until then every NodeInfo entry
        // is null.
        this.BlockadeDirty = true;
        // Sets IncomeEfficiency to -1 and empties all incomes until ComputeIncome runs.
        this.ClearResourceIncome();
    }

    /// <summary>
    /// Used for deserialization. Blockade, the path and the structures stay null until
    /// SerializeElements and Load have run.
    /// </summary>
    public TradingRoute()
    {
    }

    #endregion

    #region ISerializable Members

    /// <summary>
    /// Structures are stored only by GUID, and the owning company is not stored at all. Both are
    /// restored by Load.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.IncomeDirty = serializer.SerializeAttribute("IncomeDirty", this.IncomeDirty);
        this.BlockadeDirty = serializer.SerializeAttribute("BlockadeDirty", this.BlockadeDirty);
        this.IsDisabled = serializer.SerializeAttribute("IsDisabled", this.IsDisabled);
        this.LengthModifier = serializer.SerializeAttribute("LengthModifier", this.LengthModifier);
        this.tradingCompanyHeadquartersStructureGUID = serializer.SerializeAttribute("HeadquartersStructureGUID", this.tradingCompanyHeadquartersStructureGUID);
        this.tradingCompanySubsidiaryStructureGUID = serializer.SerializeAttribute("SubsidiaryStructureGUID", this.tradingCompanySubsidiaryStructureGUID);
    }

    /// <summary>
    /// The leeched total is not written here. ComputeIncome rebuilds it through SetLeechedIncome.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.path = serializer.SerializeElement("Path", this.path);
        this.resourceIncome = serializer.SerializeElement("ResourceIncome", this.resourceIncome);
        this.leechedIncomeByEmpireIndex = serializer.SerializeElement("LeechedIncomeByEmpireIndex", this.leechedIncomeByEmpireIndex);
        this.rawResourceIncome = serializer.SerializeElement("RawResourceIncome", this.rawResourceIncome);
        this.Blockade = serializer.SerializeElement<TradingRouteBlockade>("Blockade", this.Blockade);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the <see cref="TradingCompany"/> that owns this trading route.
    /// </summary>
    public TradingCompany TradingCompany
    {
        get { return this.tradingCompany; }
    }

    /// <summary>
    /// Gets the blockade information for this <see cref="TradingRoute"/>.
    /// </summary>
    public TradingRouteBlockade Blockade { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="TradingRoute"/> is disabled.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="TradingRoute"/> is blockaded.
    /// </summary>
    public bool IsBlockaded
    {
        get { return this.Blockade.IsBlockaded; }
    }

    /// <summary>
    /// Gets or sets the length modifier for this <see cref="TradingRoute"/>.
    /// </summary>
    public float LengthModifier { get; set; }

    /// <summary>
    /// Gets or sets the path, i.e., the series of <see cref="NodePosition">nodes</see> that compose this trading route.
    /// </summary>
    public NodePosition[] Path
    {
        get { return this.path; }
        set { this.path = value; }
    }

    /// <summary>
    /// Gets the resource that this <see cref="TradingRoute"/> produces.
    /// </summary>
    public ResourceIncome ResourceIncome
    {
        get { return resourceIncome; }
    }

    /// <summary>
    /// Gets the resource that this <see cref="TradingRoute"/> can produce, without modifications based on efficiency and blockades.
    /// </summary>
    public ResourceIncome RawResourceIncome
    {
        get { return rawResourceIncome; }
    }

    /// <summary>
    /// Gets the resource that this trading route is leeching because of its <see cref="Blockade"/>s
    /// </summary>
    public ResourceIncome LeechedResourceIncome
    {
        get { return privateLeechedResourceIncome; }
    }

    /// <summary>
    /// Gets a map of resources being leeched because of this <see cref="TradingRoute"/>'s <see cref="Blockade"/>s.
    /// </summary>
    public Dictionary<int, ResourceIncome> LeechedIncomeByEmpireIndex
    {
        get { return leechedIncomeByEmpireIndex; }
    }

    /// <summary>
    /// Gets the <see cref="GameNode"/> associated with the head quartern structure.
    /// </summary>
    public GameNode TradingCompanyHeadquarterGameNode
    {
        // Needs the headquarters structure to be set, which Load or the setter does.
        get { return this.PositioningService.GetGameNode(this.TradingCompanyHeadquartersNodePosition); }
    }

    /// <summary>
    /// Gets the <see cref="GameNode"/> associated with the subsidiary structure.
    /// </summary>
    public GameNode TradingCompanySubsidiaryGameNode
    {
        get { return this.PositioningService.GetGameNode(this.TradingCompanySubsidiaryNodePosition); }
    }

    /// <summary>
    /// Gets the <see cref="NodePosition"/> of the head quartern structure.
    /// </summary>
    public NodePosition TradingCompanyHeadquartersNodePosition
    {
        get { return this.TradingCompanyHeadquartersStructure.NodePosition; }
    }

    /// <summary>
    /// Gets the <see cref="NodePosition"/> of the subsidiary structure.
    /// </summary>
    public NodePosition TradingCompanySubsidiaryNodePosition
    {
        get { return this.TradingCompanySubsidiaryStructure.NodePosition; }
    }

    /// <summary>
    /// Gets or sets the head quartern structure.
    /// </summary>
    public TradingCompanyStructure TradingCompanyHeadquartersStructure
    {
        get
        {
            return this.privateTradingCompanyHeadquartersStructure;
        }

        // Assigning null keeps the old GUID, so the GUID still names the structure after Release.
        set
        {
            this.privateTradingCompanyHeadquartersStructure = value;
            if (value != null)
            {
                this.tradingCompanyHeadquartersStructureGUID = value.GUID;
            }
        }
    }

    /// <summary>
    /// Gets or sets the subsidiary structure.
    /// </summary>
    public TradingCompanyStructure TradingCompanySubsidiaryStructure
    {
        get
        {
            return this.privateTradingCompanySubsidiaryStructure;
        }

        set
        {
            this.privateTradingCompanySubsidiaryStructure = value;
            if (value != null)
            {
                this.tradingCompanySubsidiaryStructureGUID = value.GUID;
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the <see cref="Blockade"/> property is dirty on this <see cref="TradingRoute"/>.
    /// </summary>
    public bool BlockadeDirty { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the <see cref="ResourceIncome" /> property is dirty on this <see cref="TradingRoute"/>.
    /// </summary>
    public bool IncomeDirty { get; set; }

    /// <summary>
    /// Gets the efficiency for this trading route when computing the resource <see cref="ResourceIncome"/>.
    /// </summary>
    public float IncomeEfficiency { get; private set; }

    /// <summary>
    /// Gets the <see cref="IPositioningService"/>.
    /// </summary>
    private IPositioningService PositioningService
    {
        get
        {
            // The weak reference is fetched again whenever the service has been collected or
            // replaced.
            if (this.positioningService == null || this.positioningService.Target == null)
            {
                this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
            }

            Game.AssertNotNull(this.positioningService);
            Game.AssertNotNull(this.positioningService.Target);
            return this.positioningService.Target;
        }
    }

    #endregion

    /// <summary>
    /// Clears the static <see cref="InterpreterContext"/> used for trading route length modifier calculations.
    /// </summary>
    public static void ClearStaticInterpreter()
    {
        if (interpreterContext != null)
        {
            interpreterContext.Clear();
        }
    }

    /// <summary>
    /// Loads this trading route after deserialization.
    /// </summary>
    /// <param name="tradingCompany">
    /// The <see cref="TradingCompany"/> that owns this <see cref="TradingRoute"/>.
    /// </param>
    public void Load(TradingCompany tradingCompany)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        if (gameEntityRepositoryService.TryGetValue<TradingCompanyStructure>(this.tradingCompanyHeadquartersStructureGUID, out this.privateTradingCompanyHeadquartersStructure))
        {
            this.privateTradingCompanyHeadquartersStructure.TradingRoutes.Add(this);
        }
        else
        {
            Game.LogError("Could not retrieve entity #{0}", this.tradingCompanyHeadquartersStructureGUID);
        }

        if (gameEntityRepositoryService.TryGetValue<TradingCompanyStructure>(this.tradingCompanySubsidiaryStructureGUID, out this.privateTradingCompanySubsidiaryStructure))
        {
            this.privateTradingCompanySubsidiaryStructure.TradingRoutes.Add(this);
        }
        else
        {
            Game.LogError("Could not retrieve entity #{0}", this.tradingCompanySubsidiaryStructureGUID);
        }

        this.tradingCompany = tradingCompany;
    }

    /// <summary>
    /// Finds the <see cref="TradingRouteBlockadedNodeInfo"/> for the specified <see cref="NodePosition">node</see>.
    /// </summary>
    /// <param name="node">
    /// The node position.
    /// </param>
    public TradingRouteBlockadedNodeInfo FindBlockadeInfo(NodePosition node)
    {
        int nodeIndex = -1;
        for (int i = 0; i < this.path.Length && nodeIndex == -1; i++)
        {
            if (node == this.path[i])
            {
                nodeIndex = i;
            }
        }

        // The lower bound rejects -1, which means the node was not found.
        if (0 <= nodeIndex && nodeIndex < this.path.Length)
        {
            return this.Blockade[nodeIndex];
        }

        return null;
    }

    /// <summary>
    /// Updates the blockade for this <see cref="TradingRoute"/>.
    /// </summary>
    /// <param name="owner">
    /// The owner of this <see cref="TradingRoute"/>.
    /// </param>
    public void UpdateBlockade(Empire owner)
    {
        // The old state is copied out first because Blockade.UpdateBlockade replaces the whole
        // NodeInfo array with fresh objects.
        bool blockadeIsBeingSoftBlockaded = this.Blockade.IsBeingSoftBlockaded;
        bool[] nodeIsBeingSoftBlockaded = new bool[this.Path.Length];
        if (this.Blockade != null)
        {
            for (int i = 0; i < this.Path.Length; i++)
            {
                nodeIsBeingSoftBlockaded[i] = this.Blockade[i] != null && this.Blockade[i].IsBeingSoftBlockaded;
            }
        }
        else
        {
            Array.Clear(nodeIsBeingSoftBlockaded, 0, nodeIsBeingSoftBlockaded.Length);
        }

        this.Blockade.UpdateBlockade(owner, this.Path);

        if (blockadeIsBeingSoftBlockaded != this.Blockade.IsBeingSoftBlockaded)
        {
            for (int i = 0; i < this.Path.Length; i++)
            {
                // Safe to dereference here, because Blockade.UpdateBlockade fills every entry of
                // the new array.
                bool isSoftBlockaded = this.Blockade[i].IsBeingSoftBlockaded;
                if (nodeIsBeingSoftBlockaded[i] != isSoftBlockaded)
                {
                    GameNode gameNode = this.PositioningService.GetGameNode(this.Path[i]);
                    EventOnGameNode ev = null;
                    if (isSoftBlockaded)
                    {
                        ev = new EventTradingBlockade(owner, gameNode);
                    }
                    else
                    {
                        ev = new EventTradingBlockadeEnded(owner, gameNode);
                    }

                    Services.GetService<IEventService>().Notify(ev);
                }
            }
        }

        // The income is marked dirty while a soft blockade exists, and also when a blockade ends.
        if (this.Blockade.IsBeingSoftBlockaded || blockadeIsBeingSoftBlockaded)
        {
            this.IncomeDirty = true;
        }
    }

    /// <summary>
    /// Updates the trading route length modifier using the provided trading company.
    /// </summary>
    /// <param name="tradingCompany">
    /// The trading company to compute luxury length modifiers for.
    /// </param>
    public void UpdateLengthModifier(TradingCompany tradingCompany)
    {
        if (DepartmentOfCommerce.TradingRouteLengthModifierTokens == null)
        {
            return;
        }

        Game.AssertNotNull(this.Path);
        lock (interpreterContext)
        {
            // Clearing first keeps values registered for a previous route out of this evaluation.
            interpreterContext.Clear();
            interpreterContext.Register("PathLength", this.Path.Length);
            interpreterContext.Register("TradingCompany", tradingCompany.SimulationObject);
            try
            {
                // Unboxing with (float) requires the result to be a boxed float. Any other type
                // throws and is caught below.
                this.LengthModifier = (float)Interpreter.Execute(DepartmentOfCommerce.TradingRouteLengthModifierTokens, interpreterContext);
            }
            catch (Exception e)
            {
                Game.LogException(e);
            }
        }
    }

    /// <summary>
    /// Computes the resource income for this trading route.
    /// </summary>
    public void ComputeIncome()
    {
        this.ClearResourceIncome();

        if (this.IsDisabled)
        {
            return;
        }

        this.ComputeRawResourceIncome();

        float remainingEfficiency = 1.0f;
        if (this.Blockade.IsBeingSoftBlockaded)
        {
            TradingRouteBlockadedNodeInfo nodeInfo = null;

            // check a blockade on the HQ or the subsidiary structure first
            if (this.Blockade.IsBeingSoftBlockadedOnHQ)
            {
                nodeInfo = this.Blockade.HeadquarterInfo;
            }
            else if (this.Blockade.IsBeingSoftBlockadedOnSubsidiary)
            {
                nodeInfo = this.Blockade.SubsidiaryInfo;
            }

            if (nodeInfo != null)
            {
                // An endpoint blockade leeches its full potential ratio, uncapped, and leaves the
                // owner nothing. With a potential of 0.4, the blockader gets 0.4 of the raw income
                // and the route gets 0.
                nodeInfo.EffectiveSoftBlockadeLeechRatio = nodeInfo.PotentialSoftBlockadeLeechRatio;
                this.SetLeechedIncome(nodeInfo.LostIncome, nodeInfo.IsBeingSoftBlockadedByEmpireIndex, nodeInfo.EffectiveSoftBlockadeLeechRatio);
                remainingEfficiency = 0.0f;
            }
            else
            {
                // if no blockade on either structure, we check all the nodes in the route
                for (int i = 1; i < this.Blockade.NodeInfo.Length - 1; i++)
                {
                    nodeInfo = this.Blockade.NodeInfo[i];
                    if (nodeInfo != null && nodeInfo.IsBeingSoftBlockaded)
                    {
                        float leechRatio = Math.Min(nodeInfo.PotentialSoftBlockadeLeechRatio, remainingEfficiency);
                        if (leechRatio <= 0.0f)
                        {
                            // Nodes with a zero or negative potential are skipped, and their
                            // effective ratio is left at its default.
                            continue;
                        }

                        nodeInfo.EffectiveSoftBlockadeLeechRatio = leechRatio;
                        this.SetLeechedIncome(nodeInfo.LostIncome, nodeInfo.IsBeingSoftBlockadedByEmpireIndex, leechRatio);
                        remainingEfficiency -= leechRatio;
                        if (remainingEfficiency <= 0.0f)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // The value is 1 when there is no soft blockade, otherwise the part not leeched. It is -1
        // only on the disabled path above.
        this.IncomeEfficiency = remainingEfficiency;
        // The final income is raw times efficiency. For example, raw 10 with efficiency 0.2 gives
        // 2.
        this.ResourceIncome.Set(this.RawResourceIncome, remainingEfficiency);
    }

    /// <summary>
    /// Marks the path of colonized star systems as dirty for income.
    /// </summary>
    public void MarkPathAsDirty()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        for (int i = 0; i < this.Path.Length; i++)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(this.Path[i]))
            {
                colonizedStarSystem.IntermediateTradingRouteIncomeDirty = true;
            }
        }
    }

    /// <summary>
    /// Releases resources owned by this trading route.
    /// </summary>
    public void Release()
    {
        this.tradingCompany = null;
        if (this.TradingCompanyHeadquartersStructure != null)
        {
            this.TradingCompanyHeadquartersStructure.TradingRoutes.Remove(this);
            this.TradingCompanyHeadquartersStructure = null;
        }

        if (this.TradingCompanySubsidiaryStructure != null)
        {
            this.TradingCompanySubsidiaryStructure.TradingRoutes.Remove(this);
            this.TradingCompanySubsidiaryStructure = null;
        }
    }

    /// <summary>
    /// Requires both structures and the owning company to be set, which happens in Load. For
    /// example, 4 from the headquarters plus 6 from the subsidiary gives 10. A LengthModifier of
    /// 1.5 makes that 15, and a resource efficiency of 1.2 makes it 18.
    /// </summary>
    private void ComputeRawResourceIncome()
    {
        this.RawResourceIncome.ClearItems();
        this.RawResourceIncome.Add(this.TradingCompanyHeadquartersStructure.ResourceIncome);
        this.RawResourceIncome.Add(this.TradingCompanySubsidiaryStructure.ResourceIncome);
        this.RawResourceIncome.Multiply(this.LengthModifier);
        for (int i = 0; i < DepartmentOfCommerce.TradingRouteIncomeResources.Length; i++)
        {
            StaticString resourceName = DepartmentOfCommerce.TradingRouteIncomeResources[i];
            // Only resources already present are scaled, so the efficiency property is read only
            // for them.
            if (!this.RawResourceIncome.ContainsItem(resourceName))
            {
                continue;
            }

            // A resource named X reads the property "TradingRouteIncomeEfficiency_X" from the
            // company.
            StaticString resourcePropertyName = "TradingRouteIncomeEfficiency_" + (string)resourceName;
            float resourceEfficiency = this.tradingCompany.GetPropertyValue(resourcePropertyName);
            this.RawResourceIncome.Multiply(resourceName, resourceEfficiency);
        }
    }

    /// <summary>
    /// The node's own income object is overwritten with raw times ratio, then added to the
    /// per-empire map and to the route total. Both asserts require a real empire index and a
    /// non-negative ratio.
    /// </summary>
    private void SetLeechedIncome(ResourceIncome leechedIncome, int empireIndex, float leechRatio)
    {
        Game.Assert(empireIndex != -1, "Invalid trade route leeching empire index");
        Game.Assert(leechRatio >= 0.0f, "Invalid trade route leech ratio: {0}", leechRatio);
        leechedIncome.Set(this.RawResourceIncome, leechRatio);

        if (this.LeechedIncomeByEmpireIndex.ContainsKey(empireIndex))
        {
            this.LeechedIncomeByEmpireIndex[empireIndex].Add(leechedIncome);
        }
        else
        {
            ResourceIncome empireLeechedIncome = new ResourceIncome();
            empireLeechedIncome.Add(leechedIncome);
            this.LeechedIncomeByEmpireIndex[empireIndex] = empireLeechedIncome;
        }

        this.privateLeechedResourceIncome.Add(leechedIncome);
    }

    private void ClearResourceIncome()
    {
        // -1 marks an efficiency that has not been computed, or a route that is disabled.
        this.IncomeEfficiency = -1.0f;
        this.resourceIncome.ClearItems();
        this.rawResourceIncome.ClearItems();
        this.leechedIncomeByEmpireIndex.Clear();
        this.privateLeechedResourceIncome.ClearItems();
    }
}
