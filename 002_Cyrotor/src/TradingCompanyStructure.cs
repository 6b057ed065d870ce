/*
 * Describes a trading company structure at a node position, with its owner index, its own resource
 * income and the trading routes that pass through it. It serializes its identity, state flags and
 * income. It finds its supporting entity, owner empire and owning company through game services,
 * and it can tear down its routes, updating each affected company's route counts and refreshing
 * that company.
 */
using Cyrotor.Extensions;
using System;
using System.Collections.Generic;
using Cyrotor.Serialization;

public class TradingCompanyStructure : ISerializable, IGameEntity, INodePositionProvider
{
    /// <summary>
    /// The serialization methods here neither read nor write this list, TurnWhenCreated or
    /// IncomeDirtyForExternals.
    /// </summary>
    public List<TradingRoute> TradingRoutes = new List<TradingRoute>();

    private ResourceIncome resourceIncome = new ResourceIncome();

    public TradingCompanyStructure(TradingCompanyStructureType tradingCompanyStructureType, GameEntityGUID tradingCompanyStructureGuid, NodePosition nodePosition, int turnWhenCreated, int ownerIndex, GameEntityGUID starSystemImprovementGUID)
    {
        this.TradingCompanyStructureType = tradingCompanyStructureType;
        this.GUID = tradingCompanyStructureGuid;
        this.NodePosition = nodePosition;
        this.TurnWhenCreated = turnWhenCreated;
        this.EmpireOwnerIndex = ownerIndex;
        this.ImprovementGUID = starSystemImprovementGUID;
        // A constructed structure starts dirty, whereas a deserialized one takes the saved flag.
        this.IncomeDirty = true;
    }

    /// <summary>
    /// Leaves every property at its default until serialization fills it.
    /// </summary>
    protected TradingCompanyStructure()
    {
    }

    #region ISerializable

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // The GUID is stored as a ulong and cast back on reading.
        this.GUID = (GameEntityGUID)serializer.SerializeAttribute<ulong>("GUID", (ulong)this.GUID);
        this.NodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.NodePosition);
        this.TradingCompanyStructureType = serializer.SerializeAttribute<TradingCompanyStructureType>("TradingCompanyStructureType", TradingCompanyStructureType);
        this.IncomeDirty = serializer.SerializeAttribute<bool>("IncomeDirty", IncomeDirty);
        this.EmpireOwnerIndex = serializer.SerializeAttribute<int>("EmpireOwnerIndex", this.EmpireOwnerIndex);
        this.IsDisabled = serializer.SerializeAttribute<bool>("IsDisabled", this.IsDisabled);
        this.IsLost = serializer.SerializeAttribute<bool>("IsLost", this.IsLost);
        this.TurnsBeforeDestruction = serializer.SerializeAttribute<int>("TurnsBeforeDestruction", this.TurnsBeforeDestruction);
        this.SupportingGameEntityGUID = serializer.SerializeAttribute<GameEntityGUID>("SupportingGameEntityGUID", this.SupportingGameEntityGUID);
        this.ImprovementGUID = serializer.SerializeAttribute<GameEntityGUID>("ImprovementGUID", this.ImprovementGUID);
    }

    /// <summary>
    /// Derived types can override this to serialize more elements.
    /// </summary>
    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.resourceIncome = serializer.SerializeElement<ResourceIncome>("ResourceIncome", this.resourceIncome);
    }

    #endregion

    #region IGameEntity

    public GameEntityGUID GUID { get; private set; }

    #endregion

    public NodePosition NodePosition { get; set; }

    public int EmpireOwnerIndex { get; private set; }

    /// <summary>
    /// Contains the set of resource that are produced by this structure, alongside with their amount.
    /// </summary>
    public ResourceIncome ResourceIncome
    {
        get
        {
            return this.resourceIncome;
        }
    }

    public bool IncomeDirty { get; set; }

    public bool IncomeDirtyForExternals { get; set; }

    public GameEntityGUID SupportingGameEntityGUID { get; set; }

    public GameEntityGUID ImprovementGUID { get; set; }

    public TradingCompanyStructureType TradingCompanyStructureType { get; private set; }

    public int TurnWhenCreated { get; private set; }

    public bool IsDisabled { get; set; }

    public bool IsLost { get; set; }

    public int TurnsBeforeDestruction { get; set; }

    public IGameEntity GetSupportingEntity()
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        IGameEntity gameEntity;
        // When the lookup fails, an error is logged and gameEntity is returned as the lookup left
        // it.
        if (!gameEntityRepositoryService.TryGetValue(this.SupportingGameEntityGUID, out gameEntity))
        {
            Game.LogError("Could not retrieve entity #{0}", this.SupportingGameEntityGUID);
        }
        return gameEntity;
    }

    public Empire GetOwnerEmpire()
    {
        // Unlike TradingCompany.GetEmpire, this does not assert on the game service or the game.
        var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game game = gameService.Game as Game;
        return game.Empires[this.EmpireOwnerIndex];
    }

    // Owning trading company is the one whose headquarters has the same GUID as this structure
    public TradingCompany GetOwnerTradingCompany()
    {
        // Returns null when the owner empire has no DepartmentOfCommerce agency; otherwise it
        // returns whatever the department finds for this GUID.
        var departmentOfTheTreasury = this.GetOwnerEmpire().GetAgency<DepartmentOfCommerce>();
        if (departmentOfTheTreasury != null)
            return departmentOfTheTreasury.GetTradingCompanyByHeadquartersGUID(this.GUID);

        return null;
    }

    // Destroys the trading routes going through this structure
    public void DestroyTradingRoutes()
    {
        // Walks the list from the end. For each route it marks the path dirty and releases the
        // route, then removes it from both of the company's route lists; removing it from the list
        // that lacks it does nothing. The new counts are written to the company's route count
        // properties before Refresh, so the recomputation sees them.
        for (int i = this.TradingRoutes.Count - 1; i >= 0; i--)
        {
            TradingRoute tradingRoute = this.TradingRoutes[i];
            Game.AssertNotNull(tradingRoute);
            TradingCompany tradingCompany = tradingRoute.TradingCompany;
            Game.AssertNotNull(tradingCompany);

            tradingRoute.MarkPathAsDirty();
            tradingRoute.Release();

            tradingCompany.TradingRoutes.Remove(tradingRoute);
            tradingCompany.ExternalTradingRoutes.Remove(tradingRoute);

            tradingCompany.IncomeDirty = true;
            tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfTradingRoutes, tradingCompany.TradingRoutes.Count);
            tradingCompany.SetPropertyBaseValue(SimulationProperties.TradingCompany.NumberOfExternalTradingRoutes, tradingCompany.ExternalTradingRoutes.Count);

            tradingCompany.Refresh(true);

        }
    }

    public void Release()
    {
        // Only drops the route references and income items; unlike DestroyTradingRoutes, it does
        // not release the routes themselves.
        this.TradingRoutes.Clear();
        this.resourceIncome.ClearItems();
    }
}
