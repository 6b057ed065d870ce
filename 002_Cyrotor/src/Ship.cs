/*
 * Models one ship as a simulation object whose sections, modules and design descriptors come from
 * a bound ShipDesign, and whose experience, level and ranks are kept as descriptors and properties
 * on that object. A ship made by the public constructor is built through BindShipDesign. A
 * deserialized ship only holds its design GUID, sections and descriptor names until Load resolves
 * the design, loads the sections against its layout, builds the prerequisite context and re-checks
 * level and ranks. BindShipDesign, RetrofitShipDesign, UnbindShipDesign, Load and Dispose raise or
 * lower the design's UsageCount, so binding and releasing a design must go through them. Every
 * Refresh of the ship also refreshes its sections, and OnRefreshed tells the empire's defense
 * department when manpower values move.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;
using System.Collections.ObjectModel;
using Cyrotor.Path;
using UnityEngine;
using Cyrotor;
using System.Xml.Serialization;
using System.Linq;


/// <summary>
/// Saves are versioned: UserName is read only from version 4, PreviousNodePosition only from
/// version 2, and saves at version 2 or lower get a manpower migration in SerializeElements.
/// </summary>
[SerializationVersion(4)]
public class Ship : SimulationObjectWrapper, ICostResolutionContext, IRankHolder, IGameEntity, IEmpireProvider, IEntityActionInitiator, ILevelHolder
{
    /// <summary>
    /// Scratch list shared by every ship; it is cleared and refilled on each SerializeElements call
    /// and only holds descriptor names while that call runs.
    /// </summary>
    private static List<StaticString> descriptorNamesGivenByShipDesign = new List<StaticString>();

    /// <summary>
    /// Created lazily by ActiveRanks as a read-only wrapper over activeRanks, so ranks added or
    /// removed later show through it.
    /// </summary>
    private ReadOnlyCollection<RankDefinition> readOnlyActiveRanks;
    /// <summary>
    /// Filled once from the rank pattern database by UpdateRanks; stays null while that database is
    /// missing, so the lookup is retried on the next call.
    /// </summary>
    private RankPatternDefinition[] rankPatternDefinitions;
    
    /// <summary>
    /// Carries the design GUID from SerializeAttributes to Load, which uses it to find the
    /// ShipDesign after a game is loaded.
    /// </summary>
    private GameEntityGUID serializeShipDesignGUID;
    /// <summary>
    /// Snapshots for CheckForManpowerPropertyChange; they start at zero, so the first check with
    /// any non-zero manpower value reports a change.
    /// </summary>
    private float lastMaximumShipManpowerRefillRate;
    private float lastMaximumShipManpower;
    private float lastShipManpowerStock;

    /// <summary>
    /// Null until Load calls BuildPrerequisiteContext; UpdateRanks passes it to each rank pattern's
    /// prerequisite check.
    /// </summary>
    protected PrerequisiteContext prerequisiteContext;
    protected bool loaded = false;
    /// <summary>
    /// Ranks whose descriptors are on the simulation object; ApplyRank and UnapplyRank change the
    /// list and the descriptors together.
    /// </summary>
    private List<RankDefinition> activeRanks = new List<RankDefinition>();
    /// <summary>
    /// Scratch buffers for ComputeRangeEfficiencies, cleared at the start of every call: the
    /// visible range names and each range's power before penalties.
    /// </summary>
    private List<StaticString> rangeKeys = new List<StaticString>();
    private Dictionary<StaticString, float> rangeEfficienciesNoPenaltyDictionary = new Dictionary<StaticString, float>();
    /// <summary>
    /// Descriptors added by the bound design, kept so UnbindShipDesign removes exactly these;
    /// serialized by name and rebuilt from the descriptor database on read.
    /// </summary>
    private List<SimulationDescriptor> descriptorsGivenByShipDesign = new List<SimulationDescriptor>();

    #region Some read-only descriptor names

    /// <summary>
    /// Tag names checked against SimulationObject.Tags by the matching boolean properties below.
    /// </summary>
    public static readonly StaticString CannotFightTag = "CannotFight";
    public static readonly StaticString CannotBeScrappedTag = "CannotBeScrapped";
    public static readonly StaticString AlwaysInAFleetTag = "AlwaysInAFleet";
    public static readonly StaticString AlwaysInSameFleetTag = "AlwaysInSameFleet";

    public static readonly StaticString ShipSizeDescriptorType = "ShipSize";
    public static readonly StaticString ShipSizeSmall = "ShipSizeSmall";
    public static readonly StaticString ShipSizeMedium = "ShipSizeMedium";
    public static readonly StaticString ShipSizeLarge = "ShipSizeLarge";
    public static readonly StaticString ShipSizeMothership = "ShipSizeMothership";

    public static readonly StaticString ShipLevelDescriptorType = "ShipLevel";

    public static readonly StaticString CannotBeCapturedAfterBattleDescriptorName = "CannotBeCapturedAfterBattle";

    private static readonly StaticString ReadOnlyShipRoleTypeCivilianTag = "ShipRoleTypeCivilian";

    private static readonly StaticString ReadOnlyShipRoleSuperColonizerTag = "ShipRoleSuperColonizer";

    private static readonly StaticString ReadOnlyShipTypeIndestructibleTag = "ShipTypeIndestructible";

    private static readonly StaticString ReadOnlyShipStateLockedInGarrisonTag = "ShipStateLockedInGarrison";

    #endregion

    /// <summary>
    /// Name of the base descriptor that BuildSimulationObject looks up and adds to every new ship.
    /// </summary>
    private static StaticString shipGenericSimulationClass = "ClassShip";

    /// <summary>
    /// The simulation object is named "Ship#" plus the GUID. PreviousNodePosition starts invalid so
    /// that SetGarrison records the first fleet position it sees.
    /// </summary>
    public Ship(GameEntityGUID guid,ModifierForwardType modifierForward = ModifierForwardType.None)
        : base("Ship#" + guid, modifierForward)
    {
        this.GUID = guid;
        this.PreviousNodePosition = NodePosition.Invalid;
        BuildSimulationObject();
        PreferredFlotillaIndex = -1;
        UserName = string.Empty;
    }
    /// <summary>
    /// Applies only the two defaults below; GUID, PreviousNodePosition and the base descriptor are
    /// not set here.
    /// </summary>
    protected Ship()
    {
        PreferredFlotillaIndex = -1;
        UserName = string.Empty;
    }
    #region ICostResolutionContext Implementation
    SimulationObject ICostResolutionContext.SimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }
    #endregion

    /// <summary>
    /// Derived from the garrison, so a ship with no garrison has no empire and the empire-dependent
    /// calls below skip their work or return defaults.
    /// </summary>
    public virtual Empire Empire
    {
        get
        {
            if (this.Garrison != null)
            {
                return this.Garrison.Empire;
            }
            return null;
        }
    }

    #region IEntityActionInitiator Implementation
    /// <summary>
    /// The ship is its own stock location, so entity actions draw on the ship's simulation object.
    /// </summary>
    public IGameEntity StockLocation
    {
        get
        {
            return this;
        }
    }
    public SimulationObject StockLocationSimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }
    #endregion

    #region Siege Related API

    /// <summary>
    /// Returns -1 when there is no destruction module or no end-turn service. Otherwise the end
    /// turn is the start turn plus TurnsBeforeDestruction scaled by the game speed multiplier and
    /// rounded, clamped at zero. Example: start 10, 4 turns, multiplier 1.5 gives round(6) = 6 and
    /// end turn 16, so turn 14 returns 2 and turn 20 returns 0.
    /// </summary>
    public int GetRemainingChargeTurns()
    {
        var destructionModule = GetModuleByCategoryName(ModuleCategory.Destruction.ToString());
        if(destructionModule != null)
        {
            var endTurnService = Services.GetService<IEndTurnService>();
            if(endTurnService != null)
            {
                int startChargeTurn = (int)destructionModule.GetPropertyValue(SimulationProperties.ShipModule_Destruction.StartChargeTurn);
                int remainingturns = Mathf.RoundToInt(destructionModule.GetPropertyValue(SimulationProperties.ShipModule_Destruction.TurnsBeforeDestruction)*Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
                
                int endTurn = startChargeTurn + remainingturns;
                
                return Math.Max(endTurn - endTurnService.Turn, 0);
            }
        }
        return -1;
    }

    /// <summary>
    /// Writes the charge start as a base value; ResetProperties passes the current turn, so a reset
    /// restarts the countdown.
    /// </summary>
    public void RefreshDestructionCharge(int startChargeTurn)
    {
        var destructionModule = GetModuleByCategoryName(ModuleCategory.Destruction.ToString());
        if(destructionModule != null)
        {
            destructionModule.SetPropertyBaseValue(SimulationProperties.ShipModule_Destruction.StartChargeTurn, startChargeTurn);
        }
    }

    /// <summary>
    /// True only at zero remaining turns; the -1 returned when there is no module gives false.
    /// </summary>
    public bool HasAChargedDestructionWeapon()
    {
        return GetRemainingChargeTurns()==0;
    }
    /// <summary>
    /// Depends only on whether a destruction-category module is fitted, not on its charge.
    /// </summary>
    public bool CanDestroyPlanets()
    {
        var destructionModule = GetModuleByCategoryName(ModuleCategory.Destruction.ToString());
        if(destructionModule != null)
        {
            return true;
        }
        return false;
    }

    #endregion


    #region Progression

    public LevelUpRuleDefinition LevelUpRule { get; private set; }

    /// <summary>
    /// The simulation stores Level as a float; it is rounded to the nearest integer here.
    /// </summary>
    public int Level
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Ship.Level));
        }
    }

    public float Experience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.Experience);
        }
        private set
        {
            this.SetPropertyBaseValue(SimulationProperties.Ship.Experience, value);
        }
    }

    public float NextLevelRequestedExperience
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.NextLevelRequestedExperience);
        }
    }

    public float ExperiencePerTurn
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.Ship.ExperiencePerTurn);
        }
    }

    public ReadOnlyCollection<RankDefinition> ActiveRanks
    {
        get { return this.readOnlyActiveRanks ?? (this.readOnlyActiveRanks = this.activeRanks.AsReadOnly()); }
    }

    /// <summary>
    /// Removes the old rule's descriptors before adding the new rule's, so two rules never stack.
    /// Passing null strips the current rule and leaves none.
    /// </summary>
    public void SetLevelUpRule(LevelUpRuleDefinition levelUpRule)
    {
        if (this.LevelUpRule != null)
        {
            foreach (SimulationDescriptor descriptor in this.LevelUpRule.GetDescriptors())
            {
                RemoveDescriptor(descriptor);
            }
        }

        this.LevelUpRule = levelUpRule;

        if (this.LevelUpRule != null)
        {
            foreach (SimulationDescriptor descriptor in this.LevelUpRule.GetDescriptors())
            {
                AddDescriptor(descriptor, false);
            }
        }
    }

    /// <summary>
    /// Refreshes first so Experience and the requirement are current. The requirement is read once
    /// before the loop, so every level gained in one call costs the same amount. Example: 250
    /// experience, 100 needed, level 1 gives level 2 with 150 left, then level 3 with 50 left, and
    /// the loop stops there unless the rule's CanLevelUp refuses earlier. Leftover experience is
    /// written back, and the event is sent, only when at least one level was gained.
    /// </summary>
    public void UpdateLevel()
    {
        this.Refresh(silent:false);

        int level = this.Level;
        if (this.LevelUpRule != null)
        {
            float experience = this.Experience;
            float experienceNeeded = this.NextLevelRequestedExperience;

            bool gainedLevel = false;
            while (experience >= experienceNeeded && this.LevelUpRule.CanLevelUp(level))
            {
                gainedLevel = true;
                level++;

                experience -= experienceNeeded;

                this.SetPropertyBaseValue(SimulationProperties.Ship.Level, (float)level);
                // A silent refresh lets properties that depend on the new level update before
                // UpdateRanks checks which ranks are valid.
                this.Refresh(silent:true);

                this.UpdateRanks();
            }

            if (gainedLevel)
            {
                this.SimulationObject.SetPropertyBaseValue(SimulationProperties.Ship.Experience, experience);
                this.Refresh(silent:false);

                IEventService eventService = Services.GetService<IEventService>();
                if (eventService != null && this.Empire != null)
                {
                    eventService.Notify(new EventShipLevelup(this.Empire, this));
                }
            }
        }
    }

    /// <summary>
    /// First removes ranks that are no longer valid for the current level, then applies every rank
    /// offered by each pattern whose prerequisites pass. If the rank pattern database is missing it
    /// returns after the removals, without the final refresh.
    /// </summary>
    public void UpdateRanks()
    {
        // unapply ranks that are not valid anymore
        for (int index = this.activeRanks.Count - 1; index >= 0; index--)
        {
            if (this.activeRanks[index].IsLevelValid(this.Level) == false)
            {
                this.UnapplyRank(this.activeRanks[index], refresh: false);
            }
        }

        // A silent refresh between removing and applying makes the pattern prerequisites see the
        // ship without the dropped ranks.
        this.Refresh(silent: true);

        if (this.rankPatternDefinitions == null)
        {
            IDatabase<RankPatternDefinition> database = Databases.GetDatabase<RankPatternDefinition>(false);
            if (database == null)
            {
                return;
            }

            this.rankPatternDefinitions = database.GetValues();
        }

        // Apply the new ones
        for (int index = 0; index < this.rankPatternDefinitions.Length; index++)
        {
            if (!this.rankPatternDefinitions[index].CheckPrerequisites(this.prerequisiteContext))
            {
                continue;
            }

            // ApplyRank ignores ranks that are already active, so ranks that stay valid are not
            // applied twice.
            foreach (RankDefinition rankDefinition in this.rankPatternDefinitions[index].GetAvailableRanks(this.Level))
            {
                this.ApplyRank(rankDefinition, refresh: false);
            }
        }

        this.Refresh(silent: false);
    }

    /// <summary>
    /// A rank that is already active is ignored. Otherwise each of its descriptors goes through
    /// SwapDescriptor before the rank is recorded; pass refresh false to batch several changes
    /// under one refresh.
    /// </summary>
    public void ApplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if(this.ActiveRanks.Contains(rankDefinition))
        {
            return;
        }

        foreach (SimulationDescriptor simulationDescriptor in rankDefinition.GetDescriptors())
        {
            this.SwapDescriptor(simulationDescriptor);
        }

        this.activeRanks.Add(rankDefinition);

        if (refresh)
        {
            this.Refresh(silent: false);
        }
    }

    /// <summary>
    /// Descriptors are removed only when the rank was in the active list, so unapplying an unknown
    /// rank changes nothing.
    /// </summary>
    public void UnapplyRank(RankDefinition rankDefinition, bool refresh = true)
    {
        if(this.activeRanks.Remove(rankDefinition) == false)
        {
            return;
        }

        foreach (SimulationDescriptor simulationDescriptor in rankDefinition.GetDescriptors())
        {
            this.RemoveDescriptor(simulationDescriptor);
        }

        if (refresh)
        {
            this.Refresh(silent: false);
        }
    }

    /// <summary>
    /// The getter returns the computed experience and the setter writes the base value, so the new
    /// base is the current computed value plus the amount. UpdateLevel may then spend it on levels.
    /// </summary>
    public void AddExperience(float amount)
    {
        this.Experience += amount;
        this.UpdateLevel();
    }

    #endregion Progression

    #region Serialization

    /// <summary>
    /// Writes or reads the GUID, the design GUID, the preferred flotilla index and, from version 4,
    /// the user name. Older saves keep the empty name set by the constructor.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);

        // On write the bound design's GUID is stored. On read there is normally no design yet, so
        // the stored value is what Load later resolves.
        if (this.ShipDesign != null)
        {
            this.serializeShipDesignGUID = this.ShipDesign.GUID;
        }
        this.serializeShipDesignGUID = serializer.SerializeAttribute<GameEntityGUID>("ShipDesignGUID", this.serializeShipDesignGUID);

        this.PreferredFlotillaIndex = serializer.SerializeAttribute<int>("PreferredFlotillaIndex", this.PreferredFlotillaIndex);

        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 4u)
        {
            UserName = serializer.SerializeAttribute<string>("UserName", UserName);
        }
    }

    /// <summary>
    /// Serializes sections, population on board, the level-up rule reference, the names of
    /// design-given descriptors and the previous node position. On read it also reattaches sections
    /// as children and migrates manpower from old saves. A disposed ship is only logged, and
    /// serialization goes on.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        if (this.Disposed)
        {
            Diagnostics.LogError("Trying to serialize a disposed ship");
        }

        base.SerializeElements(serializer, versionProvider);

        this.Sections = serializer.SerializeElement<ShipSection>("Sections", this.Sections, "Section");

        // Read sections must become children again to take part in the simulation; on write they
        // already are.
        if (serializer.Mode == Serializer.SerializationMode.Read && this.Sections != null)
        {
            for (int index = 0; index < this.Sections.Length; index++)
            {
                this.AddChild(this.Sections[index]);
            }
        }

        this.PopulationOnBoard = serializer.SerializeElement<TransitingPopulation>("PopulationOnBoard", this.PopulationOnBoard, "TransitingPopulation");

        // The rule is stored as a database reference and looked up again in the
        // LevelUpRuleDefinition database on read.
        this.LevelUpRule = serializer.SerializeElement("LevelUpRuleReference", new DatabaseElementSerializer<LevelUpRuleDefinition>(this.LevelUpRule, Databases.GetDatabase<LevelUpRuleDefinition>(false)));

        // The shared name list is cleared so names from another ship never leak into this one.
        descriptorNamesGivenByShipDesign.Clear();
        if(serializer.Mode == Serializer.SerializationMode.Write)
        {
            for(var iDesc = 0; iDesc < this.descriptorsGivenByShipDesign.Count;iDesc++)
            {
                descriptorNamesGivenByShipDesign.Add(this.descriptorsGivenByShipDesign[iDesc].Name);
            }
        }
        // The serializer's returned list replaces the shared field; on read it holds the names
        // from the save.
        descriptorNamesGivenByShipDesign = serializer.SerializeElement<StaticString>("DescriptorsGivenByShipDesign", descriptorNamesGivenByShipDesign, "DescriptorName");
        if(serializer.Mode == Serializer.SerializationMode.Read)
        {
            var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor simulationDescriptor = null;
            // Names not found in the descriptor database, or every name when the database is
            // missing, are skipped, and found descriptors are appended to the existing list.
            for(var iDesc=0;iDesc < descriptorNamesGivenByShipDesign.Count;iDesc++)
            {
                var desc = descriptorNamesGivenByShipDesign[iDesc];
                if(simulationDescriptorDatabase != null && simulationDescriptorDatabase.TryGetValue(desc,out simulationDescriptor))
                {
                    this.descriptorsGivenByShipDesign.Add(simulationDescriptor);
                }
            }
        }

        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 2)
        {
            PreviousNodePosition = serializer.SerializeElement<NodePosition>("PreviousNodePosition", PreviousNodePosition);
        }        
        // Saves at version 2 or lower kept manpower in a property named LocalManpower; its value
        // is copied into ShipManpowerStock and the ship refreshed silently.
        if (serializer.Mode == Serializer.SerializationMode.Read && versionNumber <= 2)
        {   // versioning to 3
            float localManpower = this.GetPropertyValue("LocalManpower");
            this.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, localManpower);
            this.Refresh(true);
        }
    }

    #endregion Serialization

    #region Custom API

    /// <summary>
    /// True as soon as any module has a logistics definition; modules without a definition are
    /// skipped.
    /// </summary>
    public bool CanCollectResources()
    {
        for (int index = 0; index < this.Sections.Length; index++)
        {
            for (int subIndex = 0; subIndex < this.Sections[index].Modules.Count; subIndex++)
            {
                if (this.Sections[index].Modules[subIndex].Definition != null)
                {
                    if (this.Sections[index].Modules[subIndex].Definition is LogisticsModuleDefinition)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Merges the collectible resources of all logistics modules into a list without duplicates, in
    /// first-seen order. Example: modules offering [A, B] and [B, C] give [A, B, C].
    /// </summary>
    public IEnumerable<StaticString> GetCollectibleResources()
    {
        List<StaticString> resourceNameList = new List<StaticString>();

        foreach (LogisticsModuleDefinition logisticsModuleDefinition in this.GetLogisticsModuleDefinitions())
        {
            for (int index = 0; index < logisticsModuleDefinition.CollectibleResources.Length; index++)
            {
                StaticString resourceName = logisticsModuleDefinition.CollectibleResources[index];
                if (!resourceNameList.Contains(resourceName))
                {
                    resourceNameList.Add(resourceName);
                }
            }
        }

        return resourceNameList;
    }

    /// <summary>
    /// For each collectible resource, the per-turn amount is converted into empire lifeforce and
    /// summed. Whatever the conversion writes to lifeforceCost is added, since the call's boolean
    /// result is not checked.
    /// </summary>
    public float GetMaximumLifeforcePerTurn(ICostResolutionContext costResolutionContext)
    {
        float lifeforcePerTurn = 0f;
        foreach (StaticString resource in this.GetCollectibleResources())
        {
            float resourcePerTurn = this.GetResourceCollectedPerTurn(resource);
            float lifeforceCost;

            DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.Resources.EmpireLifeforce, resource, resourcePerTurn, costResolutionContext, out lifeforceCost);

            lifeforcePerTurn += lifeforceCost;
        }

        return lifeforcePerTurn;
    }

    /// <summary>
    /// True if any fitted logistics module definition lists the resource.
    /// </summary>
    public bool CanTransferResource(StaticString resourceDefinitionName)
    {
        foreach (LogisticsModuleDefinition logisticsModuleDefinition in this.GetLogisticsModuleDefinitions())
        {
            if (logisticsModuleDefinition.HasResource(resourceDefinitionName))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lazy iterator over modules with a logistics definition, in section order and then slot
    /// order; it walks Sections each time it is enumerated.
    /// </summary>
    public IEnumerable<Module> GetLogisticsModules()
    {
        for (int sectionId = 0; sectionId < this.Sections.Length; sectionId++)
        {
            ShipSection section = this.Sections[sectionId];
            for (int moduleId = 0; moduleId < section.Modules.Count; moduleId++)
            {
                Module module = section.Modules[moduleId];
                if (module.Definition != null)
                {
                    if ((module.Definition as LogisticsModuleDefinition) != null)
                    {
                        yield return module;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The cast cannot give null here, because GetLogisticsModules yields only logistics
    /// definitions.
    /// </summary>
    public IEnumerable<LogisticsModuleDefinition> GetLogisticsModuleDefinitions()
    {
        foreach (Module module in this.GetLogisticsModules())
        {
            yield return module.Definition as LogisticsModuleDefinition;
        }
        yield break;
    }

    /// <summary>
    /// Stops at the first weapon module of the requested type; non-weapon modules yield a null cast
    /// and are passed over.
    /// </summary>
    public bool HasWeaponModulesOfType(WeaponType type)
    {
        for (int iSection = 0; iSection < this.Sections.Length; iSection++)
        {
            ShipSection section = this.Sections[iSection];
            for (int iModule = 0; iModule < section.Modules.Count; iModule++)
            {
                Module module = section.Modules[iModule];
                WeaponModuleDefinition weaponModuleDefinition = module.Definition as WeaponModuleDefinition;
                if (weaponModuleDefinition != null && weaponModuleDefinition.Type == type)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first module, in section then module order, whose definition name matches, or
    /// null.
    /// </summary>
    public Module GetModuleByName(StaticString moduleDefinitionName)
    {
        for (int iSection = 0; iSection < this.Sections.Length; iSection++)
        {
            ShipSection section = this.Sections[iSection];
            for (int iModule = 0; iModule < section.Modules.Count; iModule++)
            {
                Module module = section.Modules[iModule];
                if (module.Definition != null)
                {
                    if (module.Definition.Name == moduleDefinitionName)
                    {
                        return module;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Compares the module's Category, turned into a string, with the given name. Modules without a
    /// definition are skipped even if they have a category. Callers pass ModuleCategory.Destruction
    /// as a string.
    /// </summary>
    public Module GetModuleByCategoryName(StaticString moduleCategory)
    {
        for (int iSection = 0; iSection < this.Sections.Length; iSection++)
        {
            ShipSection section = this.Sections[iSection];
            for (int iModule = 0; iModule < section.Modules.Count; iModule++)
            {
                Module module = section.Modules[iModule];
                if (module.Definition != null)
                {
                    if ((StaticString)module.Category.ToString() == moduleCategory)
                    {
                        return module;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Gives 0 when no logistics module lists the resource. Otherwise it sums, over all logistics
    /// modules, the property named after the resource with "TransferredPerTurn" appended, so
    /// resource R reads "RTransferredPerTurn".
    /// </summary>
    public float GetResourceCollectedPerTurn(StaticString resourceDefinitionName)
    {
        if(!this.CanTransferResource(resourceDefinitionName))
            return 0f;
        string propertyName = (string)resourceDefinitionName + "TransferredPerTurn";
        return this.GetTotalModulesPropertyValue(propertyName);
    }

    private float GetTotalModulesPropertyValue(StaticString propertyName)
    {
        float totalValue = 0f;
        foreach (Module module in this.GetLogisticsModules())
        {
            totalValue += module.SimulationObject.GetPropertyValue(propertyName);
        }

        return totalValue;
    }

    /// <summary>
    /// Compares the three current manpower values with the last snapshot and then overwrites the
    /// snapshot. It reports each change once: a second call with unchanged values returns false.
    /// </summary>
    public bool CheckForManpowerPropertyChange()
    {

        float maximumShipManpowerRefillRate = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpowerRefillRate);
        float maximumShipManpower = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
        float shipManpowerStock = this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);

        var result = maximumShipManpowerRefillRate != this.lastMaximumShipManpowerRefillRate || maximumShipManpower != this.lastMaximumShipManpower || shipManpowerStock != this.lastShipManpowerStock;

        this.lastMaximumShipManpowerRefillRate = maximumShipManpowerRefillRate;
        this.lastMaximumShipManpower = maximumShipManpower;
        this.lastShipManpowerStock = shipManpowerStock;

        return result;
    }

    /// <summary>
    /// The empire check runs first and short-circuits, so without an empire the snapshot is not
    /// updated and a change is still reported after the ship joins one.
    /// </summary>
    protected override void OnRefreshed()
    {
        base.OnRefreshed();
        if (this.Empire != null && this.CheckForManpowerPropertyChange())
        {
            DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(departmentOfDefense);
            departmentOfDefense.ManpowerRefillDirty = true;
        }
    }

    #endregion Custom API

    #region IGameEntity Implementation
    /// <summary>
    /// Set by the public constructor and overwritten by SerializeAttributes on read.
    /// </summary>
    public GameEntityGUID GUID { get; private set; }

    public bool Disposed { get { return this.disposed; } }

    #endregion IGameEntity Implementation

    /// <summary>
    /// The setter does no UsageCount bookkeeping; BindShipDesign, RetrofitShipDesign,
    /// UnbindShipDesign, Load and Dispose do it themselves.
    /// </summary>
    public ShipDesign ShipDesign { get; set; }

    public PrerequisiteContext PrerequisiteContext { get { return this.prerequisiteContext; } }

    /// <summary>
    /// Changed only through SetGarrison and cleared by Dispose.
    /// </summary>
    public Garrison Garrison { get; private set; }

    /// <summary>
    /// Invalid until SetGarrison sees a fleet; serialized from version 2.
    /// </summary>
    public NodePosition PreviousNodePosition { get; set; }

    public int CommandPoints
    {
        get
        {
            return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Ship.CommandPoints));
        }
    }

    /// <summary>
    /// Gets the garrison's money upkeep.
    /// </summary>
    public float GarrisonMoneyUpkeep
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.GarrisonMoneyUpkeep); }
    }

    public bool CanTakePartInBattle
    {
        get { return !this.SimulationObject.Tags.Contains(CannotFightTag); }
    }

    public bool CanBeScrapped
    {
        get { return !this.SimulationObject.Tags.Contains(CannotBeScrappedTag); }
    }

    public Encounter Encounter { get; set; }

    public bool AlwaysInAFleet
    {
        get { return this.SimulationObject.Tags.Contains(AlwaysInAFleetTag); }
    }

    public bool AlwaysInSameFleet
    {
        get { return this.SimulationObject.Tags.Contains(AlwaysInSameFleetTag); }
    }
        
    public float VisualImportanceScore
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.VisualImportanceScore); }
    }

    public float Movement
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.Movement); }
    }

    public float MaximumMovement
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.MaximumMovement); }
    }

    public float SpentMovement
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.SpentMovement); }
    }

    public float Health
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.Health); }
    }

    public float MaximumHealth
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.MaximumHealth); }
    }

    /// <summary>
    /// Adds the docked bonus of a colonized star system when the ship's fleet is in orbit and the
    /// fleet's own empire has a colonized system at that node. Other garrisons get only the ship's
    /// own value.
    /// </summary>
    public float FlatHealthRegeneration
    {
        get
        {
            float flatHealthRegeneration = this.GetPropertyValue(SimulationProperties.Ship.FlatHealthRegeneration);

            Fleet fleet = this.Garrison as Fleet;
            if (fleet != null && fleet.Position.IsInOrbit)
            {
                DepartmentOfTheInterior departmentOfTheInterior = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(departmentOfTheInterior);

                ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(fleet.NodePosition, false);
                if (starSystem != null)
                {
                    flatHealthRegeneration += starSystem.DockedFleetsFlatHealthRegeneration;
                }
            }

            return flatHealthRegeneration;
        }
    }

    /// <summary>
    /// Same orbit rule as FlatHealthRegeneration, applied to the fraction of maximum health
    /// regained per repair.
    /// </summary>
    public float HealthRegenerationRatio
    {
        get
        {
            float healthRegeneratioRatio = this.GetPropertyValue(SimulationProperties.Ship.HealthRegenerationRatio);

            Fleet fleet = this.Garrison as Fleet;
            if (fleet != null && fleet.Position.IsInOrbit)
            {
                DepartmentOfTheInterior departmentOfTheInterior = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(departmentOfTheInterior);

                ColonizedStarSystem starSystem = departmentOfTheInterior.GetStarSystem(fleet.NodePosition, false);
                if (starSystem != null)
                {
                    healthRegeneratioRatio += starSystem.DockedFleetsHealthRegenerationRatio;
                }
            }

            return healthRegeneratioRatio;
        }
    }

    /// <summary>
    /// If this value is > 0 and a fleet is formed around this ship, it will try to take this index for its flotilla.
    /// </summary>
    public int PreferredFlotillaIndex { get; set; }

    /// <summary>
    /// Null while no design is bound (before BindShipDesign, or after UnbindShipDesign or Dispose).
    /// Many methods below index it without a null check.
    /// </summary>
    public ShipSection[] Sections { get; private set; }

    public TransitingPopulation[] PopulationOnBoard { get; set; }

    /// <summary>
    /// Each tag property below returns false when there is no simulation object.
    /// </summary>
    public bool IsAutomated
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(AutomatedDeliveryFleetActionDefinition.AutomatedShipTag);
        }
    }

    public bool IsCivilianShip
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ReadOnlyShipRoleTypeCivilianTag);
        }
    }

    public bool IsSuperColonizer
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ReadOnlyShipRoleSuperColonizerTag);
        }
    }

    public bool IsMercenary
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(TradableShip.MercenaryShipTag);
        }
    }

    /// <summary>
    /// Taken from the fleet holding the ship; ships in other garrison types are never camouflaged.
    /// </summary>
    public bool IsCamouflaged
    {
        get
        {
            Fleet fleet = this.Garrison as Fleet;
            return fleet != null && fleet.IsCamouflaged;
        }
    }

    public bool IsIndestructible
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ReadOnlyShipTypeIndestructibleTag);
        }
    }

    public bool IsLockedInGarrison
    {
        get
        {
            return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ReadOnlyShipStateLockedInGarrisonTag);
        }
    }

    public int LockedInGarrisonRemainingTurns
    {
        get;
        set;
    }

    /// <summary>
    /// Returns the user set name of this ship.
    /// </summary>
    public string UserName
    {
        get;
        set;
    }

    /// <summary>
    /// Unlike the tag checks above, this defaults to true when there is no simulation object.
    /// </summary>
    public virtual bool CanBeCapturedAfterEncounter
    {
        get
        {
            if (this.SimulationObject != null)
            {
                return !this.SimulationObject.Tags.Contains(CannotBeCapturedAfterBattleDescriptorName);
            }

            return true;
        }
    }

    /// <summary>
    /// Sums the Count of each transiting population entry; null means 0.
    /// </summary>
    public int PopulationOnBoardCount
    {
        get
        {
            if (this.PopulationOnBoard == null)
            {
                return 0;
            }
                
            int sum = 0;
            for (int index = 0; index < this.PopulationOnBoard.Length; index++)
            {
                sum += this.PopulationOnBoard[index].Count;
            }
            return sum;
        }
    }

    #region IEmpireProvider Implementation

    /// <summary>
    /// -1 stands for "no empire", as there is no garrison.
    /// </summary>
    public int EmpireIndex
    {
        get
        {
            if (this.Empire != null)
            {
                return this.Empire.Index;
            }

            return -1;
        }
    }

    public Empire GetEmpire()
    {
        return this.Empire;
    }

    #endregion IEmpireProvider Implementation

    /// <summary>
    /// Fills result with one value per visible targeting range: the penalty-weighted offensive
    /// power of the weapon and squadron modules divided by their unpenalized power. If the ship is
    /// disposed it returns before clearing result, which then keeps its old contents.
    /// </summary>
    public void ComputeRangeEfficiencies(Dictionary<StaticString, float> result)
    {
        if (this.disposed)
        {
            return;
        }

        EncounterTargetingRangeDefinition[] ranges = Databases.GetDatabase<EncounterTargetingRangeDefinition>(false).GetValues();
        this.rangeKeys.Clear();
        result.Clear();
        this.rangeEfficienciesNoPenaltyDictionary.Clear();
        // Hidden ranges are left out, so result has keys only for visible ranges.
        foreach (EncounterTargetingRangeDefinition range in ranges)
        {
            if (!range.Hidden)
            {
                this.rangeKeys.Add(range.Name);
                result.Add(range.Name, 0f);
                this.rangeEfficienciesNoPenaltyDictionary.Add(range.Name, 0f);
            }
        }

        foreach (ShipSection section in this.Sections)
        {
            foreach (Module module in section.Modules)
            {
                if (module.Definition != null)
                {
                    if (module.Definition is WeaponModuleDefinition)
                    {
                        WeaponModuleDefinition weaponDefinition = module.Definition as WeaponModuleDefinition;
                        // A weapon adds its full power to the denominator of every visible range,
                        // but to the numerator only for ranges it lists, scaled by one minus that
                        // range's penalty. Example: a weapon with power 100 and penalty 0.25 at
                        // range A, not listing range B, plus a squadron with power 50, gives A =
                        // (75 + 50) / 150 ≈ 0.83 and B = 50 / 150 ≈ 0.33.
                        foreach (StaticString rangeKey in this.rangeKeys)
                        {
                            foreach (WeaponModuleDefinition.AvailableRange availableRange in weaponDefinition.AvailableRanges)
                            {
                                if (availableRange.TargetingRangeDefinition.Name == rangeKey)
                                {
                                    float weightedOffensiveMilitaryPower = (1f - module.GetPropertyValue(availableRange.PenaltyPropertyName)) * module.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                                    result[availableRange.TargetingRangeDefinition.Name] += weightedOffensiveMilitaryPower;
                                    // Only the first matching available range counts for each
                                    // range key.
                                    break;
                                }
                            }
                            this.rangeEfficienciesNoPenaltyDictionary[rangeKey] += module.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                        }
                    }
                    else if (module.Definition is SquadronModuleDefinition)
                    {
                        // Squadron modules count at full power in both sums for every range.
                        foreach (StaticString rangeKey in this.rangeKeys)
                        {
                            float offensiveMilitaryPower = module.GetPropertyValue(SimulationProperties.ShipModule.OffensiveMilitaryPower);
                            result[rangeKey] += offensiveMilitaryPower;
                            this.rangeEfficienciesNoPenaltyDictionary[rangeKey] += offensiveMilitaryPower;
                        }

                    }
                }
            }
        }

        foreach (StaticString rangeKey in this.rangeKeys)
        {
            // A range with zero unpenalized power keeps 0 and is not divided.
            if (this.rangeEfficienciesNoPenaltyDictionary[rangeKey] != 0f)
            {
                result[rangeKey] /= this.rangeEfficienciesNoPenaltyDictionary[rangeKey];
            }
        }
    }

    /// <summary>
    /// Returns the Core Section of the ship.
    /// There is no special handling within the game - at the moment
    /// </summary>
    public ShipSection GetCoreSection()
    {
        // Sections is filled by each definition's Index in BindShipDesign, so this returns the
        // section defined at index 0; it needs a bound design.
        return Sections[0];
    }

    /// <summary>
    /// Finishes a deserialized ship. It resolves the design from the stored GUID only when none is
    /// bound yet, loads sections against that design's layout, refreshes, builds the prerequisite
    /// context and then re-checks level and ranks. The context must exist before UpdateRanks tests
    /// rank prerequisites.
    /// </summary>
    public virtual void Load()
    {
        loaded = true;

        // On game load, the ship design serialized and referenced by GUID.
        if (this.ShipDesign == null && serializeShipDesignGUID.IsValid)
        {
            IShipDesignRepositoryService shipDesignService = Services.GetService<IShipDesignRepositoryService>();

            ShipDesign design;
            if (shipDesignService.TryGetValue(this.serializeShipDesignGUID, out design))
            {
                ShipDesign = design;
                // A design resolved here counts as a new user, matching the increment done by
                // BindShipDesign.
                this.ShipDesign.UsageCount++;
            }
            else
            {
                Game.LogError("Could not retrieve ShipDesign #{0}", serializeShipDesignGUID);
            }
        }

        // On game load, the sections don't have access to their ShipLayout, so load with it.
        if (this.Sections != null)
        {
            // Sections cannot load without a layout, so deserialized sections with no resolvable
            // design make Load throw.
            if (this.ShipDesign == null)
            {
                throw new Cyrotor.Diagnostics.Exception("Ship design must be valid.");
            }

            for (int i = 0; i < this.Sections.Length; i++)
            {
                ShipSection section = this.Sections[i];
                section.Load(this.ShipDesign.Layout);
            }
        }

        this.Refresh();
        this.BuildPrerequisiteContext();        

        // Check levelup and ranks
        this.UpdateLevel();
        // Runs even when UpdateLevel gained no level, so ranks are rechecked against the loaded
        // prerequisite state.
        this.UpdateRanks();
    }

    public virtual void LoadGame(Game game)
    {
    }

    /// <summary>
    /// Rebuilds the ship from a design: unbinds the old one, adds the design's descriptors, creates
    /// one section per section definition, applies slot link effects, resets properties and
    /// installs the design's level-up rule. UsageCount changes only when the design differs:
    /// rebinding the same design unbinds without decrementing and rebinds without incrementing. The
    /// layout-changed event is sent only when a different, previously bound design is replaced and
    /// the ship has an empire.
    /// </summary>
    public virtual void BindShipDesign(ShipDesign shipDesign)
    {
        bool swapDesignAndEmitEvent = this.ShipDesign != null && shipDesign != this.ShipDesign;
        bool newDesign = shipDesign != this.ShipDesign;
        if (this.ShipDesign != null)
        {
            UnbindShipDesign(decreaseUsageCount:newDesign);
        }

        // UnbindShipDesign removes these descriptors from the object but does not clear the list;
        // the clear happens here.
        this.descriptorsGivenByShipDesign.Clear();

        this.ShipDesign = shipDesign;
        if (newDesign)
        {
            ShipDesign.UsageCount++;
        }

        foreach (SimulationDescriptor descriptor in ShipDesign.GetDescriptorsToApplyOnShip())
        {
            descriptorsGivenByShipDesign.Add(descriptor);

            AddDescriptor(descriptor, false);
        }

        // Checked after the design's descriptors and UsageCount were already applied; an invalid
        // pattern throws and leaves them in place.
        if (shipDesign.Layout.Definition.SectionPattern == null || !shipDesign.Layout.Definition.SectionPattern.IsPatternValid())
        {
            throw new Cyrotor.Diagnostics.Exception("The section pattern for the layout is not valid");
        }

        // Sized from the pattern's count and filled by each definition's Index, so indices must
        // lie in 0 to count minus one.
        this.Sections = new ShipSection[shipDesign.Layout.Definition.SectionPattern.GetSectionsCount()];
        foreach (SectionDefinition sectionDefinition in shipDesign.Layout.Definition.SectionPattern.GetSections())
        {
            ShipSection shipSection = new ShipSection(shipDesign, sectionDefinition);
            this.AddChild(shipSection);
            shipSection.Load(shipDesign.Layout);

            Sections[sectionDefinition.Index] = shipSection;
        }

        if (ShipDesign.Layout.Links != null)
        {
            // Apply link effects.
            List<Module> moduleGroup = new List<Module>();
            // For each module and each link starting at its slot, the group holds that module plus
            // the modules in the link's other slots. Each linked module gets the pairwise effect
            // from this module, then the link checks the whole group. A link touching several
            // fitted slots is visited once from each of them.
            for (int sectionIndex = 0; sectionIndex < this.Sections.Length; sectionIndex++)
            {
                ShipSection section = this.Sections[sectionIndex];
                for (int moduleIndex = 0; moduleIndex < section.Modules.Count; moduleIndex++)
                {
                    Module module = section.Modules[moduleIndex];
                    foreach (SlotLink link in ShipDesign.Layout.GetLinksFromSlot(module.Slot))
                    {
                        // One list is reused for every link, so it is cleared before each group is
                        // built.
                        moduleGroup.Clear();
                        moduleGroup.Add(module);
                        for (int index = 0; index < link.Slots.Length; index++)
                        {
                            Slot slot = link.Slots[index];
                            if (slot == module.Slot)
                            {
                                continue;
                            }

                            // SlotsIdentificationData is read at the same index as link.Slots, so
                            // both arrays must describe the slots in the same order.
                            ShipSection linkedSection = this.Sections[link.Definition.SlotsIdentificationData[index].SectionIndex];
                            foreach (Module linkedModule in linkedSection.GetModulesBySlot(slot))
                            {
                                if (linkedModule == null)
                                {
                                    continue;
                                }

                                module.CheckAndApplyLinkEffects(linkedModule);
                                moduleGroup.Add(linkedModule);
                            }
                        }

                        link.CheckAndApplyLinkEffects(moduleGroup);
                    }
                }
            }
        }

        // Reset after the sections and link effects exist, so the sections' sealed properties,
        // probes, shield and destruction charge start from the new design's maxima.
        this.ResetProperties();
        this.SetLevelUpRule(ShipDesign.GetLevelUpRule());
        this.Refresh();

        if (swapDesignAndEmitEvent && this.Empire != null)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventShipLayoutChanged(this.Empire, this));
        }
    }

    /// <summary>
    /// Keeps the existing section objects and resets them against the new design instead of
    /// rebuilding them. The design-given descriptor list and the level-up rule are not changed
    /// here. It needs a bound design, whose UsageCount is lowered before the new one's is raised,
    /// and it always sends the layout event when there is an empire.
    /// </summary>
    public virtual void RetrofitShipDesign(ShipDesign shipDesign)
    {
        for (int i = 0; i < this.Sections.Length; i++)
        {
            this.Sections[i].ResetSection(shipDesign);
        }

        // Swap the design.
        this.ShipDesign.UsageCount--;

        this.ShipDesign = shipDesign;
        this.ShipDesign.UsageCount++;

        this.ResetProperties();
        this.Refresh();

        if (this.Empire != null)
        {
            IEventService eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventShipLayoutChanged(this.Empire, this));
        }
    }

    /// <summary>
    /// Disposes sections from last to first, removes the design's descriptors and level-up rule,
    /// refreshes, then optionally lowers UsageCount before dropping the design. BindShipDesign
    /// passes false when rebinding the same design so the count stays balanced.
    /// </summary>
    public virtual void UnbindShipDesign(bool decreaseUsageCount = true)
    {
        if (this.ShipDesign == null)
        {
            return;
        }

        if (this.Sections != null)
        {
            for (int index = this.Sections.Length - 1; index >= 0; index--)
            {
                ShipSection section = this.Sections[index];
                section.Dispose();
                this.Sections[index] = null;
            }

            this.Sections = null;
        }

        for (int i = 0; i < descriptorsGivenByShipDesign.Count;i++)
        {
            RemoveDescriptor(descriptorsGivenByShipDesign[i]);
        }
        SetLevelUpRule(null);

        this.Refresh();

        if(decreaseUsageCount)
            this.ShipDesign.UsageCount--;

        this.ShipDesign = null;
    }

    /// <summary>
    /// Any garrison, including null, is stored. The previous node position is captured only from
    /// the first fleet seen while the stored position is still invalid.
    /// </summary>
    public virtual void SetGarrison(Garrison garrison)
    {
        this.Garrison = garrison;
        if (this.PreviousNodePosition == NodePosition.Invalid)
        {
            Fleet fleet = garrison as Fleet;
            if (fleet != null)
            {
                this.PreviousNodePosition = fleet.NodePosition;
            }
        }
    }

    /// <summary>
    /// The first silent refresh makes the maxima current before stocks are filled from them.
    /// Sections then reset their sealed properties, probes and shield go to maximum, the
    /// destruction charge restarts at the current turn, and a final silent refresh applies it all.
    /// It needs Sections to be set.
    /// </summary>
    public virtual void ResetProperties()
    {
        this.Refresh(true);
        for (int i = 0; i < Sections.Length; i++)
        {
            Sections[i].ResetSealedProperties();
        }

        this.SetPropertyBaseValue(SimulationProperties.Ship.ShipProbeStock, this.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock));
       
        this.ResetShield();

        var endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        if(endTurnService != null)
        {
            RefreshDestructionCharge(endTurnService.Turn);
        }

        this.Refresh(true);
    }

    /// <summary>
    /// Refills the ships manpower from the empires manpower stock.
    /// </summary>
    public void RefillManpower()
    {
        if (this.Empire == null)
        {
            Game.LogError("Cannot refill manpower without an empire");
            return;
        }
        DepartmentOfTheTreasury treasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(treasury);

        float empireManpower = this.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        float shipManpower = this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
        float shipManpowerStock = this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);

        float refillAmount = Math.Min(shipManpower - shipManpowerStock, empireManpower);
        if(!treasury.TryTransferResources(this.Empire,DepartmentOfTheTreasury.Resources.EmpireManpower,-refillAmount))
        {
            Game.LogError("Could not transfer {0} manpower on {1}", -refillAmount, this.Empire);
        }
        this.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, shipManpowerStock + refillAmount);
    }

    /// <summary>
    /// Adds the flat regeneration plus the regeneration ratio times maximum health, then caps the
    /// result at full health. Example: 60 of 100, flat 5 and ratio 0.1 give 75 and a ratio of 0.75.
    /// A ship already at or above maximum is left alone.
    /// </summary>
    public virtual void AutoRepair()
    {
        float currentHealth = this.Health;
        float maximumHealth = this.MaximumHealth;

        if (currentHealth >= maximumHealth)
        {
            return;
        }

        currentHealth += this.FlatHealthRegeneration;
        currentHealth += this.HealthRegenerationRatio * maximumHealth;

        float healthRatio = Math.Min(currentHealth / maximumHealth, 1f);
        this.SetHealth(healthRatio);
    }

    /// <summary>
    /// Every section is reset to the same fraction of its own health, then the ship refreshes with
    /// notification.
    /// </summary>
    public virtual void SetHealth(float healthRatio)
    {
        for (int i = 0; i < Sections.Length; i++)
        {
            ShipSection section = this.Sections[i];
            section.ResetHealth(healthRatio);
        }

        this.Refresh(false);
    }

    #region Object overrides

    public override string ToString()
    {
        return base.ToString() + "#" + this.GUID;
    }

    #endregion Object overrides

    /// <summary>
    /// Adds the mapping info.
    /// </summary>
    /// <returns><c>True</c> if added info</returns>
    public bool AddMappingInfo(ref InterpreterContext context, Empire empire = null)
    {
        if (context == null)
        {
            context = new InterpreterContext();
        }

        context.Register("GUID", this.GUID);
        context.Register("Ship", this.SimulationObject);

        // Affinity
        string key = (string)this.GetDescriptorNameFromType("ShipFaction");
        string factionPrefix = "ShipFaction";
        View.Assert(key.StartsWith(factionPrefix));

        string shortAffinityMapping = key.Substring(factionPrefix.Length);
        context.Register("ShortAffinityMapping", shortAffinityMapping);

        if (this.ShipDesign != null)
        {
            context.Register("SpecialType", this.ShipDesign.CustomSkinName);
        }
        else
        {
            context.Register("SpecialType", string.Empty);
        }

        return true;
    }

    // Derived code from SimulationObjectWrapper

    /// <summary>
    /// Refreshes all informations about this ship.
    /// </summary>
    public override void Refresh(bool silent = false)
    {
        base.Refresh(silent);
        if (this.Sections != null)
        {
            for (int i = 0; i < this.Sections.Length; i++)
                if (this.Sections[i] != null)
                {
                    this.Sections[i].Refresh(silent);
                }
        }
    }

    /// <summary>
    /// Runs once. Base disposal comes first, then the ship drops its garrison, lowers the design's
    /// UsageCount, and disposes and clears its sections and on-board populations. It also empties
    /// the prerequisite interpreter context.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);
        if (disposing)
        {
            this.Garrison = null;

            if (this.ShipDesign != null)
            {
                this.ShipDesign.UsageCount--;
                this.ShipDesign = null;
            }

            this.descriptorsGivenByShipDesign.Clear();

            if (this.Sections != null)
            {
                for (int i = 0; i < this.Sections.Length; i++)
                {
                    this.Sections[i].Dispose();
                    this.Sections[i] = null;
                }
                this.Sections = null;
            }

            if (this.PopulationOnBoard != null)
            {
                for (int index = 0; index < this.PopulationOnBoard.Length; index++)
                {
                    this.PopulationOnBoard[index].Dispose();
                    this.PopulationOnBoard[index] = null;
                }
                this.PopulationOnBoard = null;
            }

            if (this.prerequisiteContext != null && this.prerequisiteContext.InterpreterContext != null)
            {
                this.prerequisiteContext.InterpreterContext.Clear();
            }
        }
    }

    /// <summary>
    /// Adds the base ship class descriptor, or only logs when the database lacks it, then refreshes
    /// silently so the base properties exist before any design is bound.
    /// </summary>
    protected virtual void BuildSimulationObject()
    {
        // Base descriptor.
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        Cyrotor.Unity.Simulation.SimulationDescriptor simulationDescriptor = null;

        if (simulationDescriptorDatabase.TryGetValue(shipGenericSimulationClass, out simulationDescriptor))
        {
            this.SimulationObject.AddDescriptor(simulationDescriptor);
        }
        else
        {
            Diagnostics.LogError(Diagnostics.Flags.Default, "The descriptor '{0}' cannot be found in the database", shipGenericSimulationClass);
        }

        this.Refresh(true);
    }

    /// <summary>
    /// Registers the simulation object under the context name so prerequisite expressions evaluated
    /// for rank patterns can read the ship's properties.
    /// </summary>
    private void BuildPrerequisiteContext()
    {
        this.prerequisiteContext = new PrerequisiteContext(base.SimulationObject);
        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, base.SimulationObject);
    }

    /// <summary>
    /// A null section is ignored; pass refresh false to remove several sections under one refresh.
    /// </summary>
    private void RemoveSection(ShipSection section, bool refresh = true)
    {
        if (section == null)
        {
            return;
        }

        base.RemoveChild(section);

        if (refresh)
        {
            Refresh(false);
        }
    }

    /// <summary>
    /// Fills the shield to its current maximum; ResetProperties calls it after a refresh so that
    /// maximum is up to date.
    /// </summary>
    private void ResetShield()
    {
        this.SetPropertyBaseValue(SimulationProperties.Ship.Shield, this.GetPropertyValue(SimulationProperties.Ship.MaximumShield));
    }

    /// <summary>
    /// False without a design, empire or garrison. Otherwise it asks the defense department whether
    /// the ship can be retrofitted to the latest design of its model, and the computed costs are
    /// discarded.
    /// </summary>
    private bool IsRetrofitable()
    {
        if (this.ShipDesign == null || this.Empire == null || this.Garrison == null)
        {
            return false;
        }

        ShipDesign latestShipDesign = this.Empire.GetAgency<DepartmentOfDefense>().GetLatestShipDesignOfModel(this.ShipDesign.Model);
        if (latestShipDesign != null)
        {
            System.Collections.Generic.List<RetrofitCost> retrofitCosts;
            return DepartmentOfDefense.CanRetrofitShip(this.Empire, this, latestShipDesign, out retrofitCosts, null);
        }

        return false;
    }

    /// <summary>
    /// False without an empire or garrison; otherwise the department's repair check decides, and
    /// the repair cost is discarded.
    /// </summary>
    private bool IsRepairable()
    {
        if (this.Empire == null || this.Garrison == null)
        {
            return false;
        }

        float repairCost;
        return DepartmentOfDefense.CanRepairShip(this.Empire, this, out repairCost, null);
    }
}
