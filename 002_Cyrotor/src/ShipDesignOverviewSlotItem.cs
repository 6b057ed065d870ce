/*
 * Draws a small slot of the ship design overview as a coloured sector. It reuses the base Bind
 * with width 16 and the All filter, then tints and shapes the sector by whether a module is
 * equipped. The tooltip shows the module name when equipped and the slot's tooltip class
 * otherwise.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ShipDesignOverviewSlotItem : ShipDesignBaseSlotItem
{
    #region Constants

    /// <summary>
    /// Inner radius fraction for an empty slot, which turns the sector into a ring.
    /// </summary>
    private const float InnerCircleRatio = 0.8f;

    #endregion

    #region StandardWidth

    private const float StandardWidth = 16f;

    #endregion

    #region Public Fields

    public Color EquippedSlotColor = Color.blue;
    public Color EmptySlotColor = Color.white;

    public AgePrimitiveSector SlotSector;

    #endregion

    #region Public Methods and Operators

    public void Bind(GuiSlot guiSlot, Vector2 position, object context, GameObject client)
    {
        this.Bind(
            guiSlot, position, client, context, ShipDesignOverviewSlotItem.StandardWidth, ShipDesignEditionPanel.ModuleCategoryFilter.All);
        this.SlotTooltip.Class = this.GuiSlot.TooltipClass;
        this.SlotTooltip.Target = this.GuiSlot;
        this.SlotTooltip.Context = context;
        // Empty slot: a ring, e.g. MaxRadius 10 gives MinRadius 8. Equipped slot: MinRadius 0, a
        // full sector.
        if (this.GuiSlot.Slot.ModuleDefinition == null)
        {
            this.SlotSector.TintColor = this.EmptySlotColor;
            this.SlotSector.MinRadius = this.SlotSector.MaxRadius * ShipDesignOverviewSlotItem.InnerCircleRatio;
            this.SlotTooltip.Content = this.GuiSlot.TooltipClass;
        }
        else
        {
            this.SlotSector.TintColor = this.EquippedSlotColor;
            this.SlotSector.MinRadius = 0;
            this.SlotTooltip.Content = this.GuiSlot.Slot.ModuleDefinition.Name;
        }
    }

    #endregion
}
