/*
 * Represents one empire's trading company as a simulation object that owns its internal and
 * external trading routes, an aggregate resource income and a headquarters structure. The
 * constructor links the headquarters directly, but deserialization restores only its GUID. Load
 * must run afterwards to resolve the structure from the entity repository and to load each route
 * against this company. Initialize attaches simulation descriptors, claims a free slot index among
 * the empire's companies and refreshes the simulation. The blockade queries walk all routes and
 * map blockaded path positions to game nodes.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class TradingCompany : SimulationObjectWrapper, ICostResolutionContext, ISerializable, IGameEntity, ILocalizedNameProvider
{

    /// <summary>
    /// Index into the game's empire list, used by GetEmpire to find the owner.
    /// </summary>
    private int ownedByEmpireIndex;
    /// <summary>
    /// Name chosen by the player; while it is empty, LocalizedName falls back to a computed
    /// default.
    /// </summary>
    private string userLocalizedName = string.Empty;
    /// <summary>
    /// Computed default name, cached once it is built; it is not serialized.
    /// </summary>
    private string defaultLocalizedName;
    /// <summary>
    /// The headquarters are saved and restored through this GUID only, and the structure reference
    /// itself is rebuilt by Load.
    /// </summary>
    private GameEntityGUID headquartersGUID;
    private TradingCompanyStructure privateHeadquarters;
    private List<TradingRoute> tradingRoutes = new List<TradingRoute>();
    private List<TradingRoute> externalTradingRoutes = new List<TradingRoute>();
    private ResourceIncome resourceIncome = new ResourceIncome();

    /// <summary>
    /// The simulation object name is "TradingCompany#" followed by the GUID. Headquarters must be
    /// non-null here because its GUID is read. Index starts at -1 until Initialize assigns a slot.
    /// </summary>
    public TradingCompany(int ownedByEmpireIndex, GameEntityGUID tradingCompanyGUID, TradingCompanyDefinition tradingCompanyDefinition, TradingCompanyStructure headquarters)
        : base(new StaticString(string.Format("TradingCompany#{0}", tradingCompanyGUID)))
    {
        this.ownedByEmpireIndex = ownedByEmpireIndex;
        this.GUID = tradingCompanyGUID;
        this.Headquarters = headquarters;
        this.headquartersGUID= headquarters.GUID;
        this.TradingCompanyDefinition = tradingCompanyDefinition;
        this.Index = -1;
    }

    public TradingCompany()
    {
    }

    public Empire Empire
    {
        get { return this.GetEmpire(); }
    }

    /// <summary>
    /// Stock for cost resolution lives on the owning empire, while the simulation object used is
    /// the company's own.
    /// </summary>
    public IGameEntity StockLocation
    {
        get { return this.Empire; }
    }

    public SimulationObject StockLocationSimulationObject
    {
        get { return this.SimulationObject; }
    }

    /// <summary>
    /// Attribute order must match between writing and reading. Only the headquarters GUID is
    /// written, so after reading into a default-constructed company Headquarters stays null until
    /// Load runs.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.ownedByEmpireIndex = serializer.SerializeAttribute<int>("OwnedByEmpireIndex", this.ownedByEmpireIndex);
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GameEntityGuid", this.GUID);
        this.userLocalizedName = serializer.SerializeAttribute<string>("LocalizedName", this.userLocalizedName);
        this.IncomeDirty = serializer.SerializeAttribute<bool>("IncomeDirty", this.IncomeDirty);
        this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
        this.headquartersGUID = serializer.SerializeAttribute<GameEntityGUID>("HeadquartersGUID", this.headquartersGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The definition is stored as a database reference and resolved against the
        // TradingCompanyDefinition database when it is read.
        this.TradingCompanyDefinition = (TradingCompanyDefinition)serializer.SerializeElement<DatabaseElementSerializer<TradingCompanyDefinition>>("TradingCompanyDefinition", new DatabaseElementSerializer<TradingCompanyDefinition>(this.TradingCompanyDefinition, Databases.GetDatabase<TradingCompanyDefinition>(false)));
        this.tradingRoutes = serializer.SerializeElement<TradingRoute>("TradingRoutes", this.tradingRoutes);
        this.externalTradingRoutes = serializer.SerializeElement<TradingRoute>("ExternalTradingRoutes", this.externalTradingRoutes);
        this.resourceIncome = serializer.SerializeElement<ResourceIncome>("ResourceIncome", this.resourceIncome);
    }

    public bool IncomeDirty { get; set; }

    public GameEntityGUID GUID { get; private set; }

    public int Index { get; private set; }

    public TradingCompanyStructure Headquarters
    {
        get { return this.privateHeadquarters; }
        // Keeps headquartersGUID in step with the structure; assigning null leaves the previous
        // GUID in place.
        private set
        {
            this.privateHeadquarters = value;
            if (value != null)
            {
                this.headquartersGUID = value.GUID;
            }
        }
    }

    public NodePosition HeadquartersNodePosition
    {
        // Like IsDisabled, IsLost and TurnsBeforeDestruction below, this reads through
        // Headquarters, so it needs Headquarters set by the constructor or by Load.
        get { return this.Headquarters.NodePosition; }
    }

    public ResourceIncome ResourceIncome
    {
        get { return this.resourceIncome; }
    }

    public string LocalizedName
    {
        // Falls back in three steps, each overriding the last: "Noname" plus the GUID, then the
        // definition's Name, then the localized title of the definition's GUI element when one is
        // found. The result is cached, so a default built before the definition was set keeps the
        // "Noname" form.
        get
        {
            if (!string.IsNullOrEmpty(this.userLocalizedName))
            {
                return this.userLocalizedName;
            }
            if (string.IsNullOrEmpty(this.defaultLocalizedName))
            {
                this.defaultLocalizedName = string.Format("Noname {0}", this.GUID);
                if (this.TradingCompanyDefinition != null)
                {
                    this.defaultLocalizedName = this.TradingCompanyDefinition.Name;
                    if (this.TradingCompanyDefinition.GuiElementReference != null && !string.IsNullOrEmpty(this.TradingCompanyDefinition.GuiElementReference.Name))
                    {
                        var guiElement = Gui.GetGuiElement(this.TradingCompanyDefinition.GuiElementReference.Name);
                        if (guiElement != null)
                        {
                            this.defaultLocalizedName = Gui.Localize(guiElement.Title);
                        }
                    }
                }
            }
            return this.defaultLocalizedName;
        }
        set
        {
            // A null or empty name is logged and ignored, so the user name cannot be cleared
            // through this setter.
            if (string.IsNullOrEmpty(value))
            {
                Game.LogError("Localized name is either null or empty.");
                return;
            }
            // The change event is raised only when an earlier user name existed and the new one
            // differs, so naming the company for the first time sends no notification.
            bool notify = !StaticString.IsNullOrEmpty(this.userLocalizedName) && (value != this.userLocalizedName);
            this.userLocalizedName = value;
            if (notify)
            {
                IEventService eventService = Services.GetService<IEventService>();
                if (eventService != null)
                {
                    eventService.Notify(new EventLocalizedNameChanged(this));
                }
            }
        }
    }

    public int OwnedByEmpireIndex
    {
        get { return this.ownedByEmpireIndex; }
    }

    public bool IsDisabled { get { return this.Headquarters.IsDisabled; } }

    public bool IsLost { get { return this.Headquarters.IsLost; } }

    public int TurnsBeforeDestruction { get { return this.Headquarters.TurnsBeforeDestruction; } }

    public TradingCompanyDefinition TradingCompanyDefinition { get; private set; }

    public List<TradingRoute> TradingRoutes
    {
        get { return this.tradingRoutes; }
    }

    public List<TradingRoute> ExternalTradingRoutes
    {
        get { return this.externalTradingRoutes; }
    }

    /// <summary>
    /// Yields all internal routes first, then all external ones, reading each list by index as it
    /// goes.
    /// </summary>
    public IEnumerable<TradingRoute> EnumerableTradingRoutes
    {
        get
        {
            for (int routeIndex = 0; routeIndex < this.TradingRoutes.Count; routeIndex++)
            {
                yield return this.TradingRoutes[routeIndex];
            }

            for (int routeIndex = 0; routeIndex < this.ExternalTradingRoutes.Count; routeIndex++)
            {
                yield return this.ExternalTradingRoutes[routeIndex];
            }
        }
    }

    public int TradingRoutesCount
    {
        get { return this.TradingRoutes.Count + this.ExternalTradingRoutes.Count; }
    }

    public string UserLocalizedName
    {
        get
        {
            return this.userLocalizedName;
        }
    }

    public int Level
    {
        // The cast truncates the property value to an int, so 2.9 reads as 2.
        get { return (int)this.GetPropertyValue(SimulationProperties.TradingCompany.Level); }
        // The setters in this group write the base value of the simulation property, while the
        // getters read its current value.
        set { this.SetPropertyBaseValue(SimulationProperties.TradingCompany.Level, value); }
    }

    public float Experience
    {
        get { return this.GetPropertyValue(SimulationProperties.TradingCompany.TradingRoutesExperience); }
        set { this.SetPropertyBaseValue(SimulationProperties.TradingCompany.TradingRoutesExperience, value); }
    }

    public float ExperienceThreshold
    {
        get { return this.GetPropertyValue(SimulationProperties.TradingCompany.TradingRoutesExperienceThreshold); }
        set { this.SetPropertyBaseValue(SimulationProperties.TradingCompany.TradingRoutesExperienceThreshold, value); }
    }

    public float PreviousExperienceThreshold
    {
        get { return this.GetPropertyValue(SimulationProperties.TradingCompany.TradingRoutesPreviousExperienceThreshold); }
        set { this.SetPropertyBaseValue(SimulationProperties.TradingCompany.TradingRoutesPreviousExperienceThreshold, value); }
    }

    public float ScienceIncome
    {
        // Both income figures are read from the company's own simulation properties under the
        // empire money and research names.
        get { return this.GetPropertyValue(SimulationProperties.Empire.EmpireResearch); }
    }

    public float DustIncome
    {
        get { return this.GetPropertyValue(SimulationProperties.Empire.EmpireMoney); }
    }

    /// <summary>
    /// Resolves the owner through the game service on every call; nothing is cached.
    /// </summary>
    public Empire GetEmpire()
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);
        return game.Empires[this.ownedByEmpireIndex];
    }

    public TradingRoute GetTradingRouteBySubsidiaryGUID(GameEntityGUID guid)
    {
        // Returns the first route, checking internal routes before external ones, whose subsidiary
        // structure has this GUID, or null when none matches.
        foreach (var tradingRoute in this.EnumerableTradingRoutes)
        {
            if (tradingRoute.TradingCompanySubsidiaryStructure.GUID == guid)
                return tradingRoute;
        }
        return null;
    }

    public void Load()
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        // The repository result is written straight into the backing field, bypassing the
        // Headquarters setter, so headquartersGUID keeps its saved value. On failure only an error
        // is logged, and the routes are still loaded.
        if (!gameEntityRepositoryService.TryGetValue<TradingCompanyStructure>(this.headquartersGUID, out this.privateHeadquarters))
        {
            Game.LogError("Could not retrieve entity #{0}", this.headquartersGUID);
        }
        foreach (var tradingRoute in this.EnumerableTradingRoutes)
        {
            tradingRoute.Load(this);
        }
    }

    public void Initialize(DepartmentOfCommerce departmentOfCommerce, int empiresCount)
    {
        var descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(descriptorDatabase);

        SimulationDescriptor tradingCompanyClassDescriptor;
        // The shared class descriptor is added first when it exists, then every descriptor listed
        // by the definition. TradingCompanyDefinition must be set before this call.
        if (descriptorDatabase.TryGetValue("ClassTradingCompany", out tradingCompanyClassDescriptor))
        {
            this.AddDescriptor(tradingCompanyClassDescriptor, true);
        }

        var tradingCompanySimulationDescriptors = this.TradingCompanyDefinition.Descriptors;
        if (tradingCompanySimulationDescriptors != null && tradingCompanySimulationDescriptors.Length != 0)
        {
            for (int i = 0; i < tradingCompanySimulationDescriptors.Length; i++)
            {
                SimulationDescriptor tradingCompanySimulationDescriptor = tradingCompanySimulationDescriptors[i];
                this.AddDescriptor(tradingCompanySimulationDescriptor, true);
            }
        }

        // Picks the lowest slot from 0 to AvailableNumberOfTradingCompanyHeadquarters minus one
        // that no existing company holds. For example, with 3 slots and companies at indices 0 and
        // 2 the result is 1. With 0, 1 and 2 all taken the list empties and the index becomes 3.
        var availableIndexes = new List<int>();

        for (int i = 0; i < departmentOfCommerce.AvailableNumberOfTradingCompanyHeadquarters; i++)
        {
            availableIndexes.Add(i);
        }

        for (int i = 0; i < departmentOfCommerce.TradingCompanies.Count; i++)
        {
            availableIndexes.Remove(departmentOfCommerce.TradingCompanies[i].Index);
        }

        if (availableIndexes.Count > 0)
        {
            this.Index = availableIndexes[0];
        }
        else
        {
            this.Index = departmentOfCommerce.AvailableNumberOfTradingCompanyHeadquarters;
        }

        // Refresh runs last so the simulation sees the descriptors added above.
        this.Refresh(false);
    }

    public List<GameNode> GetGameNodesWhereRoutesIncomeIsNegated()
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);

        List<GameNode> nodes = new List<GameNode>();
        foreach (TradingRoute tradingRoute in this.EnumerableTradingRoutes)
        {
            // Three cases add nodes: every hard-blockaded position along the path, the first path
            // node when the soft blockade is on the headquarters, and the last path node when it
            // is on the subsidiary. NodeInfo entries line up with Path by index and may be null.
            if (!tradingRoute.IsBlockaded)
                continue;

            if (tradingRoute.Blockade.IsBeingHardBlockaded)
            {
                for (int i = 0; i < tradingRoute.Blockade.NodeInfo.Length; i++)
                {
                    TradingRouteBlockadedNodeInfo tradingRouteBlockadedNodeInfo = tradingRoute.Blockade.NodeInfo[i];
                    if (tradingRouteBlockadedNodeInfo != null
                        && tradingRouteBlockadedNodeInfo.IsBeingHardBlockaded)
                    {
                        GameNode node = positioningService.GetGameNode(tradingRoute.Path[i]);
                        Game.AssertNotNull(node);
                        // Contains keeps each node only once, even when several routes share it.
                        if (!nodes.Contains(node))
                            nodes.Add(node);
                    }
                }
            }
            if (tradingRoute.Blockade.IsBeingSoftBlockadedOnHQ)
            {
                GameNode node = positioningService.GetGameNode(tradingRoute.Path[0]);
                Game.AssertNotNull(node);
                if (!nodes.Contains(node))
                    nodes.Add(node);
            }
            if (tradingRoute.Blockade.IsBeingSoftBlockadedOnSubsidiary)
            {
                GameNode node = positioningService.GetGameNode(tradingRoute.Path[tradingRoute.Path.Length - 1]);
                Game.AssertNotNull(node);
                if (!nodes.Contains(node))
                    nodes.Add(node);
            }
        }
        return nodes;
    }

    /// <summary>
    /// Return all the node where the company trading routes income is leeched.
    /// </summary>
    public List<GameNode> GetGameNodesWhereRoutesIncomeIsLeeched()
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);

        List<GameNode> nodes = new List<GameNode>();
        foreach (TradingRoute tradingRoute in this.EnumerableTradingRoutes)
        {
            // Only routes with a soft blockade are scanned, and each soft-blockaded NodeInfo
            // position maps to the path node at the same index.
            if (!tradingRoute.IsBlockaded ||
                !tradingRoute.Blockade.IsBeingSoftBlockaded)
                continue;


            for (int i = 0; i < tradingRoute.Blockade.NodeInfo.Length; i++)
            {
                TradingRouteBlockadedNodeInfo tradingRouteBlockadedNodeInfo = tradingRoute.Blockade.NodeInfo[i];
                if (tradingRouteBlockadedNodeInfo != null
                    && tradingRouteBlockadedNodeInfo.IsBeingSoftBlockaded)
                {
                    GameNode node = positioningService.GetGameNode(tradingRoute.Path[i]);
                    Game.AssertNotNull(node);
                    if (!nodes.Contains(node))
                        nodes.Add(node);
                }
            }
        }
        return nodes;
    }

    /// <summary>
    /// Explicit interface member that returns the company's own simulation object.
    /// </summary>
    SimulationObject ICostResolutionContext.SimulationObject
    {
        get { return this.SimulationObject; }
    }
}
