/*
 * Wraps an improvement for the GUI. Title, description and fallback texture are looked up by the
 * wrapper's name; descriptors, simulation object and default class come from the improvement.
 * Upkeep is limited to the system money upkeep property, shown as text or summed. Instantiate
 * picks the wrapper subclass that matches the improvement's runtime type.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiImprovement : GuiWrapper, IDescriptorEffectProviderExtended, ISimulationObjectProvider, IUpkeepProvider, IDescriptorEffectProvider
{
    public GuiImprovement(Improvement improvement, StaticString name) : base(name)
    {
        this.Improvement = improvement;
    }

    public Improvement Improvement { get; private set; }

    public virtual StaticString DefaultClass
    {
        get { return this.Improvement.DefaultClass; }
    }

    /// <summary>
    /// Null here; virtual so subclasses can supply tags.
    /// </summary>
    public virtual Tags IgnoreContextTags
    {
        get
        {
            return null;
        }
    }

    public SimulationObject SimulationObject
    {
        get
        {
            return this.Improvement.SimulationObject;
        }
    }

    public override string Title
    {
        get
        {
            return Gui.GetTitle(this.Name);
        }
    }
    public override string Description
    {
        get
        {
            return Gui.GetDescription(this.Name);
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "Improvement";
        }
    }

    /// <summary>
    /// Returns "-" only when UpkeepValues is null or empty. Otherwise it shows the money upkeep
    /// value followed by the upkeepColored tag.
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
            float upkeep = 0f;
            upkeepValues.TryGetValue(SimulationProperties.StarSystem.SystemMoneyUpkeep, out upkeep);
            return string.Format("{0} [upkeepColored]", upkeep.ToString(0, false, false));
        }
    }

    /// <summary>
    /// Sums every entry; with the single money upkeep entry, the total equals that value.
    /// </summary>
    public float UpkeepTotalValue
    {
        get 
        {
            float total = 0f;
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            foreach (KeyValuePair<StaticString, float> entry in upkeepValues)
            {
                total += entry.Value;
            }
            return total;
        }
    }

    /// <summary>
    /// Builds a new one-entry dictionary on each read from the improvement's current money upkeep
    /// value.
    /// </summary>
    public Dictionary<StaticString, float> UpkeepValues
    {
        get
        {
            Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>(1);
            StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
            dictionary.Add(systemMoneyUpkeep, this.Improvement.GetPropertyValue(systemMoneyUpkeep));
            return dictionary;
        }
    }

    /// <summary>
    /// False here; virtual for subclasses.
    /// </summary>
    public virtual bool IsDestructible
    {
    	get
    	{
    		return false;
    	}
    }

    /// <summary>
    /// Checks star system improvements first, then recipe improvements. Any other type gets a plain
    /// wrapper named after the improvement.
    /// </summary>
    public static GuiImprovement Instantiate(Improvement improvement)
    {
        StarSystemImprovement starSystemImprovement = improvement as StarSystemImprovement;
        if (starSystemImprovement != null)
        {
            return new GuiStarSystemImprovement(starSystemImprovement);
        }
        RecipeImprovement recipeImprovement = improvement as RecipeImprovement;
        if (recipeImprovement != null)
        {
            return new GuiRecipeImprovement(recipeImprovement);
        }
        return new GuiImprovement(improvement, improvement.Name);
    }

    /// <summary>
    /// Tries a skinned texture for the GUI element first, then a texture looked up by name.
    /// </summary>
    public override Texture2D GetImage(StaticString size)
    {
        Texture2D result = null;
        if (!Gui.TryGetSkinnedTexture(this.guiElement, size, out result))
        {
            result = Gui.GetTexture(this.Name, size, null);
        }
        return result;
    }

    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Improvement.GetDescriptors();
    }
}
