/*
 * Models a player's empire on top of Empire. After each non-silent refresh, it maps the empire's
 * happiness onto a status from a happiness status set, swapping that status's simulation
 * descriptors and raising notifications. Victory conditions are kept in a dictionary keyed by
 * name, created on first lookup, and used to rank empires against each other. A static list of
 * watched luxuries, shared by all instances, drives checks that mark a luxury Known in the galaxy
 * once this empire earns, stocks, can boost or has seen it. OnLoad hooks treasury and industry
 * events and caches the galaxy, which the luxury checks need; OnRelease undoes both. BindPlayer
 * and UnbindPlayer attach and detach the controlling player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.AI.Common;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

[SerializationVersion(1u)]
public class MajorEmpire : Empire, IHappinessProvider, IGameEntity
{
    public delegate void PlayerBondEventHandler(MajorEmpire empire, Player player);

    /// <summary>
    /// Database key used when neither a current nor a default happiness status set has been
    /// assigned.
    /// </summary>
    private static readonly StaticString DefaultDefaultHappinessStatusSet = "HappinessStatusSetEmpireDefault";

    /// <summary>
    /// Static, so one list is shared by every MajorEmpire; both treasury handlers read it to decide
    /// which luxuries to re-check.
    /// </summary>
    private static List<StaticString> watchedLuxuries = new List<StaticString>();

    public static readonly StaticString EmpireSimRegistrationKey = "Empire";

    /// <summary>
    /// Happiness value seen by the last RefreshHappinessStatus; Refresh compares against it to
    /// detect a change.
    /// </summary>
    private float previousHappinessValue;

    /// <summary>
    /// Set in OnLoad and cleared in OnRelease; the luxury methods depend on it being set.
    /// </summary>
    private Galaxy galaxy;

    /// <summary>
    /// Keyed by victory condition name, filled lazily by GetVictoryCondition and serialized under
    /// "VictoryConditions".
    /// </summary>
    private Dictionary<StaticString, VictoryCondition> victoryConditions = new Dictionary<StaticString, VictoryCondition>();

    private HappinessStatusSetDefinition defaultHappinessStatusSet;

    public MajorFaction MajorFaction { get; private set; }

    public Player Player { get; private set; }

    public override string LocalizedName
    {
        // Without a bound player the plain Name is used. A headless player gets a generated AI
        // name from the faction's affinity name and the empire index, a graphical one wraps the
        // player's localized name, and any other player type throws.
        get
        {
            if (Player == null)
            {
                return Name;
            }
            switch (Player.Type)
            {
                case PlayerType.Headless:
                    return GenerateAIName(Faction.AffinityMapping.Name, base.Index);
                case PlayerType.Graphical:
                    return GenerateHumanName(Player.LocalizedName);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Updated only by a non-silent Refresh of an empire that is not destroyed.
    /// </summary>
    public bool SeesAllFleets { get; private set; }

    string IHappinessProvider.HappinessTag => "EmpireHappiness";

    public HappinessStatusSetDefinition DefaultHappinessStatusSet
    {
        get
        {
            return defaultHappinessStatusSet;
        }
        set
        {
            defaultHappinessStatusSet = value;
        }
    }

    /// <summary>
    /// Changed only through SetHappinessStatus, which keeps this status's descriptors applied to
    /// the simulation object.
    /// </summary>
    public HappinessStatusDefinition CurrentHappinessStatus { get; private set; }

    /// <summary>
    /// Once set, RefreshHappinessStatus keeps using it and no longer looks at the default set.
    /// </summary>
    public HappinessStatusSetDefinition CurrentHappinessStatusSet { get; set; }

    float IHappinessProvider.HappinessValue => GetPropertyValue(SimulationProperties.StarSystem.Happiness);

    public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

    public event EventHandler<EventArgs> VictoryRankRefreshed;

    public event PlayerBondEventHandler OnPlayerBond;

    public MajorEmpire(GameEntityGUID guid, StaticString name, MajorFaction faction, int colorIndex)
        : base(guid, name, faction, colorIndex)
    {
        Diagnostics.Log("[Faction] {0} has faction '{1}'.", new object[2]
        {
            name,
            faction.Name
        });
    }

    protected MajorEmpire()
    {
    }

    /// <summary>
    /// Reads happiness before and after the base refresh. The status is recomputed if the refresh
    /// moved it, or if it differs from the value recorded at the last status update; then each
    /// colonized star system that is not destroyed refreshes its own status too. Silent refreshes
    /// and destroyed empires skip all of this, including the SeesAllFleets update.
    /// </summary>
    public override void Refresh(bool silent = false)
    {
        float happinessBeforeRefresh = GetPropertyValue(SimulationProperties.Empire.Happiness);
        base.Refresh(silent);
        if (!silent && !base.Destroyed)
        {
            float happinessAfterRefresh = GetPropertyValue(SimulationProperties.Empire.Happiness);
            if (Math.Abs(happinessAfterRefresh - previousHappinessValue) > float.Epsilon || Math.Abs(happinessBeforeRefresh - happinessAfterRefresh) > float.Epsilon)
            {
                RefreshHappinessStatus();
                DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
                for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
                {
                    if (!departmentOfTheInterior.ColonizedStarSystems[i].Destroyed)
                    {
                        departmentOfTheInterior.ColonizedStarSystems[i].RefreshHappinessStatus(false);
                    }
                }
            }
            // Any property value above float.Epsilon counts as true.
            SeesAllFleets = GetPropertyValue(SimulationProperties.Empire.SeesAllFleets) > float.Epsilon;
        }
    }

    /// <summary>
    /// The status set is chosen once: the assigned default set if there is one, otherwise the
    /// database entry under DefaultDefaultHappinessStatusSet. If that is missing too, an error is
    /// logged and the current status stays as it was.
    /// </summary>
    public void RefreshHappinessStatus()
    {
        if (CurrentHappinessStatusSet == null)
        {
            HappinessStatusSetDefinition value;
            if (defaultHappinessStatusSet != null)
            {
                value = defaultHappinessStatusSet;
            }
            else if (!Databases.GetDatabase<HappinessStatusSetDefinition>(false).TryGetValue(DefaultDefaultHappinessStatusSet, out value))
            {
                Diagnostics.LogError((Diagnostics.Flags)8, "Could not find element '{0}'.", DefaultDefaultHappinessStatusSet);
                return;
            }
            // The empire's simulation object is expected to carry the set's default class tag.
            global::Game.Assert(base.SimulationObject.Tags.Contains(value.DefaultClass));
            CurrentHappinessStatusSet = value;
        }
        // A negative MinValue or MaxValue leaves that side open; MinValue is inclusive and
        // MaxValue exclusive, and when several statuses match, the last one in the array wins.
        // Example: with statuses [-1, 20) and [20, -1), happiness 20 picks the second and 19.5 the
        // first.
        float happiness = GetPropertyValue(SimulationProperties.Empire.Happiness);
        HappinessStatusDefinition happinessStatusDefinition = null;
        for (int i = 0; i < CurrentHappinessStatusSet.HappinessStatusDefinitions.Length; i++)
        {
            HappinessStatusDefinition candidateStatus = CurrentHappinessStatusSet.HappinessStatusDefinitions[i];
            if ((candidateStatus.MinValue < 0f || happiness >= candidateStatus.MinValue) && (candidateStatus.MaxValue < 0f || happiness < candidateStatus.MaxValue))
            {
                happinessStatusDefinition = candidateStatus;
            }
        }
        global::Game.AssertNotNull(happinessStatusDefinition);
        // Recorded before the Refresh call below, so the nested Refresh sees happiness equal to
        // this value and, unless that refresh itself moves happiness, does not call back into this
        // method.
        previousHappinessValue = happiness;
        if (happinessStatusDefinition != CurrentHappinessStatus)
        {
            SetHappinessStatus(happinessStatusDefinition);
        }
        Refresh(silent: false);
    }

    /// <summary>
    /// Removes the old status's descriptors before adding the new one's, so only one status's
    /// effects apply at a time. It then raises OnHappinessStatusChanged and posts an
    /// EventHappinessStatusChanged through the event service. Passing the current status does
    /// nothing.
    /// </summary>
    private void SetHappinessStatus(HappinessStatusDefinition newStatus)
    {
        if (newStatus == CurrentHappinessStatus)
        {
            return;
        }
        if (CurrentHappinessStatus != null)
        {
            SimulationDescriptor[] descriptors = CurrentHappinessStatus.Descriptors;
            foreach (SimulationDescriptor value in descriptors)
            {
                RemoveDescriptor(value);
            }
        }
        CurrentHappinessStatus = newStatus;
        if (CurrentHappinessStatus != null)
        {
            SimulationDescriptor[] descriptors = CurrentHappinessStatus.Descriptors;
            foreach (SimulationDescriptor descriptor in descriptors)
            {
                AddDescriptor(descriptor, false);
            }
        }
        if (this.OnHappinessStatusChanged != null)
        {
            this.OnHappinessStatusChanged(this, new HappinessStatusChangedEventArgs(this));
        }
        IEventService eventService = Services.GetService<IEventService>();
        global::Game.AssertNotNull(eventService);
        eventService.Notify(new EventHappinessStatusChanged(this, this, newStatus));
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        MarkedForElimination = serializer.SerializeAttribute("MarkedForElimination", MarkedForElimination);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        victoryConditions = serializer.SerializeElement("VictoryConditions", victoryConditions);
        // The default status set is part of the element data only from version 1 on, stored as a
        // reference into the HappinessStatusSetDefinition database.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            IDatabase<HappinessStatusSetDefinition> database = Databases.GetDatabase<HappinessStatusSetDefinition>(false);
            defaultHappinessStatusSet = (HappinessStatusSetDefinition)serializer.SerializeElement("DefaultHappinessStatusSet", new DatabaseElementSerializer<HappinessStatusSetDefinition>(defaultHappinessStatusSet, database));
        }
    }

    /// <summary>
    /// Duplicates are ignored, so each name appears once and a single RemoveWatchedLuxury call
    /// stops watching it.
    /// </summary>
    public static void AddWatchedLuxury(StaticString luxuryName)
    {
        if (!watchedLuxuries.Contains(luxuryName))
        {
            watchedLuxuries.Add(luxuryName);
        }
    }

    public static void RemoveWatchedLuxury(StaticString luxuryName)
    {
        watchedLuxuries.Remove(luxuryName);
    }

    public LuxuryState GetLuxuryState(StaticString luxuryName)
    {
        global::Game.AssertNotNull(galaxy);
        return galaxy.GetLuxuryState(luxuryName, this);
    }

    /// <summary>
    /// Does nothing while galaxy is unset, that is before OnLoad has run or after OnRelease.
    /// </summary>
    public void RefreshLuxuryState(StaticString luxuryName)
    {
        if (galaxy != null)
        {
            RefreshWatchedLuxuryState(luxuryName);
        }
    }

    /// <summary>
    /// Only ever raises a luxury to Known, and returns at once if it is already Known or above. The
    /// checks run in this order: positive net income of the luxury, positive stock, a boostable
    /// population whose affinity is tied to the luxury, and finally a deposit of it on a planet in
    /// a star system this empire has at least revealed. A failed treasury lookup ends the check
    /// without a change.
    /// </summary>
    private void RefreshWatchedLuxuryState(StaticString luxuryName)
    {
        global::Game.Assert(galaxy != null);
        LuxuryState luxuryState = galaxy.GetLuxuryState(luxuryName, this);
        if (luxuryState >= LuxuryState.Known)
        {
            return;
        }
        bool isLuxuryKnown = false;
        DepartmentOfTheTreasury departmentOfTheTreasury = GetAgency<DepartmentOfTheTreasury>();
        global::Game.AssertNotNull(departmentOfTheTreasury);
        float netValue = 0f;
        if (!departmentOfTheTreasury.TryGetNetResourceValue(base.SimulationObject, luxuryName, out netValue))
        {
            return;
        }
        isLuxuryKnown = netValue > 0f;
        if (!isLuxuryKnown)
        {
            float stockValue = 0f;
            if (!departmentOfTheTreasury.TryGetResourceStockValue(base.SimulationObject, luxuryName, out stockValue))
            {
                return;
            }
            isLuxuryKnown = stockValue > 0f;
        }
        if (!isLuxuryKnown)
        {
            DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
            global::Game.AssertNotNull(departmentOfTheInterior);
            if (departmentOfTheInterior != null)
            {
                IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
                if (populationsManagementService != null)
                {
                    foreach (StaticString item in populationsManagementService.FindPopulationFromLuxury(luxuryName))
                    {
                        // Matches only a non-null PopulationEmpire whose CanBeBoosted is true;
                        // other results are passed over.
                        if (departmentOfTheInterior.GetPopulationByAffinity(item) is PopulationEmpire { CanBeBoosted: not false })
                        {
                            isLuxuryKnown = true;
                            break;
                        }
                    }
                }
            }
        }
        if (!isLuxuryKnown)
        {
            for (int i = 0; i < galaxy.GameNodes.Length; i++)
            {
                // Skips nodes that are not star systems, and star systems this empire sees below
                // the Revealed layer.
                if (galaxy.GameNodes[i] is not StarSystemNode starSystemNode || starSystemNode.Visibility[this] < EntityVisibility.Layer.Revealed)
                {
                    continue;
                }
                for (int j = 0; j < starSystemNode.Planets.Count; j++)
                {
                    Planet planet = starSystemNode.Planets[j];
                    for (int k = 0; k < planet.ResourceDeposits.Count; k++)
                    {
                        ResourceDeposit resourceDeposit = planet.ResourceDeposits[k];
                        global::Game.AssertNotNull(resourceDeposit.Definition.RelatedResourceDefinition);
                        if (resourceDeposit.Definition.RelatedResourceDefinition.Name == luxuryName)
                        {
                            isLuxuryKnown = true;
                            break;
                        }
                    }
                    // A break only leaves the innermost loop, so isLuxuryKnown is checked at each level
                    // to stop the whole search.
                    if (isLuxuryKnown)
                    {
                        break;
                    }
                }
                if (isLuxuryKnown)
                {
                    break;
                }
            }
        }
        if (isLuxuryKnown)
        {
            galaxy.SetLuxuryState(luxuryName, this, LuxuryState.Known);
        }
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        // Only changes to watched luxuries trigger a check.
        StaticString name = eventArgs.ResourceDefinition.Name;
        if (watchedLuxuries.Contains(name))
        {
            RefreshWatchedLuxuryState(name);
        }
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        // After each resource collection pass, every watched luxury is re-checked.
        for (int i = 0; i < watchedLuxuries.Count; i++)
        {
            RefreshWatchedLuxuryState(watchedLuxuries[i]);
        }
    }

    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The hooks are added after the base load and removed in OnRelease. The galaxy is cached
        // here because RefreshWatchedLuxuryState dereferences it when a handler fires.
        DepartmentOfTheTreasury departmentOfTheTreasury = GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury != null)
        {
            departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
            departmentOfTheTreasury.ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded;
        }
        DepartmentOfIndustry departmentOfIndustry = GetAgency<DepartmentOfIndustry>();
        if (departmentOfIndustry != null)
        {
            departmentOfIndustry.ResourceSpentOnConstruction += DepartmentOfIndustry_ResourceSpentOnConstruction;
        }
        IGameService gameService = Services.GetService<IGameService>();
        global::Game.AssertNotNull(gameService);
        global::Game game = (global::Game)gameService.Game;
        global::Game.AssertNotNull(game);
        galaxy = game.Galaxy;
        global::Game.AssertNotNull(galaxy);
        // Sets the initial happiness status once the galaxy and hooks are in place.
        RefreshHappinessStatus();
    }

    protected override void CreateAgencies()
    {
        base.CreateAgencies();
        AddAgency(new DepartmentOfDefense(this));
        AddAgency(new DepartmentOfDomesticAffairs(this));
        AddAgency(new DepartmentOfForeignAffairs(this));
        AddAgency(new DepartmentOfIndustry(this));
        AddAgency(new DepartmentOfLabour(this));
        AddAgency(new DepartmentOfTheInterior(this));
        AddAgency(new DepartmentOfTheTreasury(this));
        AddAgency(new DepartmentOfTransportation(this));
        AddAgency(new DepartmentOfScience(this));
        AddAgency(new DepartmentOfDevelopment(this));
        AddAgency(new DepartmentOfEducation(this));
        AddAgency(new DepartmentOfInternalAffairs(this));
        AddAgency(new DepartmentOfIntelligence(this));
        AddAgency(new DepartmentOfCommerce(this));
    }

    protected override void OnRelease()
    {
        // Clearing galaxy makes RefreshLuxuryState a no-op from here on; removing the handlers
        // stops the departments from calling into this empire.
        galaxy = null;
        DepartmentOfTheTreasury departmentOfTheTreasury = GetAgency<DepartmentOfTheTreasury>();
        if (departmentOfTheTreasury != null)
        {
            departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
            departmentOfTheTreasury.ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded;
        }
        DepartmentOfIndustry departmentOfIndustry = GetAgency<DepartmentOfIndustry>();
        if (departmentOfIndustry != null)
        {
            departmentOfIndustry.ResourceSpentOnConstruction -= DepartmentOfIndustry_ResourceSpentOnConstruction;
        }
        base.OnRelease();
    }

    public IEnumerable<VictoryCondition> VictoryConditions
    {
        get
        {
            // Yields in dictionary order; the dictionary must not change while this is being
            // enumerated.
            foreach (KeyValuePair<StaticString, VictoryCondition> victoryCondition in victoryConditions)
            {
                yield return victoryCondition.Value;
            }
        }
    }

    public float GlobalScore { get; set; }

    public float AccumulatedGrowth
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Empire.EmpireGrowthAccumulator);
        }
    }

    public float AccumulatedResearch
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Empire.EmpireResearchAccumulator);
        }
    }

    public float AccumulatedProduction
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Empire.EmpireProductionAccumulator);
        }
    }

    public float AccumulatedMoney
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Empire.EmpireMoneyAccumulator);
        }
    }

    public float AccumulatedEmpirePoint
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointAccumulator);
        }
    }

    public float AccumulatedCommandPoints
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Empire.CommandPointsAccumulator);
        }
    }

    public float AccumulatedFIDSI
    {
        get
        {
            // Sum of five accumulators; command points are not part of it.
            return AccumulatedEmpirePoint + AccumulatedGrowth + AccumulatedMoney + AccumulatedProduction + AccumulatedResearch;
        }
    }

    public int NumberOfColonizedSystemsIncludingLostOnes
    {
        get
        {
            DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
            global::Game.AssertNotNull(departmentOfTheInterior);
            return departmentOfTheInterior.AllColonizedStarSystemsCount;
        }
    }

    public int NumberOfColonizedSystems
    {
        get
        {
            DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
            global::Game.AssertNotNull(departmentOfTheInterior);
            return departmentOfTheInterior.ColonizedStarSystems.Count;
        }
    }

    public int SumOfColonizedStarSystemsLevels
    {
        get
        {
            DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
            global::Game.AssertNotNull(departmentOfTheInterior);
            int levelSum = 0;
            for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
            {
                // Each system counts its Level plus one, so a level-0 system adds 1; levels 0 and
                // 2 give 1 + 3 = 4.
                levelSum += departmentOfTheInterior.ColonizedStarSystems[i].Level + 1;
            }
            return levelSum;
        }
    }

    public int NumberOfCuriositiesDiscovered
    {
        get
        {
            // The property is a float and is rounded to the nearest integer.
            return UnityEngine.Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Empire.CuriositiesDiscovered));
        }
    }

    public void LoadVictoryConditions(List<StaticString> allowedVictories)
    {
        // Values are copied to a list first so entries can be removed from the dictionary inside
        // the loop. A condition is dropped if its Definition is null or its name is not allowed.
        // Every allowed name is then fetched, creating it if absent, and initialized, including
        // ones that already existed.
        List<VictoryCondition> existingConditions = new List<VictoryCondition>(victoryConditions.Values);
        for (int i = 0; i < existingConditions.Count; i++)
        {
            VictoryCondition victoryCondition = existingConditions[i];
            if (victoryCondition.Definition == null || !allowedVictories.Contains(victoryCondition.VictoryConditionDefinitionName))
            {
                victoryConditions.Remove(victoryCondition.VictoryConditionDefinitionName);
            }
        }
        for (int j = 0; j < allowedVictories.Count; j++)
        {
            VictoryCondition allowedVictoryCondition = GetVictoryCondition(allowedVictories[j]);
            allowedVictoryCondition.Initialize();
        }
    }

    public VictoryCondition GetVictoryCondition(StaticString name)
    {
        // Never returns null: an unknown name creates, stores and returns a new condition, so
        // lookups such as HasAchievedVictory also add entries.
        global::Game.AssertNotNull(victoryConditions);
        if (!victoryConditions.TryGetValue(name, out var value))
        {
            value = new VictoryCondition(name);
            victoryConditions.Add(name, value);
        }
        return value;
    }

    public void AchieveVictory(StaticString victoryConditionName)
    {
        VictoryCondition victoryCondition = GetVictoryCondition(victoryConditionName);
        victoryCondition.Achieve();
    }

    public void SetVictoryConditionRank(StaticString victoryConditionName, int rank, bool isExAequo = false)
    {
        VictoryCondition victoryCondition = GetVictoryCondition(victoryConditionName);
        victoryCondition.Rank = rank;
        victoryCondition.ExAequo = isExAequo;
        // The property name is the condition name plus "Ranking" (a condition X gives "XRanking");
        // it is written only when the simulation object has that property.
        StaticString staticString = $"{victoryConditionName}Ranking";
        if (base.SimulationObject.GetProperty(staticString) != null)
        {
            SetPropertyBaseValue(staticString, rank);
        }
        if (this.VictoryRankRefreshed != null)
        {
            this.VictoryRankRefreshed(this, new EventArgs());
        }
    }

    public bool HasAchievedAnyVictory()
    {
        // Stops at the first achieved condition; an empty dictionary gives false.
        foreach (KeyValuePair<StaticString, VictoryCondition> victoryCondition in victoryConditions)
        {
            if (victoryCondition.Value.Achieved)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAchievedVictory(StaticString victoryConditionName)
    {
        VictoryCondition victoryCondition = GetVictoryCondition(victoryConditionName);
        return victoryCondition.Achieved;
    }

    public int VictoryCompareTo(MajorEmpire other, StaticString victoryType)
    {
        // An empire that has achieved the victory ranks above one that has not (1 or -1); when
        // both or neither have, VictoryCondition.CompareTo decides. Each lookup may create the
        // condition on its empire.
        bool hasVictory = HasAchievedVictory(victoryType);
        bool otherHasVictory = other.HasAchievedVictory(victoryType);
        if (hasVictory && !otherHasVictory)
        {
            return 1;
        }
        if (!hasVictory && otherHasVictory)
        {
            return -1;
        }
        VictoryCondition victoryCondition = GetVictoryCondition(victoryType);
        VictoryCondition otherVictoryCondition = other.GetVictoryCondition(victoryType);
        return victoryCondition.CompareTo(otherVictoryCondition);
    }

    private void DepartmentOfIndustry_ResourceSpentOnConstruction(object sender, ResourceSpentOnConstructionEventArgs e)
    {
        // Only production spent on constructions in the victory wonder subcategory adds to
        // ProductionSpentOnVictoryWonders; other resources and constructions are ignored.
        if (e.Construction.ConstructibleElement.SubCategory == VictoryManager.ConstructibleSubCategoryVictoryWonder && e.ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
        {
            float propertyBaseValue = base.SimulationObject.GetPropertyBaseValue(SimulationProperties.Empire.ProductionSpentOnVictoryWonders);
            base.SimulationObject.SetPropertyBaseValue(SimulationProperties.Empire.ProductionSpentOnVictoryWonders, propertyBaseValue + e.Amount);
        }
    }

    public override Faction Faction
    {
        get
        {
            return MajorFaction;
        }
        protected set
        {
            // The as cast would leave MajorFaction null for any faction that is not a
            // MajorFaction.
            global::Game.Assert(value is MajorFaction);
            MajorFaction = value as MajorFaction;
        }
    }

    public static string GenerateAIName(string affinityName, int index)
    {
        // Two affinity names reuse the Terrans leader keys. The key is "%AILeader" + affinity +
        // index; for example "AffinityMappingMezari" with index 3 gives
        // "%AILeaderAffinityMappingTerrans3", whose localized text goes into the AI name format.
        if (affinityName == "AffinityMappingSheredyn" || affinityName == "AffinityMappingMezari")
        {
            affinityName = "AffinityMappingTerrans";
        }
        return Gui.Localize("%EmpireNameFormatAI", Gui.Localize("%AILeader" + affinityName + index));
    }

    public static string GenerateHumanName(string playerName)
    {
        return Gui.Localize("%EmpireNameFormatHuman", playerName);
    }

    public override void OnFactionTraitCommandsExecuted()
    {
        base.OnFactionTraitCommandsExecuted();
        // After the base handling, the science department runs its post-execution step.
        DepartmentOfScience departmentOfScience = GetAgency<DepartmentOfScience>();
        departmentOfScience.PostFactionTraitCommandsExecution();
    }

    public void BindPlayer(Player player)
    {
        if (player == null)
        {
            throw new NullReferenceException("player");
        }
        Player = player;
        // Inherit and Avatar leave the empire under direct control, Brain makes it AI-controlled,
        // and any other mode keeps the current IsControlledByAI. The player is then registered,
        // OnPlayerBond is raised, and game modifiers are updated for the current game.
        switch (player.AiExecutionMode)
        {
            case AIPlayerExecutionMode.Inherit:
                IsControlledByAI = false;
                break;
            case AIPlayerExecutionMode.Brain:
                IsControlledByAI = true;
                break;
            case AIPlayerExecutionMode.Avatar:
                IsControlledByAI = false;
                break;
        }
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        playerRepositoryService.Register(player);
        if (this.OnPlayerBond != null)
        {
            this.OnPlayerBond(this, player);
        }
        IGameService gameService = Services.GetService<IGameService>();
        global::Game.AssertNotNull(gameService);
        global::Game game = gameService.Game as global::Game;
        global::Game.AssertNotNull(game);
        UpdateGameModifiers(game);
    }

    public void UnbindPlayer(Player player)
    {
        if (player == null)
        {
            throw new NullReferenceException("player");
        }
        // Only the bound player may be unbound; IsControlledByAI is left as it was.
        global::Game.Assert(Player == player);
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        playerRepositoryService.Unregister(player);
        Player = null;
    }
}
