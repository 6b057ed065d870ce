/*
 * Summarises every deposit of one definition across the planets of a star system. The constructor
 * counts all deposits and their total quantity. It separately counts deposits on colonized planets
 * and, when the owner or player empire may exploit the definition, their quantity. IsExploited
 * then reads these fixed totals to say whether an empire exploits the group and whether ownership
 * is full or partial. Counts are taken once and are not refreshed afterwards.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiResourceDepositGroup : GuiWrapper, IResourceDepositInfoProvider, IBoosterProvider, IDescriptorEffectProvider
{
    private Empire ownerEmpire;

    public GuiResourceDepositGroup(StarSystemNode starSystemNode, ResourceDepositDefinition depositDefinition, Empire ownerEmpire = null) : base((string)depositDefinition.Name)
    {
        this.ownerEmpire = ownerEmpire;
        Definition = depositDefinition;
        Empire playerEmpire = Gui.PlayerEmpire;
        // Exploitability is judged for ownerEmpire, or for the player empire when no owner is
        // given, and only here at construction.
        bool luxuryExploited = CanBeExploited(ownerEmpire ?? playerEmpire, null);
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet planet = starSystemNode.Planets[i];
            for (int j = 0; j < planet.ResourceDeposits.Count; j++)
            {
                ResourceDeposit resourceDeposit = planet.ResourceDeposits[j];
                // Matches compare each deposit's definition with Definition using ==. Each
                // DepositValue is truncated to int before it is added, so 2.7 adds 2.
                if (resourceDeposit.Definition == Definition)
                {
                    TotalDepositCount++;
                    TotalResourceQuantity += (int)resourceDeposit.GetPropertyValue((StaticString)"DepositValue");
                }
            }
            if (planet.IsColonized)
            {
                // Colonized deposits always raise ExploitedDepositCount. Their quantity is added
                // only when exploitable, so a strategic group the empire cannot exploit keeps
                // ExploitedResourceQuantity at 0.
                for (int k = 0; k < planet.ColonizedPlanet.ColonizedResourceDeposits.Count; k++)
                {
                    ColonizedResourceDeposit colonizedResourceDeposit = planet.ColonizedPlanet.ColonizedResourceDeposits[k];
                    if (colonizedResourceDeposit.Definition == Definition)
                    {
                        ExploitedDepositCount++;
                        if (luxuryExploited)
                        {
                            ExploitedResourceQuantity += (int)colonizedResourceDeposit.GetPropertyValue((StaticString)"DepositValue");
                        }
                    }
                }
            }
        }
    }

    public ResourceDepositDefinition Definition { get; private set; }

    public ResourceDepositDefinition.ResourceRarity Rarity
    {
        get
        {
            return Definition.Rarity;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "ResourceDepositGroup";
        }
    }

    public override string Category
    {
        get
        {
            // The key joins the definition subcategory and the rarity enum name after
            // "CategoryResourceDeposit".
            return "CategoryResourceDeposit" + (string)Definition.SubCategory + Rarity.ToString();
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return "ClassPlanet";
        }
    }

    public int TotalDepositCount { get; private set; }

    public int ExploitedDepositCount { get; private set; }

    public int TotalResourceQuantity { get; private set; }

    public int ExploitedResourceQuantity { get; private set; }

    StaticString IBoosterProvider.BoosterName
    {
        get
        {
            if (Definition != null && Definition.RelatedResourceDefinition != null)
            {
                return Definition.RelatedResourceDefinition.Name;
            }

            return null;
        }
    }

    /// <summary>
    /// The checks run in order: not exploitable gives false; an empire other than ownerEmpire gives
    /// true; no exploited quantity gives false with NotOwnedAtAll; less than the total gives true
    /// with PartiallyOwned. For example, a total of 6 with 4 exploited returns true and adds the
    /// partial flag.
    /// </summary>
    public bool IsExploited(Empire empire, List<FailureInfo> failureInfos)
    {
        if (!CanBeExploited(empire, failureInfos))
        {
            return false;
        }
        if (ownerEmpire != empire)
        {
            return true;
        }
        if (ExploitedResourceQuantity == 0)
        {
            FailureInfo.Add(FailureFlags.DepositPlanetsNotOwnedAtAll, failureInfos);
            return false;
        }
        if (ExploitedResourceQuantity < TotalResourceQuantity)
        {
            FailureInfo.Add(FailureFlags.DepositPlanetsPartiallyOwned, failureInfos);
            return true;
        }
        return true;
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        // Luxury groups show the effects of the matching recipe ingredient, found through the
        // player's treasury. Other groups show the definition's own descriptors.
        if (this.Definition.SubCategory == "Luxury")
        {
            DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
            RecipeIngredientDefinition ingredientFromResourceName = departmentOfTheTreasury.GetIngredientFromResourceName(this.Definition.RelatedResourceDefinition.Name);
            GuiIngredient guiIngredient = Gui.GuiWrapperProviderService.GetGuiIngredient(ingredientFromResourceName.Name);
            return guiIngredient.GetDescriptors();
        }
        return this.Definition.GetDescriptors();
    }

    private bool CanBeExploited(Empire empire, List<FailureInfo> failureInfos)
    {
        // Only the "Strategic" subcategory needs the treasury check; any other subcategory is
        // exploitable.
        if (Definition.SubCategory != "Strategic")
        {
            return true;
        }
        return DepartmentOfTheTreasury.CanExploitResourceDeposit(this.Name, this.Rarity, empire, failureInfos);
    }
}
