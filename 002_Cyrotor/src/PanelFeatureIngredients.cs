/*
 * Lists the target's ingredients as slots in a table. The provider's slot index is stored first
 * because the per-row callback reads it. Rows are reserved to match the ingredient count, each row
 * is refreshed through RefreshIngredientSlot, and the table is arranged. The panel height then
 * fits the last visible child, and the panel is hidden when there are no ingredients.
 */
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureIngredients : GuiPanelFeature
{
  public Transform IngredientSlotPrefab;
  public AgeTransform IngredientSlotsTable;
  /// <summary>
  /// Set from the provider on each bind and passed to every slot during the refresh.
  /// </summary>
  private int slotIndex;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      IIngredientsProvider ingredientsProvider = this.target as IIngredientsProvider;
      if (ingredientsProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IIngredientsProvider.", this.target);
      }
      else
      {
        this.slotIndex = ingredientsProvider.SlotIndex;
        // Reserving first makes sure the table has enough rows before the refresh walks the list.
        this.IngredientSlotsTable.ReserveChildren(ingredientsProvider.GuiIngredients.Count, this.IngredientSlotPrefab, "IngredientSlot");
        this.IngredientSlotsTable.RefreshChildrenIList<GuiIngredient>(ingredientsProvider.GuiIngredients, new AgeTransform.RefreshTableItem<GuiIngredient>(this.RefreshIngredientSlot));
        this.IngredientSlotsTable.ArrangeChildren(false);
        // Fitted after arranging, so the height matches the final row positions.
        this.AgeTransform.FitToLastVisibleChildVertically();
        this.AgeTransform.Visible = ingredientsProvider.GuiIngredients.Count > 0;
      }
    }
  }

  /// <summary>
  /// Refresh callback for one row. Rows without an IngredientSlot component are skipped; others are
  /// bound to the player empire, the ingredient, the stored slot index and this panel's game
  /// object.
  /// </summary>
  private void RefreshIngredientSlot(AgeTransform tableItem, GuiIngredient guiIngredient, int index)
  {
    IngredientSlot component = tableItem.GetComponent<IngredientSlot>();
    if (component != null)
      component.Bind(Gui.PlayerEmpire, guiIngredient, this.slotIndex, this.gameObject);
  }
}
