/*
 * Wraps a ship slot for the GUI, shown either as an empty slot or as the module equipped in it.
 * The constructor subscribes to the slot's ModuleBound event and runs the handler once. This keeps
 * GuiModule matched to the module found in the ship's sections, both from the start and after
 * every rebinding. Title, Category, Description, TooltipClass and the image switch on whether the
 * slot has a module definition, while property and descriptor queries go through GuiModule. Reset
 * detaches the handler and drops both references; members that read Slot cannot be used after it.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiSlot : GuiWrapper, ISlotInfoProvider, IModuleEffectsProvider, IFinalCostsProvider
{
    /// <summary>
    /// The ship that owns the slot; its sections are searched for the bound module, and its hull
    /// supplies a cost multiplier.
    /// </summary>
    Ship ship;

    /// <summary>
    /// A slot without a definition is named "null".
    /// </summary>
    public GuiSlot(Ship ship, Slot slot) : base(slot.Definition != null ? slot.Definition.Name.ToString() : "null")
    {
        this.ship = ship;
        this.Slot = slot;
        this.Slot.ModuleBound += this.Slot_OnSlotBound;
        // Called directly with null arguments so that GuiModule is filled before any event fires.
        this.Slot_OnSlotBound(null, null);
    }

    ~GuiSlot()
    {
        this.Reset();
    }

    public Slot Slot { get; private set; }

    public GuiModule GuiModule { get; private set; }

    public override string Category
    {
        get
        {
            if (this.Slot.ModuleDefinition == null)
                return "CategorySlot";
            // An equipped slot's category is the module category appended to "CategoryModule", the
            // same prefix that ModuleTypeRestrictions uses.
            return "CategoryModule" + this.Slot.ModuleDefinition.Category;
        }
    }

    public override string Title
    {
        get
        {
            if (this.Slot.ModuleDefinition == null)
                return Gui.GetTitle(this.Category);
            else
                return Gui.GetTitle(this.Slot.ModuleDefinition.Name);
        }
    }

    public override string Description
    {
        get
        {
            if (this.Slot.ModuleDefinition == null)
                return Gui.GetDescription(this.Category);
            else
                return Gui.GetDescription(this.Slot.ModuleDefinition.Name);
        }
    }

    public override string TooltipClass
    {
        get
        {
            if (this.Slot.ModuleDefinition == null)
                return "ShipSlot";
            else
                return "ShipSlotEquiped";
        }
    }

    /// <summary>
    /// Returns null when the slot has no restriction. Otherwise it returns one
    /// "CategoryModule"-prefixed entry per restricted category, in the same order.
    /// </summary>
    public string[] ModuleTypeRestrictions
    {
        get
        {
            if (this.Slot.Definition.RestrictedModuleCategories != null && this.Slot.Definition.RestrictedModuleCategories.Length > 0)
            {
                string[] restrictions = new string[this.Slot.Definition.RestrictedModuleCategories.Length];
                for (int i = 0; i < this.Slot.Definition.RestrictedModuleCategories.Length; i++)
                    restrictions[i] = "CategoryModule" + this.Slot.Definition.RestrictedModuleCategories[i];
                return restrictions;
            }
            return null;
        }
    }

    public bool IsLarge
    {
        get
        {
            return this.Slot.Definition.IsLargeSlot;
        }
    }

    public bool IsSymetrical
    {
        get
        {
            // A slot counts as symmetrical when it has at least one editing listener.
            return this.Slot.EditingListeners != null && this.Slot.EditingListeners.Length > 0;
        }
    }

    public bool ShowPositionMarker
    {
        get
        {
            return this.Slot.Definition.ShowPositionMarker;
        }
    }


    public float PositionMarkerAngle
    {
        get
        {
            return this.Slot.Definition.PositionMarkerAngle;
        }
    }

    public float Multiplier
    {
        get
        {
            return this.Slot.Definition.EffectMultiplier;
        }
    }

    /// <summary>
    /// Only the first cost of the slot definition is formatted, for the player empire; a null cost
    /// array gives an empty string.
    /// </summary>
    public string SpecialCost
    {
        get
        {
            if (this.Slot.Definition.Costs != null)
            {
                foreach (ICost cost in this.Slot.Definition.Costs)
                {
                    return Gui.FormatCost(cost, Gui.PlayerEmpire);
                }
            }
            return string.Empty;
        }
    }

    public List<ModuleDefinition.DescriptorEffectProviderWithCategory> CategorizedSimulationDescriptors
    {
        get
        {
            if (this.Slot.ModuleDefinition != null)
                return this.Slot.ModuleDefinition.CategorizedSimulationDescriptorsToDisplay;
            return null;
        }
    }

    public ModuleCategory ModuleCategory
    {
        get
        {
            // An empty slot has no module, so it reports the default category.
            if (this.GuiModule == null)
                return default(ModuleCategory);
            return this.GuiModule.ModuleCategory;
        }
    }

    /// <summary>
    /// Unsubscribes before clearing Slot, while the handler can still be removed; calling it again
    /// only clears GuiModule.
    /// </summary>
    public void Reset()
    {
        if (this.Slot != null)
        {
            this.Slot.ModuleBound -= this.Slot_OnSlotBound;
            this.Slot = null;
        }

        this.GuiModule = null;
    }

    /// <summary>
    /// Rescans the ship's sections as if the module had just been rebound.
    /// </summary>
    public void ForceRefreshModule()
    {
        this.Slot_OnSlotBound(null, null);
    }

    /// <summary>
    /// Merges module costs and slot costs into one list and scales them by the product of the hull
    /// and slot multipliers. For example, a hull multiplier of 1.5 and a slot multiplier of 2 scale
    /// every cost by 3.
    /// </summary>
    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        float costMultiplier = this.ship.ShipDesign.Hull.ModuleCostMultiplier * this.Slot.Definition.ModuleCostMultiplier;
        List<ICost> list = new List<ICost>();

        if (this.Slot.ModuleDefinition != null && this.Slot.ModuleDefinition.Costs != null)
            CostHelper.AddCosts(this.Slot.ModuleDefinition.Costs, ref list);

        if (this.Slot.Definition != null && this.Slot.Definition.Costs != null)
            CostHelper.AddCosts(this.Slot.Definition.Costs, ref list);

        return Gui.FormatCosts(this.Slot.ModuleDefinition, costResolutionContext, null, list.ToArray(), costMultiplier);
    }

    public override Texture2D GetImage(StaticString size)
    {
        if (this.Slot.ModuleDefinition == null)
            return base.GetImage(size);
        return Gui.GetTexture(this.Slot.ModuleDefinition.Name, size);
    }

    /// <summary>
    /// Without a module, every property reads 0.
    /// </summary>
    public float GetPropertyValue(StaticString propertyName)
    {
        if (this.GuiModule == null)
            return 0f;
        return this.GuiModule.GetPropertyValue(propertyName);
    }

    public bool HasDescriptor(StaticString name)
    {
        if (this.GuiModule != null)
            return this.GuiModule.HasDescriptor(name);
        return false;
    }

    /// <summary>
    /// Clears GuiModule first, so a slot with no module in any section ends up with none. A match
    /// is found by comparing module.Slot to this slot by reference, and the break ends only the
    /// scan of the current section.
    /// </summary>
    private void Slot_OnSlotBound(object sender, EventArgs args)
    {
        this.GuiModule = null;
        for (int i = 0; i < ship.Sections.Length; i++)
        {
            ShipSection shipSection = ship.Sections[i];
            for (int j = 0; j < shipSection.Modules.Count; j++)
            {
                Module module = shipSection.Modules[j];
                if (module.Slot == this.Slot)
                {
                    this.GuiModule = GuiModule.Create(module);
                    break;
                }
            }
        }
    }
}
