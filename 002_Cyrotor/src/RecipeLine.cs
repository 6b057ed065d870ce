/*
 * Shows one recipe slot as a line with a title, an image, a tooltip and a table of ingredient
 * slots. A filled slot shows its recipe and pads the ingredient list with nulls up to the slot's
 * ingredient count. An empty slot builds a placeholder recipe and may offer a create button.
 * Unbind must run before binding to a different index, because the line registers a highlight
 * under its index and unregisters it only on unbind. Clicks send OnClickLine to the client.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
using UnityEngine.UI;

using GuiExtendedElement = Cyrotor.Unity.Gui.ExtendedGuiElement;

using Cyrotor.Unity.Audio;
using StaticString = Cyrotor.StaticString;

public class RecipeLine : GuiBehaviour
{
   public Transform IngredientSlotPrefab;
   public AgeControlButton LineButton;
   public AgePrimitiveLabel RecipeTitleLabel;
   public AgePrimitiveLabel ClickToCreateRecipeTitleLabel;
   public AgePrimitiveImage RecipeImage;
   public AgeTransform IngredientSlotsTable;
   public AgeTooltip Tooltip;
   public GuiHighlightShapeTarget HighlightTarget;
   private List<GuiIngredient> ingredientsList = new List<GuiIngredient>();
   private int previousIndex = -1;

   public GuiRecipeSlot GuiRecipeSlot { get; private set; }
   public Empire Empire { get; private set; }
   public GameObject Client { get; private set; }
   public bool CreationMode { get; set; }

   public void Bind(GuiRecipeSlot guiRecipeslot, DepartmentOfTheTreasury departmentOfTheTreasury, GameObject client, int index, bool canCreate)
   {
      // The highlight is registered once per index. Binding again with the same index, or with -1,
      // skips it, while a new index after another one trips the assert.
      if (index != -1 && this.previousIndex != index)
      {
         Gui.Assert(this.previousIndex == -1, "Cannot re-bind a RecipeLine without unbinding it first");
         HighlightTarget.Specify(index.ToString());
         this.previousIndex = index;
      }

      this.GuiRecipeSlot = guiRecipeslot;
      this.Client = client;
      this.Empire = departmentOfTheTreasury.Empire as Empire;

      ingredientsList.Clear();
      if (this.GuiRecipeSlot.GuiRecipe != null)
      {
         AgeTransform.Enable = !guiRecipeslot.Disabled;

         LineButton.Enable = false;
         ClickToCreateRecipeTitleLabel.Visible = false;
         ingredientsList.AddRange(this.GuiRecipeSlot.GuiRecipe.GuiIngredients);
         // Padding starts after the recipe's own ingredients. A recipe with 2 ingredients in a
         // slot of 4 adds 2 nulls, giving 4 table entries.
         for (int i = this.GuiRecipeSlot.GuiRecipe.GuiIngredients.Count; i < departmentOfTheTreasury.GetNbIngredientsOfSlot(this.GuiRecipeSlot.SlotIndex); i++)
         {
            ingredientsList.Add(null);
         }

         RecipeTitleLabel.Text = this.GuiRecipeSlot.GuiRecipe.Title;
         RecipeTitleLabel.AgeTransform.AgeTooltip.Content = this.GuiRecipeSlot.GuiRecipe.Description;
         RecipeImage.Image = this.GuiRecipeSlot.GuiRecipe.GetImage(Gui.ImageSize.Large);

         Tooltip.Class = "Recipe";
         Tooltip.Content = this.GuiRecipeSlot.GuiRecipe.Title;
         Tooltip.Target = this.GuiRecipeSlot.GuiRecipe;
         Tooltip.Context = departmentOfTheTreasury.Empire;
      }
      else
      {
         // An empty slot is clickable only when creating is allowed and the slot is not disabled.
         // The hint label depends on canCreate alone.
         LineButton.Enable = canCreate && !guiRecipeslot.Disabled;
         ClickToCreateRecipeTitleLabel.Visible = canCreate;
         AgeTransform.Enable = (canCreate && !guiRecipeslot.Disabled);
         int ingredientCount = departmentOfTheTreasury.GetNbIngredientsOfSlot(this.GuiRecipeSlot.SlotIndex);
         for (int j = 0; j < ingredientCount; j++)
         {
            ingredientsList.Add(null);
         }

         StaticString[] dynamicList = new StaticString[0];
         // A recipe built with no ingredients for this slot supplies the placeholder title,
         // description and image for the empty line.
         Recipe recipe = departmentOfTheTreasury.BuildRecipe(GameEntityGUID.Zero, dynamicList, this.GuiRecipeSlot.SlotIndex);
         GuiRecipe guiRecipe = new GuiRecipe(recipe, canCreate);

         RecipeTitleLabel.Text = guiRecipe.Title;
         RecipeTitleLabel.AgeTransform.AgeTooltip.Content = guiRecipe.Description;
         RecipeImage.Image = guiRecipe.GetImage(Gui.ImageSize.Large);

         Tooltip.Class = "Recipe";
         Tooltip.Content = guiRecipe.Title;
         Tooltip.Target = guiRecipe;
         Tooltip.Context = departmentOfTheTreasury.Empire;
      }

      // One ingredient slot is reserved and refreshed per list entry, null entries included.
      IngredientSlotsTable.ReserveChildren(this.ingredientsList.Count, IngredientSlotPrefab, "IngredienSlot");
      IngredientSlotsTable.RefreshChildrenIList<GuiIngredient>(ingredientsList, RefreshIngredientMediumItem);
      IngredientSlotsTable.ArrangeChildren(false);
   }

   public void Unbind()
   {
      // Every ingredient slot child is unbound, including those the table keeps inactive.
      foreach (IngredientSlot ingredientSlot in IngredientSlotsTable.GetChildren<IngredientSlot>(true))
      {
         ingredientSlot.Unbind();
      }

      this.ingredientsList.Clear();
      this.Empire = null;
      Tooltip.ReleaseData();
      GuiRecipeSlot = null;
      Client = null;

      if (this.previousIndex != -1)
      {
         HighlightTarget.Unregister();
         this.previousIndex = -1;
      }
   }

   private void RefreshIngredientMediumItem(AgeTransform tableItem, GuiIngredient guiIngredient, int index)
   {
      IngredientSlot ingredientSlot = tableItem.GetComponent<IngredientSlot>();
      if (ingredientSlot != null)
      {
         // Ingredient slots get the client only in CreationMode; outside it they are bound without
         // one.
         ingredientSlot.Bind(this.Empire, guiIngredient, GuiRecipeSlot.SlotIndex, CreationMode ? this.Client : null);
      }
   }

   private void OnClickLineCb(GameObject obj = null)
   {
      if (this.Client != null)
      {
         this.Client.SendMessage("OnClickLine", this);
      }
   }
}
