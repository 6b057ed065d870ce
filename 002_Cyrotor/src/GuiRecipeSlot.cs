/*
 * Holds a recipe slot's index, a disabled flag and, when the slot has a recipe, a GuiRecipe built
 * for it.
 */
using Cyrotor.Unity.Game;

public class GuiRecipeSlot
{
    public GuiRecipeSlot(int slotIndex, bool disabled = false)
    {
        SlotIndex = slotIndex;
        Disabled = disabled;
    }

    /// <summary>
    /// RecipeSlot is set only by this constructor. GuiRecipe stays null when the slot has no
    /// recipe, and Disabled is false here.
    /// </summary>
    public GuiRecipeSlot(RecipeSlot recipeSlot, int slotIndex) : this(slotIndex, false)
    {
        if (recipeSlot.Recipe != null)
        {
            GuiRecipe = new GuiRecipe(recipeSlot.Recipe, true);
        }
        RecipeSlot = recipeSlot;
    }

    public GuiRecipeSlot(Recipe recipe, int slotIndex) : this(slotIndex, false)
    {
        if (recipe != null)
        {
            GuiRecipe = new GuiRecipe(recipe, true);
        }
    }

    public int SlotIndex { get; private set; }

    public bool Disabled { get; private set; }

    public RecipeSlot RecipeSlot { get; private set; }

    public GuiRecipe GuiRecipe { get; private set; }
}
