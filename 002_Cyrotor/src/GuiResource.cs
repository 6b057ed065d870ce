/*
 * Wraps a resource definition for display. It classifies the resource as luxury or strategic,
 * counting the system variants of each. It answers, per empire, whether a luxury exists or is
 * known. Name, image and colour swap to the UnknownLuxury entries unless the resource is known or
 * the GUI is in god mode. Effect descriptors come from the matching recipe ingredient. Stock and
 * net values read through the treasury and fall back to 0 when the lookup fails.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class GuiResource : GuiWrapper, IDescriptorEffectProvider, IBoosterProvider
{
    private ResourceGuiElement resourceGuiElement;

    public GuiResource(ResourceDefinition resourceDefinition) : base((string)resourceDefinition.Name)
    {
        Gui.Assert(resourceDefinition != null);
        ResourceType = resourceDefinition.ResourceType;
        resourceGuiElement = guiElement as ResourceGuiElement;
    }

    /// <summary>
    /// Looks the definition up by name in the ResourceDefinition database and logs an error when it
    /// is absent.
    /// </summary>
    public GuiResource(StaticString resourceName) : base((string)resourceName)
    {
        IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
        Gui.AssertNotNull(database);
        ResourceDefinition resourceDefinition;
        if (!database.TryGetValue(resourceName, out resourceDefinition))
        {
            Gui.LogError("Could not retrieve ResourceDefinition '{0}'", new object[]
            {
                resourceName
            });
        }
        ResourceType = resourceDefinition.ResourceType;
        resourceGuiElement = guiElement as ResourceGuiElement;
    }

    public static readonly StaticString UnknownLuxuryName = "UnknownLuxury";

    public ResourceDefinition.Type ResourceType { get; private set; }

    public bool IsLuxury
    {
        get
        {
            return ResourceType == ResourceDefinition.Type.Luxury || ResourceType == ResourceDefinition.Type.SystemLuxury;
        }
    }

    public bool IsStrategic
    {
        get
        {
            return ResourceType == ResourceDefinition.Type.Strategic || ResourceType == ResourceDefinition.Type.SystemStrategic;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "Resource";
        }
    }

    public override string Category
    {
        get
        {
            // The key is "CategoryResource" followed by the enum name of ResourceType.
            return "CategoryResource" + ResourceType.ToString();
        }
    }

    public string TargetEffect
    {
        get
        {
            return (string)resourceGuiElement.TargetEffect;
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return (StaticString)"ClassPlanet";
        }
    }

    /// <summary>
    /// Luxury and system luxury resources boost under their own name; every other type has no
    /// booster name (null).
    /// </summary>
    StaticString IBoosterProvider.BoosterName
    {
        get
        {
            if (ResourceType == ResourceDefinition.Type.Luxury || ResourceType == ResourceDefinition.Type.SystemLuxury)
            {
                return this.Name;
            }

            return null;
        }
    }

    /// <summary>
    /// Uses the player's empire treasury, whatever empire is viewing. Strategic types qualify only
    /// while that treasury allows strategic resources in recipes. Every other type yields null
    /// rather than an empty sequence.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
        bool usableInRecipeMode = departmentOfTheTreasury.CanUseStrategicForRecipe && (ResourceType == ResourceDefinition.Type.Strategic || ResourceType == ResourceDefinition.Type.SystemStrategic);

        if (ResourceType == ResourceDefinition.Type.Luxury || ResourceType == ResourceDefinition.Type.SystemLuxury || usableInRecipeMode)
        {
            // Every "System" substring is removed from the name, so a system variant maps to the
            // same ingredient as its plain resource.
            RecipeIngredientDefinition ingredientFromResourceName = departmentOfTheTreasury.GetIngredientFromResourceName(this.Name.ConvertToString().Replace("System", string.Empty));
            GuiIngredient guiIngredient = Gui.GuiWrapperProviderService.GetGuiIngredient(ingredientFromResourceName.Name);
            return guiIngredient.GetDescriptors();
        }

        return null;
    }

    public float GetStockValue(SimulationObject location, DepartmentOfTheTreasury departmentOfTheTreasury)
    {
        float result = 0f;
        // Reads the stock at the given location, giving 0 when the treasury reports failure.
        if (!departmentOfTheTreasury.TryGetResourceStockValue(location, this.Name, out result, true))
        {
            return 0f;
        }
        return result;
    }

    public float GetNetValue(SimulationObject location, DepartmentOfTheTreasury departmentOfTheTreasury)
    {
        float result = 0f;
        if (!departmentOfTheTreasury.TryGetNetResourceValue(location, this.Name, out result, true))
        {
            return 0f;
        }
        return result;
    }

    public StaticString GetName(Empire empire)
    {
        // God mode reveals the real name even for an unknown luxury.
        if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
        {
            return this.Name;
        }
        return UnknownLuxuryName;
    }

    public Texture2D GetImage(Empire empire, StaticString size)
    {
        if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
        {
            return base.GetImage(size);
        }
        return Gui.GetTexture(UnknownLuxuryName, size);
    }

    public Color GetColor(Empire empire)
    {
        if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
        {
            return Gui.GetColor(this.Name, false);
        }
        return Gui.GetColor(UnknownLuxuryName, false);
    }

    /// <summary>
    /// Only the plain Luxury type (not SystemLuxury) is checked against an empire; any other type,
    /// or an empire that is not a MajorEmpire, counts as existing.
    /// </summary>
    public bool Exists(Empire empire, bool mustBeUnlocked = true)
    {
        if (this.ResourceType != ResourceDefinition.Type.Luxury)
        {
            return true;
        }
        MajorEmpire majorEmpire = empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return true;
        }
        switch (majorEmpire.GetLuxuryState(this.Name))
        {
            case LuxuryState.Inexistent:
                return false;
            // An unknown luxury exists only if the treasury has it unlocked, unless mustBeUnlocked
            // is false. Luxury states not listed here throw.
            case LuxuryState.Unknown:
                if (mustBeUnlocked)
                {
                    DepartmentOfTheTreasury departmentOfTheTreasury = majorEmpire.GetAgency<DepartmentOfTheTreasury>();
                    return departmentOfTheTreasury.IsLuxuryUnlocked(this.Name);
                }
                return true;
            case LuxuryState.Known:
                return true;
            default:
                throw new System.NotImplementedException();
        }
    }

    public bool IsKnown(Empire empire)
    {
        if (this.ResourceType != ResourceDefinition.Type.Luxury)
        {
            return true;
        }
        MajorEmpire majorEmpire = empire as MajorEmpire;
        // This relies on LuxuryState ordering: Known or any higher state counts as known.
        return majorEmpire == null || majorEmpire.GetLuxuryState(this.Name) >= LuxuryState.Known;
    }
}
