/*
 * A recipe is a per-empire constructible placed on a colonized star system, built from ingredient
 * definitions plus special effects and bound to one slot index. Its costs and supervisor gains are
 * aggregated from the ingredients on first access and then cached. Its descriptors join the slot
 * definition's effects with each ingredient's effects, while special-effect descriptors are
 * gathered separately. It is available only to its own empire, on a star system whose level
 * matches the slot and may still level up. Saves keep GUID, slot and empire as attributes and
 * ingredients and special effects as name references, which are looked up in the databases again
 * on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class Recipe : IConstructible, ISerializable, IGameEntity, ICategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IScoreProviderProvider, IPopulationEventDefinitionProvider, IDescriptorEffectInQueueProvider, ISupervisorGainProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// Fixed identifiers returned by Category, ScoreProviderReference and DefaultClass;
    /// DefaultClassInQueue returns DefaultClass as well.
    /// </summary>
    public static readonly StaticString ReadOnlyCategory = new StaticString("CategoryRecipeImprovement");

    public static readonly StaticString ReadOnlyScoreProvider = new StaticString("RecipeImprovementBuilt");

    public static readonly StaticString ReadOnlyDefaultClass = new StaticString("ClassColonizedStarSystem");

    private Prerequisite[] prerequisites;

    private MetaPrerequisite[] metaPrerequisites;

    /// <summary>
    /// Replaced with an empty array by its getter on first read, so callers never receive null.
    /// </summary>
    private SimulationDescriptor[] inProgressDescriptors;

    private SimulationDescriptor[] queuedDescriptors;

    /// <summary>
    /// Built once by SupervisorGains from the ingredients; later changes to Ingredients are not
    /// reflected once this is set.
    /// </summary>
    private SupervisorGain[] aggregatedSupervisorGains;

    /// <summary>
    /// Built once by Costs, with every slot-dependent ingredient cost already bound to SlotIndex.
    /// </summary>
    private ICost[] aggregatedCosts;

    private CostReduction[] costReductions;

    /// <summary>
    /// Name and ShortName fill these on first read and keep them afterwards.
    /// </summary>
    private string name = string.Empty;

    private string shortName = string.Empty;

    public Recipe(int empireIndex, GameEntityGUID guid,
        RecipeIngredientDefinition[] ingredients, RecipeSpecialEffectDefinition[] specialEffects,
        int slotIndex, RecipeValidityState validity)
    {
        this.EmpireIndex = empireIndex;
        this.GUID = guid;
        this.Ingredients = ingredients;
        this.SpecialEffects = specialEffects;
        this.Validity = validity;
        this.SlotIndex = slotIndex;
        // Every recipe made by this constructor starts tagged as not buyable; on load,
        // SerializeElements replaces Tags with the saved element.
        this.Tags = new Tags(new object[]
        {
            ConstructibleTags.TagNoBuyout.ToString()
        });
    }

    /// <summary>
    /// Leaves Ingredients and SpecialEffects null until SerializeElements reads them, so Costs,
    /// SupervisorGains and the descriptor methods need that step first.
    /// </summary>
    public Recipe() {}

    public StaticString Category { get { return Recipe.ReadOnlyCategory; } }

    public SimulationDescriptor[] InProgressDescriptors
    {
        get
        {
            if (this.inProgressDescriptors == null)
            {
                this.inProgressDescriptors = new SimulationDescriptor[0];
            }
            return this.inProgressDescriptors;
        }
    }
    public SimulationDescriptor[] QueuedDescriptors
    {
        get
        {
            if (this.queuedDescriptors == null)
            {
                this.queuedDescriptors = new SimulationDescriptor[0];
            }
            return this.queuedDescriptors;
        }
    }

    public EntityActionDefinition ConstructionQueueEntityActionDefinition { get { return null; } }

    public StaticString DefaultClassInQueue { get { return DefaultClass; } }

    public bool Hidden { get { return false; } }
    public int AdditionalGUIDsCount { get { return 1; } }
    public Tags IgnoreContextTags { get { return null; } }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get { return null; } }
    public Prerequisite[] Prerequisites
    {
        get
        {
            if (this.prerequisites == null)
            {
                this.prerequisites = new Prerequisite[0];
            }
            return this.prerequisites;
        }
    }
    public MetaPrerequisite[] MetaPrerequisites
    {
        get
        {
            if (this.metaPrerequisites == null)
            {
                this.metaPrerequisites = new MetaPrerequisite[0];
            }
            return this.metaPrerequisites;
        }
    }
    public StaticString ScoreProviderReference { get { return ReadOnlyScoreProvider; } }
    public bool Stackable { get { return false; } }
    public StaticString SubCategory { get { return StaticString.Empty; } }
    public Tags Tags { get; protected set; }
    /// <summary>
    /// Sums weights per gain name across all ingredients, skipping ingredients without gains. For
    /// example, ingredient A with {X: 0.5} and ingredient B with {X: 0.25, Y: 1} give two gains, X
    /// 0.75 and Y 1. The output order follows the dictionary's enumeration.
    /// </summary>
    public SupervisorGain[] SupervisorGains
    {
        get
        {
            if (this.aggregatedSupervisorGains == null)
            {
                Dictionary<StaticString, float> gains = new Dictionary<StaticString, float>();
                for (int index = 0; index < this.Ingredients.Length; index++)
                {
                    RecipeIngredientDefinition ingredient = this.Ingredients[index];
                    if (ingredient.SupervisorGains == null)
                        continue;
                    for (int index2 = 0; index2 < ingredient.SupervisorGains.Length; index2++)
                    {
                        if (gains.ContainsKey(ingredient.SupervisorGains[index2].Name))
                            gains[ingredient.SupervisorGains[index2].Name] += ingredient.SupervisorGains[index2].Weight;
                        else
                            gains.Add(ingredient.SupervisorGains[index2].Name, ingredient.SupervisorGains[index2].Weight);
                    }
                }
                int j = 0;
                this.aggregatedSupervisorGains = new SupervisorGain[gains.Count];
                foreach (KeyValuePair<StaticString, float> pair in gains)
                    this.aggregatedSupervisorGains[j++] = new SupervisorGain(pair.Key, pair.Value);
            }
            return this.aggregatedSupervisorGains;
        }
    }

    /// <summary>
    /// Returns the in-progress descriptors, not QueuedDescriptors.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
    {
        return this.InProgressDescriptors;
    }

    /// <summary>
    /// Recipe slot N belongs to star-system level N+1. A system at Level 1 accepts only SlotIndex
    /// 0, and only while its LevelUpRule allows levelling up from that level. Any other context
    /// type, or another empire, gives false.
    /// </summary>
    public bool IsAvailableOnContext(Empire empire, IGameEntity context)
    {
        Game.AssertNotNull(empire);
        if (this.EmpireIndex != empire.Index)
        {
            return false;
        }
        ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            return false;
        }
        Game.AssertNotNull(colonizedStarSystem.LevelUpRule);
        if (colonizedStarSystem.Level - 1 != this.SlotIndex || !colonizedStarSystem.LevelUpRule.CanLevelUp(colonizedStarSystem.Level))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Deliberately does nothing.
    /// </summary>
    public void NotifyConstructionUsage(Construction construction, bool usage) {}

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        // SlotIndex is stored under the attribute name TechnologyEraNumber, so renaming either
        // side stops existing saves from loading this value.
        this.SlotIndex = serializer.SerializeAttribute<int>("TechnologyEraNumber", this.SlotIndex);
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
    }

    /// <summary>
    /// On write, each ingredient and special effect is reduced to its name. The same
    /// SerializeElement calls then either write those lists or return the lists read from the save.
    /// On read, names missing from the databases are logged and dropped, so a loaded recipe can
    /// hold fewer ingredients than it was saved with. Tags are handled last, in both modes.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        List<ReferenceSerializer> firstSerializableItem = new List<ReferenceSerializer>();
        List<ReferenceSerializer> SpecialSerializableItem = new List<ReferenceSerializer>();

        if (serializer.Mode == Serializer.SerializationMode.Write)
        {
            foreach (RecipeIngredientDefinition ingredient in this.Ingredients)
            {
                firstSerializableItem.Add(new ReferenceSerializer(ingredient.Name));
            }
            foreach (RecipeSpecialEffectDefinition special in this.SpecialEffects)
            {
                SpecialSerializableItem.Add(new ReferenceSerializer(special.Name));
            }
        }

        firstSerializableItem = serializer.SerializeElement<ReferenceSerializer>("IngredientReferences", firstSerializableItem);
        SpecialSerializableItem = serializer.SerializeElement<ReferenceSerializer>("SpecialEffectsReferences", SpecialSerializableItem);
        
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            IDatabase<RecipeIngredientDefinition> ingredientDatabase = Databases.GetDatabase<RecipeIngredientDefinition>(false);
            IDatabase<RecipeSpecialEffectDefinition> specialDatabase = Databases.GetDatabase<RecipeSpecialEffectDefinition>(false);

            List<RecipeIngredientDefinition> ingredientDefinitions = new List<RecipeIngredientDefinition>();
            List<RecipeSpecialEffectDefinition> specialDefinitions = new List<RecipeSpecialEffectDefinition>();

            foreach (ReferenceSerializer reference in firstSerializableItem)
            {
                RecipeIngredientDefinition definition;
                if (ingredientDatabase.TryGetValue(reference.Name, out definition))
                {
                    ingredientDefinitions.Add(definition);
                }
                else
                    Diagnostics.LogError("Could not deserialize recipe : ingredient {0} not in database.", reference.Name);

            }
            foreach (ReferenceSerializer reference in SpecialSerializableItem)
            {
                RecipeSpecialEffectDefinition definition;
                if (specialDatabase.TryGetValue(reference.Name, out definition))
                {
                    specialDefinitions.Add(definition);
                }
                else
                    Diagnostics.LogError("Could not deserialize recipe : special effect {0} not in database.", reference.Name);
            }

            this.Ingredients = ingredientDefinitions.ToArray();
            this.SpecialEffects = specialDefinitions.ToArray();
        }

        this.Tags = serializer.SerializeElement<Tags>("Tags", this.Tags);
    }

    public int EmpireIndex { get; private set; }
    public GameEntityGUID GUID { get; private set; }
    /// <summary>
    /// Joins the empire and the short name. For example, EmpireIndex 2 with SlotIndex 0 gives
    /// "Empire2Recipe1". The result is cached on first read, so it should not be read before
    /// SlotIndex and EmpireIndex are final.
    /// </summary>
    public StaticString Name
    {
        get
        {
            if (string.IsNullOrEmpty(this.name))
            {
                this.name = "Empire" + this.EmpireIndex + (string)this.ShortName;
            }
            return (StaticString)this.name;
        }
    }
    public StaticString ShortName
    {
        get
        {
            if (string.IsNullOrEmpty(this.shortName))
            {
                // Numbering is 1-based: SlotIndex 0 becomes "Recipe1".
                this.shortName = "Recipe" + (this.SlotIndex + 1);
            }
            return (StaticString)this.shortName;
        }
    }

    public RecipeIngredientDefinition[] Ingredients { get; private set; }
    public RecipeSpecialEffectDefinition[] SpecialEffects { get; private set; }

    /// <summary>
    /// Walks every ingredient's costs. Each RecipeIngredientCost is copied with this recipe's
    /// SlotIndex bound into its formula, and other cost types are passed on unchanged. All of them
    /// are combined through CostHelper.AddCost into one list, which is cached as an array.
    /// </summary>
    public ICost[] Costs
    {
        get
        {
            if (this.aggregatedCosts == null)
            {
                List<ICost> costs = new List<ICost>();
                foreach (RecipeIngredientDefinition ingredient in this.Ingredients)
                {
                    for (int costIndex = 0; costIndex < ingredient.Costs.Length; costIndex++)
                    {
                        ICost cost = ingredient.Costs[costIndex];
                        RecipeIngredientCost customCost = cost as RecipeIngredientCost;
                        if (customCost != null)
                            cost = new RecipeIngredientCost(customCost, this.SlotIndex);
                        CostHelper.AddCost(cost, ref costs);
                    }
                }
                this.aggregatedCosts = costs.ToArray();
            }
            return this.aggregatedCosts;
        }
    }
    public IStock[] CurrentStocks { get { return null; } }
    public CostReduction[] CostReductions
    {
        get
        {
            if (this.costReductions == null)
            {
                this.costReductions = new CostReduction[0];
            }
            return this.costReductions;
        }
        protected set
        {
            this.costReductions = value;
        }
    }
    /// <summary>
    /// Never assigned in this class, so it keeps its default of 0.
    /// </summary>
    public float BuyoutCostModifier { get; protected set; }
    public RecipeValidityState Validity { get; private set; }
    public int SlotIndex { get; private set; }

    public StaticString DefaultClass { get { return ReadOnlyDefaultClass; } }

    /// <summary>
    /// Stops at the first aggregated cost that cannot be afforded; with no costs the result is
    /// true.
    /// </summary>
    public bool IsAffordable(Empire empire)
    {
        if (this.Costs != null)
        {
            for (int index = 0; index < this.Costs.Length; index++)
            {
                if (!DepartmentOfTheTreasury.CanAffordCost(Gui.PlayerEmpire, this, this.Costs[index]))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Compares the lists as sets of members after checking that their counts are equal, so order
    /// is ignored: [A, B] matches [B, A].
    /// </summary>
    public bool HasTheseIngredients(List<RecipeIngredientDefinition> ingredients)
    {
        if (this.Ingredients.Length != ingredients.Count)
            return false;
        for (int j = 0; j < this.Ingredients.Length; j++)
        {
            if (!ingredients.Contains(this.Ingredients[j]))
                return false;
        }
        return true;
    }

    /// <summary>
    /// The slot definition's effects come first, then each ingredient's effects in ingredient
    /// order. Special effects are left to GetSpecialDescriptors.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        List<SimulationDescriptor> simulationDescriptors = new List<SimulationDescriptor>();
        
        RecipeSlotDefinition slotDefinition = RecipeSlotDefinition.GetRecipeSlotDefinition(this.SlotIndex);
        Game.AssertNotNull(slotDefinition);
        simulationDescriptors.AddRange(slotDefinition.EffectDescriptors);

        for (int j = 0; j < this.Ingredients.Length; j++)
            simulationDescriptors.AddRange(this.Ingredients[j].EffectDescriptors);
            
        return simulationDescriptors;
    }

    public IEnumerable<SimulationDescriptor> GetSpecialDescriptors()
    {
        List<SimulationDescriptor> simulationDescriptors = new List<SimulationDescriptor>();

        for (int j = 0; j < this.SpecialEffects.Length; j++)
            simulationDescriptors.AddRange(this.SpecialEffects[j].EffectDescriptors);
        
        return simulationDescriptors;
    }

    /// <summary>
    /// Carries one database name so that ingredients and special effects are saved by reference,
    /// not by content.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1)]
    private struct ReferenceSerializer : ISerializable
    {
        public ReferenceSerializer(StaticString name)
        {
            // A struct constructor must assign the whole instance before it can call the
            // auto-property setter on the next line.
            this = default(ReferenceSerializer);
            this.Name = name;
        }

        public StaticString Name { get; private set; }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {}
    }
}
