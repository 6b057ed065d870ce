/*
 * A construction cost whose interpreter formula is tied to one recipe slot by replacing every
 * $(SlotIndex) placeholder in the copied text.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class RecipeIngredientCost : CustomConstructionCost
{
    // Interpreter variables
    private int slotIndex = -1;

    public RecipeIngredientCost(RecipeIngredientCost model, int slotIndex = -1)
    {
        this.ResourceName = model.ResourceName;
        // For example, "10 * $(SlotIndex)" copied with slot 2 becomes "10 * 2"; with the default,
        // -1 is inserted.
        this.XmlSerializableInterperterValue = model.XmlSerializableInterperterValue.Replace("$(SlotIndex)", slotIndex.ToString());
        this.Instant = model.Instant;
        this.InstantOnCompletion = model.InstantOnCompletion;

        this.slotIndex = slotIndex;
    }

    public RecipeIngredientCost() {}

    public override ICost Clone()
    {
        return new RecipeIngredientCost(this, this.slotIndex);
    }
}
