using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Holds the blockade state of one trading route, with one entry per path node in path order. The
/// route-wide flags summarize these entries.
/// </summary>
public class TradingRouteBlockade : ISerializable
{
    private Cyrotor.WeakReference<IPositioningService> privatePositioningService;
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> privateColonizedSystemRepoService;
    private Cyrotor.WeakReference<global::Game> privateGame;

    /// <summary>
    /// Entries stay null until UpdateBlockade runs. The route's Path must already be set.
    /// </summary>
    public TradingRouteBlockade(TradingRoute tradingRoute)
        : this()
    {
        this.NodeInfo = new TradingRouteBlockadedNodeInfo[tradingRoute.Path.Length];
    }

    public TradingRouteBlockade()
    {
    }

    #region ISerializable Members

    /// <summary>
    /// These flags are saved with NodeInfo so a loaded route knows its state before the next
    /// UpdateBlockade recomputes it.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.IsBeingHardBlockaded = serializer.SerializeAttribute("IsBeingHardBlockaded", this.IsBeingHardBlockaded);
        this.IsBeingSoftBlockaded = serializer.SerializeAttribute("IsBeingSoftBlockaded", this.IsBeingSoftBlockaded);
        this.IsBeingSoftBlockadedOnHQ = serializer.SerializeAttribute("IsBeingSoftBlockadedOnHQ", this.IsBeingSoftBlockadedOnHQ);
        this.IsBeingSoftBlockadedOnSubsidiary = serializer.SerializeAttribute("IsBeingSoftBlockadedOnSubsidiary", this.IsBeingSoftBlockadedOnSubsidiary);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.NodeInfo = serializer.SerializeElement<TradingRouteBlockadedNodeInfo>("NodeInfos", this.NodeInfo, "NodeInfo");
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this trading route is blockaded.
    /// </summary>
    public bool IsBlockaded
    {
        get { return this.IsBeingSoftBlockaded || this.IsBeingHardBlockaded; }
    }

    /// <summary>
    /// Gets a value indicating whether this trading route is being hard blockaded.
    /// </summary>
    public bool IsBeingHardBlockaded { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this trading route is being soft blockaded.
    /// </summary>
    public bool IsBeingSoftBlockaded { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this trading route is being soft blockaded on the HQ.
    /// </summary>
    public bool IsBeingSoftBlockadedOnHQ { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this trading route is being soft blockaded on the subsidiary structure.
    /// </summary>
    public bool IsBeingSoftBlockadedOnSubsidiary { get; private set; }

    /// <summary>
    /// Gets or sets an array of <see cref="TradingRouteBlockadedNodeInfo"/>.
    /// </summary>
    /// <value>
    /// The <see cref="NodeInfo"/> array must have the same length as the <see cref="TradingRoute.Path"/> array, and
    /// must be indexed so as to match them.
    /// </value>
    public TradingRouteBlockadedNodeInfo[] NodeInfo { get; set; }

    /// <summary>
    /// Gets the <see cref="TradingRouteBlockadedNodeInfo"/> associated with the trading route head quarter node.
    /// </summary>
    public TradingRouteBlockadedNodeInfo HeadquarterInfo
    {
        // Index 0 is the headquarters and the last index is the subsidiary. Both getters throw on
        // an empty array.
        get { return this.NodeInfo[0]; }
    }

    /// <summary>
    /// Gets the <see cref="TradingRouteBlockadedNodeInfo"/> associated with the trading route subsidiary node.
    /// </summary>
    public TradingRouteBlockadedNodeInfo SubsidiaryInfo
    {
        get { return this[this.NodeInfo.Length - 1]; }
    }

    /// <summary>
    /// Gets the <see cref="IPositioningService"/>.
    /// </summary>
    private IPositioningService PositioningService
    {
        get
        {
            if (this.privatePositioningService == null || this.privatePositioningService.Target == null)
            {
                this.privatePositioningService = Services.GetServiceWeakRef<IPositioningService>();
            }

            Game.AssertNotNull(this.privatePositioningService);
            Game.AssertNotNull(this.privatePositioningService.Target);
            return this.privatePositioningService.Target;
        }
    }

    /// <summary>
    /// Gets the <see cref="IColonizedStarSystemRepositoryService"/>.
    /// </summary>
    private IColonizedStarSystemRepositoryService ColonizedSystemRepoService
    {
        get
        {
            if (this.privateColonizedSystemRepoService == null || this.privateColonizedSystemRepoService.Target == null)
            {
                this.privateColonizedSystemRepoService = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
            }

            Game.AssertNotNull(this.privateColonizedSystemRepoService);
            Game.AssertNotNull(this.privateColonizedSystemRepoService.Target);
            return this.privateColonizedSystemRepoService.Target;
        }
    }

    /// <summary>
    /// Gets the <see cref="global::Game"/> service.
    /// </summary>
    private global::Game GameService
    {
        get
        {
            // The game is looked up again whenever the cached weak target has been collected.
            if (this.privateGame == null || this.privateGame.Target == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game.AssertNotNull(gameService);
                this.privateGame = gameService.Game as global::Game;
            }

            Game.AssertNotNull(this.privateGame);
            Game.AssertNotNull(this.privateGame.Target);
            return this.privateGame.Target;
        }
    }

    #endregion

    /// <summary>
    /// Gets a <see cref="TradingRouteBlockadedNodeInfo"/> by index.
    /// </summary>
    public TradingRouteBlockadedNodeInfo this[int index]
    {
        get { return this.NodeInfo[index]; }
    }

    /// <summary>
    /// Resets the flags, then builds a new array of fresh node infos sized to routePath, so
    /// alignment with the path always holds. Leech ratios and lost income from an earlier
    /// ComputeIncome are discarded.
    /// </summary>
    public void UpdateBlockade(Empire owner, NodePosition[] routePath)
    {
        this.ResetBlockadeState();

        this.NodeInfo = new TradingRouteBlockadedNodeInfo[routePath.Length];
        for (int i = 0; i < routePath.Length; i++)
        {
            this.NodeInfo[i] = new TradingRouteBlockadedNodeInfo();
            // On a one-node path, that node is both the headquarters and the subsidiary.
            this.NodeInfo[i].IsHeadquarter = i == 0;
            this.NodeInfo[i].IsSubsidiary = i == routePath.Length - 1;
            // Hard and soft checks run independently, so one node can be both. The flags are OR-ed
            // across nodes, which is why ResetBlockadeState runs first.
            this.IsBeingHardBlockaded |= this.CheckHardBlockade(owner, routePath[i], ref this.NodeInfo[i]);
            if (this.CheckSoftBlockade(owner, routePath[i], ref this.NodeInfo[i]))
            {
                this.IsBeingSoftBlockaded = true;
                this.IsBeingSoftBlockadedOnHQ |= this.NodeInfo[i].IsHeadquarter;
                this.IsBeingSoftBlockadedOnSubsidiary |= this.NodeInfo[i].IsSubsidiary;
            }
        }
    }

    /// <summary>
    /// A node is hard blockaded by the first foreign colony in Colony state whose empire lacks the
    /// relay ability toward the owner. Only that empire is recorded, and the remaining colonies are
    /// not examined. A null collection means no blockade.
    /// </summary>
    private bool CheckHardBlockade(Empire owner, NodePosition position, ref TradingRouteBlockadedNodeInfo blockadeInfo)
    {
        IEnumerable<ColonizedStarSystem> colonies = this.ColonizedSystemRepoService.GetValues(position);
        if (colonies != null)
        {
            foreach (ColonizedStarSystem colony in colonies)
            {
                bool isIntercepting = colony.Empire != owner && colony.State == StarSystemState.Colony;
                if (isIntercepting && !DepartmentOfForeignAffairs.HasDiplomaticAbility(colony.Empire, owner, DiplomaticAbilityDefinition.Names.RelayTradingRoutes))
                {
                    blockadeInfo.IsBeingHardBlockadedByEmpireIndex = colony.Empire.Index;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Exemptions are checked in this order: the node is unguarded or guarded by the owner, the
    /// owner ignores all blockades, the owner ignores cold-war blockades while in a cold war, or
    /// the guard lacks the block ability. Any one of them means no soft blockade.
    /// </summary>
    private bool CheckSoftBlockade(Empire owner, NodePosition position, ref TradingRouteBlockadedNodeInfo blockadeInfo)
    {
        GameNode gameNode = this.PositioningService.GetGameNode(position);
        Game.AssertNotNull(gameNode);
        if (!gameNode.IsGuarded || owner.Index == gameNode.GuardingEmpireIndex)
        {
            return false;
        }

        if (owner.IgnoresTradingRouteBlockade)
        {
            return false;
        }

        // The guarding index is used directly as an index into the game's Empires.
        Empire guardingEmpire = this.GameService.Empires[gameNode.GuardingEmpireIndex];
        if (owner.IgnoresColdWarTradingRouteBlockade && DepartmentOfForeignAffairs.HasDiplomaticAbility(guardingEmpire, owner, DiplomaticAbilityDefinition.Names.ColdWar))
        {
            return false;
        }

        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(guardingEmpire, owner, DiplomaticAbilityDefinition.Names.BlockTradingRoutes))
        {
            return false;
        }

        blockadeInfo.IsBeingSoftBlockadedByEmpireIndex = gameNode.GuardingEmpireIndex;
        // Fleet blockade power is stored unclamped. ComputeIncome caps it by remaining efficiency
        // only for intermediate nodes.
        blockadeInfo.PotentialSoftBlockadeLeechRatio = gameNode.GuardingEmpireFleetBlockadePower;
        return true;
    }

    private void ResetBlockadeState()
    {
        this.IsBeingHardBlockaded = false;
        this.IsBeingSoftBlockaded = false;
        this.IsBeingSoftBlockadedOnSubsidiary = false;
        this.IsBeingSoftBlockadedOnHQ = false;
    }
}
