/*
 * Wraps a recipe ingredient for the GUI, either from a definition with a GuiResource for its
 * resource, or from a bare name with neither. Visibility depends on the empire: when the resource
 * is unknown and god mode is off, color and image use the unknown-ingredient entry, and
 * GetAdaptedGuiIngredient substitutes a placeholder. Without a definition or resource, stock and
 * cost are 0, descriptors are null and IsKnown is true.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

public class GuiIngredient : GuiWrapper, IDescriptorEffectProviderExtended, IDescriptorEffectProvider
{
    public GuiIngredient(RecipeIngredientDefinition ingredientDefinition) : base(ingredientDefinition.Name)
    {
        if (ingredientDefinition == null)
        {
            throw new ArgumentNullException("ingredientDefinition");
        }
        this.IngredientDefinition = ingredientDefinition;
        this.GuiResource = new GuiResource(ingredientDefinition.Resource);
    }

    /// <summary>
    /// Name-only wrapper: GuiResource and IngredientDefinition stay null, and ResourceName returns
    /// null.
    /// </summary>
    public GuiIngredient(StaticString ingredientName) : base(ingredientName)
    {
    }

    public GuiResource GuiResource { get; private set; }

    public RecipeIngredientDefinition IngredientDefinition { get; private set; }

    public StaticString ResourceName
    {
        get { return this.GuiResource != null ? this.GuiResource.Name : null; }
    }

    public override string TooltipClass
    {
        get
        {
            return "Ingredient";
        }
    }

    public Tags IgnoreContextTags
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Fixed simulation class used for the ingredient's descriptors.
    /// </summary>
    public StaticString DefaultClass
    {
        get
        {
            return "ClassColonizedStarSystem";
        }
    }

    public float GetStockValue(DepartmentOfTheTreasury departmentOfTheTreasury, SimulationObject location)
    {
        if (this.GuiResource != null)
        {
            return this.GuiResource.GetStockValue(location, departmentOfTheTreasury);
        }
        return 0f;
    }

    public float CostInMainResource(ICostResolutionContext context, KeyValuePair<StaticString, object>[] interpreterVariables)
    {
        if (this.IngredientDefinition != null)
        {
            return this.IngredientDefinition.GetCostInMainResource(context, interpreterVariables);
        }
        return 0f;
    }

    /// <summary>
    /// God mode shows the real color even for ingredients the empire does not know.
    /// </summary>
    public Color GetColor(Empire empire)
    {
        if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
        {
            return Gui.GetColor(this.Name, false);
        }
        return Gui.GetColor(UnknownIngredientName, false);
    }

    public Texture2D GetImage(Empire empire, StaticString size)
    {
        if (this.IsKnown(empire) || GodGalaxyCursor.IsGuiInGodMode())
        {
            return base.GetImage(size);
        }
        return Gui.GetTexture(UnknownIngredientName, size, null);
    }

    public bool Exists(Empire empire)
    {
        return this.GuiResource.Exists(empire, true);
    }

    /// <summary>
    /// Wrappers without a resource count as known, so the unknown placeholder comes back unchanged
    /// when it is adapted again.
    /// </summary>
    public bool IsKnown(Empire empire)
    {
        if (this.GuiResource != null)
        {
            return this.GuiResource.IsKnown(empire);
        }
        return true;
    }

    /// <summary>
    /// Returns this when known, otherwise a new name-only placeholder. Unlike GetColor and
    /// GetImage, this does not check god mode.
    /// </summary>
    public GuiIngredient GetAdaptedGuiIngredient(Empire empire)
    {
        if (this.IsKnown(empire))
        {
            return this;
        }
        return new GuiIngredient(GuiIngredient.UnknownIngredientName);
    }

    /// <summary>
    /// Name used for the color, texture and placeholder of ingredients the empire does not know.
    /// </summary>
    private static readonly StaticString UnknownIngredientName = "UnknownIngredient";

    /// <summary>
    /// Null when there is no definition, as in name-only wrappers.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        if (this.IngredientDefinition != null)
        {
            return this.IngredientDefinition.GetDescriptors();
        }
        return null;
    }
}
