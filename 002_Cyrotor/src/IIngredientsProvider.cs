/*
 * Provides a list of GuiIngredient wrappers together with a slot index.
 */
using System.Collections.Generic;

public interface IIngredientsProvider
{
    List<GuiIngredient> GuiIngredients { get; }

    int SlotIndex { get; }
}
