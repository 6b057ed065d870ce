/*
 * Wraps a recipe from one empire's treasury recipe slot for display. The constructor builds one
 * ingredient wrapper per recipe ingredient. It also derives a colony level from the slot's GUI
 * element, and that level sets the title. Most cost, prerequisite and descriptor members forward
 * straight to the wrapped Recipe. The effect list joins the slot's own effect descriptors with
 * every ingredient's descriptors. Upkeep is read from the recipe's upkeep-type descriptors, and
 * only the system money upkeep property is kept.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class GuiRecipe : GuiWrapper, IGuiConstructible, IIngredientsProvider, IDescriptorSpecialEffectProvider, IGuiCategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IFinalCostsProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IDescriptorEffectInQueueProvider, IUpkeepProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// canCreate only changes the Description, which adds a CannotCreateRecipe failure when it is
    /// false.
    /// </summary>
    public GuiRecipe(Recipe recipe, bool canCreate = true) : base((string)recipe.Name)
    {
        this.Recipe = recipe;
        this.SlotIndex = recipe.SlotIndex;
        this.GuiIngredients = new List<GuiIngredient>();
        this.guiElement = Gui.GetGuiElement(recipe.ShortName);
        this.CanCreate = canCreate;

        // GuiIngredients keeps the same order as recipe.Ingredients. GetDescriptors relies on that
        // order when it appends each ingredient's effects.
        for (int i = 0; i < recipe.Ingredients.Length; i++)
        {
            this.GuiIngredients.Add(Gui.GuiWrapperProviderService.GetGuiIngredient(recipe.Ingredients[i].Name));
        }

        // The owning empire's treasury is looked up only so the two assertions below can check
        // that the slot index is in range of its available recipe slots.
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        DepartmentOfTheTreasury departmentOfTheTreasury = game.Empires[recipe.EmpireIndex].GetAgency<DepartmentOfTheTreasury>();
        Gui.AssertNotNull(departmentOfTheTreasury);
        Gui.AssertNotNull(this.SlotIndex >= 0 && this.SlotIndex < departmentOfTheTreasury.AvailableRecipeSlots.Count);

        // Level is one below the slot element's Level, or 1 when the slot has no
        // RecipeSlotGuiElement. For example, an element Level of 3 gives Level 2, and Title then
        // asks for "ColonyLevel3".
        RecipeSlotDefinition recipeSlotDefinition = RecipeSlotDefinition.GetRecipeSlotDefinition(this.SlotIndex);
        RecipeSlotGuiElement element = Gui.GetGuiElement(recipeSlotDefinition.Name) as RecipeSlotGuiElement;
        if (element != null)
        {
            this.Level = element.Level - 1;
        }
        else
        {
            this.Level = 1;
        }
    }

    public override string Title
    {
        get
        {
            // The title key adds 1 back to Level, so a missing slot element (Level 1) shows
            // "ColonyLevel2".
            return Gui.GetTitle((StaticString)("ColonyLevel" + (this.Level + 1)));
        }
    }

    public override string Description
    {
        get
        {
            string description = Gui.GetDescription(this.Recipe.ShortName);
            if (this.CanCreate)
            {
                return description;
            }
            return Gui.FormatFailure(description, (string)FailureFlags.CannotCreateRecipe);
        }
    }

    public override string Category
    {
        get
        {
            return (string)Recipe.ReadOnlyCategory;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "Recipe";
        }
    }

    public IConstructible Constructible
    {
        get
        {
            return this.Recipe;
        }
    }

    public Construction Construction { get; set; }

    public Tags IgnoreContextTags
    {
        get
        {
            return this.Recipe.IgnoreContextTags;
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return this.Recipe.DefaultClass;
        }
    }

    /// <summary>
    /// This member and the three after it return null, or 0 for the buyout modifier, when no Recipe
    /// is set.
    /// </summary>
    public ICost[] Costs
    {
        get
        {
            if (this.Recipe != null)
            {
                return this.Recipe.Costs;
            }
            return null;
        }
    }

    public IStock[] CurrentStocks
    {
        get
        {
            if (this.Recipe != null)
            {
                return this.Recipe.CurrentStocks;
            }
            return null;
        }
    }

    public CostReduction[] CostReductions
    {
        get
        {
            if (this.Recipe != null)
            {
                return this.Recipe.CostReductions;
            }
            return null;
        }
    }

    public float BuyoutCostModifier
    {
        get
        {
            if (this.Recipe != null)
            {
                return this.Recipe.BuyoutCostModifier;
            }
            return 0f;
        }
    }

    public Prerequisite[] Prerequisites
    {
        get
        {
            return this.Recipe.Prerequisites;
        }
    }

    public MetaPrerequisite[] MetaPrerequisites
    {
        get
        {
            return this.Recipe.MetaPrerequisites;
        }
    }

    public StaticString DefaultClassInQueue
    {
        get
        {
            return this.Recipe.DefaultClassInQueue;
        }
    }

    /// <summary>
    /// Returns "-" when no upkeep values are found, otherwise the system money upkeep with no
    /// decimals, followed by the tag.
    /// </summary>
    public string Upkeep
    {
        get
        {
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            if (upkeepValues == null || upkeepValues.Count == 0)
            {
                return "-";
            }
            float moneyUpkeep = 0f;
            // Only the system money upkeep is shown; moneyUpkeep stays 0 if that key is absent. The
            // value is followed by the [upkeepColored] tag.
            upkeepValues.TryGetValue(SimulationProperties.StarSystem.SystemMoneyUpkeep, out moneyUpkeep);
            return Cyrotor.Extensions.FloatExtensions.ToString(moneyUpkeep, 0, false, false) + " [upkeepColored]";
        }
    }

    /// <summary>
    /// Sums every value in UpkeepValues. With the base getter that dictionary holds at most the
    /// money upkeep, so the total equals it, or 0 when it is empty.
    /// </summary>
    public float UpkeepTotalValue
    {
        get
        {
            float total = 0f;
            var upkeepValues = this.UpkeepValues;
            foreach (KeyValuePair<StaticString, float> upkeepEntry in upkeepValues)
            {
                total += upkeepEntry.Value;
            }
            return total;
        }
    }

    /// <summary>
    /// Builds a fresh dictionary on each read by scanning the recipe's own descriptors (through
    /// Constructible), not the slot and ingredient descriptors from GetDescriptors. Only
    /// descriptors of the upkeep type are checked.
    /// </summary>
    public virtual Dictionary<StaticString, float> UpkeepValues
    {
        get
        {
            Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
            StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
            foreach (SimulationDescriptor simulationDescriptor in this.Constructible.GetDescriptors())
            {
                if (simulationDescriptor.Type != GuiConstructibleElement.ReadOnlyUpkeepDescriptorType)
                {
                    continue;
                }
                for (int i = 0; i < simulationDescriptor.SimulationPropertyDescriptors.Length; i++)
                {
                    // Within one descriptor only the first property matching SystemMoneyUpkeep is
                    // taken. Dictionary.Add throws if a second upkeep descriptor also carries that
                    // property.
                    if (systemMoneyUpkeep.CompareHandleTo(simulationDescriptor.SimulationPropertyDescriptors[i].NameHandle) == 0)
                    {
                        dictionary.Add(systemMoneyUpkeep, simulationDescriptor.SimulationPropertyDescriptors[i].BaseValue);
                        break;
                    }
                }
            }
            return dictionary;
        }
    }

    public int SlotIndex { get; private set; }

    public Recipe Recipe { get; private set; }

    public int Level { get; private set; }

    public List<GuiIngredient> GuiIngredients { get; private set; }

    public bool CanCreate { get; private set; }

    public override Texture2D GetImage(StaticString size)
    {
        Texture2D texture2D;
        // A skinned texture for the recipe's GUI element is preferred. Otherwise the texture is
        // looked up by the recipe's short name.
        if (!Gui.TryGetSkinnedTexture(this.guiElement, size, out texture2D))
        {
            texture2D = Gui.GetTexture(this.Recipe.ShortName, size);
        }
        return texture2D;
    }

    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        return Gui.FormatCosts(this.Recipe, costResolutionContext);
    }

    /// <summary>
    /// Returns a new list each call: the slot definition's effect descriptors first, then each
    /// ingredient's descriptors in ingredient order.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
        RecipeSlotDefinition recipeSlotDefinition = RecipeSlotDefinition.GetRecipeSlotDefinition(this.SlotIndex);
        Gui.AssertNotNull(recipeSlotDefinition);
        descriptors.AddRange(recipeSlotDefinition.EffectDescriptors);
        for (int i = 0; i < this.GuiIngredients.Count; i++)
        {
            descriptors.AddRange(this.GuiIngredients[i].GetDescriptors());
        }
        return descriptors;
    }

    public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
    {
        return this.Recipe.GetDescriptorsInQueue();
    }

    /// <summary>
    /// Flattens the effect descriptors of every recipe special effect, in order, into one new list.
    /// The list is empty when there are none.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetSpecialDescriptors()
    {
        List<SimulationDescriptor> specialDescriptors = new List<SimulationDescriptor>();
        for (int i = 0; i < this.Recipe.SpecialEffects.Length; i++)
        {
            specialDescriptors.AddRange(this.Recipe.SpecialEffects[i].EffectDescriptors);
        }
        return specialDescriptors;
    }

    /// <summary>
    /// Adds up the production cost of each cost entry whose resource is SystemProduction, resolved
    /// through the given context. Returns 0 when Costs is null or has no such entry.
    /// </summary>
    public float GetIndustryCost(ICostResolutionContext context)
    {
        float industryCost = 0f;
        if (this.Constructible.Costs != null)
        {
            for (int i = 0; i < this.Constructible.Costs.Length; i++)
            {
                if (this.Constructible.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                {
                    industryCost += DepartmentOfTheTreasury.GetProductionCost(context, this.Constructible.Costs[i]);
                }
            }
        }
        return industryCost;
    }
}
