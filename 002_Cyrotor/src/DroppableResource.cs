/*
 * Describes a droppable reward of a quantity of a named resource. ResourceName is the key for the
 * ResourceDefinition database, the GuiElement database used for the localized title, the symbol
 * formatter and the GUI resource wrapper that supplies the icon and colour. Granting transfers the
 * quantity through the empire's DepartmentOfTheTreasury. Luxury resources are pickable only when
 * the galaxy reports the luxury as existing for that empire. The localized name and the symbol are
 * cached after their first non-empty result. Serialization covers only ResourceName and Quantity.
 */
#region Using Directives

using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

#endregion

public class DroppableResource : Droppable, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
    #region Member fields

    private string localizedResourceName;
    private string symbol;
    private ResourceDefinition resourceDefinition;

    #endregion

    #region Constructor
    public DroppableResource()
        : base()
    {
        // Empty strings mark the localized name and the symbol as not yet computed; their getters
        // test with IsNullOrEmpty.
        this.localizedResourceName = string.Empty;
        this.symbol = string.Empty;
        this.resourceDefinition = null;
    }

    /// <summary>
    /// Convenience constructor; the parameterless one runs first so the caches start empty.
    /// </summary>
    public DroppableResource(StaticString resourceName, int quantity)
        : this()
    {
        this.ResourceName = resourceName;
        this.Quantity = quantity;
    }
    #endregion
    #region ISerializable Members

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Only the name and the quantity are persisted. The definition, localized name and symbol are
    /// derived from the name when needed.
    /// </summary>
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.ResourceName = serializer.SerializeElement<string>("ResourceName", this.ResourceName);
        this.Quantity = serializer.SerializeElement<int>("Quantity", this.Quantity);
    }

    #endregion

    #region Properties

    [System.Xml.Serialization.XmlIgnore]
    public StaticString GuiLocalizedName
    {
        get
        {
            return this.LocalizedResourceName;
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public override string GUISymbol
    {
        get
        {
            return this.Symbol;
        }
    }
    [System.Xml.Serialization.XmlIgnore]
    public override Texture2D CategoryIcon
    {
        get
        {
            // Needs ResourceDefinition to resolve; an unknown ResourceName makes this access a
            // null dereference.
            return Gui.GuiWrapperProviderService.GetGuiResource(this.ResourceDefinition.Name).GetImage(Gui.ImageSize.Small);
        }
    }
    public override Color SubCategoryColor
    {
        get
        {
            return Gui.GuiWrapperProviderService.GetGuiResource(this.ResourceDefinition.Name).Color;
        }
    }
    [System.Xml.Serialization.XmlIgnore]
    public ResourceDefinition ResourceDefinition
    {
        get
        {
            // Queries the database on every access whenever a name is set, overwriting the backing
            // field. Any definition assigned through the setter is therefore replaced by the
            // lookup, or by null if the lookup fails.
            if (!string.IsNullOrEmpty(this.ResourceName))
            {
                IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
                database.TryGetValue(this.ResourceName, out this.resourceDefinition);
            }
            return this.resourceDefinition;
        }
        set
        {
            this.resourceDefinition = value;
        }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string LocalizedResourceName
    {
        get
        {
            // Computed only while the cache is empty, so once a name is found it is reused.
            if (string.IsNullOrEmpty(this.localizedResourceName))
            {
                IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
                GuiElement guiElement;
                if (database != null && database.TryGetValue(this.ResourceName, out guiElement))
                {
                    this.localizedResourceName = guiElement.Title;

                    // note: the wrapper is defining whether the title is a localization tag or really the aimed string
                    this.localizedResourceName = AgeLocalizer.Instance.LocalizeString(this.localizedResourceName, null);
                }

                // Falls back to the raw resource name with a warning, so the GUI always gets some
                // text. The cache is then non-empty, so the warning is not repeated.
                if (string.IsNullOrEmpty(this.localizedResourceName))
                {
                    Diagnostics.LogWarning("DroppableResource: Wasn't able find a localized name for '{0}'", this.ResourceName);
                    this.localizedResourceName = this.ResourceName;
                }
            }

            return this.localizedResourceName;
        }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string Symbol
    {
        get
        {
            if (string.IsNullOrEmpty(this.symbol))
            {
                this.symbol = Gui.GetSymbolString(this.ResourceName, true, false);

                // An empty symbol is only logged. The cache stays empty, so formatting is retried
                // on the next access.
                if (string.IsNullOrEmpty(this.symbol))
                {
                    Diagnostics.LogWarning("DroppableResource: Wasn't able to format symbol '{0}'", this.ResourceName);
                }
            }

            return this.symbol;
        }
    }
    [System.Xml.Serialization.XmlAttribute("Quantity")]
    public int Quantity { get; set; }

    [System.Xml.Serialization.XmlAttribute("Name")]
    public string ResourceName { get; set; }

    /// <summary>
    /// Always true; this drop type has no setting to lift the constraint.
    /// </summary>
    public bool Constrained
    {
        get
        {
            return true;
        }
    }

    #endregion

    #region IDroppableWithRewardAllocation Members

    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        var departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        // An empire without a treasury department receives nothing, and no error is raised.
        if (departmentOfTheTreasury != null)
        {
            // The empire is passed both as the caller and as the recipient of the resources.
            departmentOfTheTreasury.TryTransferResources(empire, this.ResourceName, this.Quantity);
        }
    }

    #endregion

    #region Overrides

    public override void Deserialize(System.IO.BinaryReader reader)
    {
        // Reads Quantity first and then ResourceName, matching the order Serialize writes them.
        this.Quantity = reader.ReadInt32();
        this.ResourceName = reader.ReadString();
    }
    
    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableResource))
        {
            return false;
        }

        var otherDroppable = other as DroppableResource;

        // Both name and quantity must match. For example, 5 and 10 of the same resource are
        // different drops.
        return this.ResourceName == otherDroppable.ResourceName && this.Quantity == otherDroppable.Quantity;
    }

    public override void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.Quantity);
        writer.Write(this.ResourceName);
    }

    public override string ToGuiString()
    {
        // Symbol, a space and the quantity. For example, a quantity of 5 gives the symbol followed
        // by " 5".
        return this.Symbol + " " + this.Quantity;
    }

    public override string ToString()
    {
        return string.Format("Droppable Resource (Name: '{0}', Quantity: {1}, Symbol: {2})", this.ResourceName, this.Quantity, this.Symbol);
    }

    public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
    {
        if (this.ResourceDefinition != null)
        {
            // Wraps the GUI resource with this quantity so the tooltip can show the amount.
            var guiResourceReward = new GuiResourceReward(Gui.GuiWrapperProviderService.GetGuiResource(this.ResourceDefinition.Name), this.Quantity);
            tooltip.Class = guiResourceReward.TooltipClass;
            tooltip.Target = guiResourceReward;
            tooltip.Content = string.Empty;
            tooltip.Context = empire;
        }
        else
        {
            tooltip.Class = string.Empty;
            tooltip.Target = null;
            tooltip.Content = string.Empty;
            tooltip.Context = null;
        }
    }

    #endregion

    #region ICuriosityDroppable
    public bool CanBePicked(Empire empire, params object[] parameters)
    {
        // Dereferences ResourceDefinition, so an unknown resource name fails here. Only luxury
        // resources need the galaxy check.
        if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
        {
            var gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);

            var game = gameService.Game as Game;
            Game.AssertNotNull(game);

            // A luxury is pickable in any state except Inexistent for this empire.
            return (game.Galaxy.GetLuxuryState(this.ResourceName, empire) != LuxuryState.Inexistent);
        }
        return true;
    }
    public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
    {
        return new CuriosityEffectInfo_Resource(Quantity, ResourceName);
    }
    #endregion
}
