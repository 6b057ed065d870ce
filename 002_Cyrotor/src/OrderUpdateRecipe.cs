/*
 * Asks the treasury to replace an existing recipe with one built from a blueprint. The order sends
 * the old recipe GUID, the slot index and the ingredient resource names. Pack and Unpack share one
 * field order: two GUIDs, the slot index, then a count of resource names, each written as a length
 * followed by its raw characters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUpdateRecipe : Order
{
    public static new StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderUpdateRecipe";

    public OrderUpdateRecipe(int empireIndex, GameEntityGUID recipeToUpdateGUID, Recipe blueprint)
        : base(empireIndex)
    {
        // The new recipe GUID starts as Zero; only the old GUID comes from the caller.
        this.RecipeGUID = GameEntityGUID.Zero;
        this.OldRecipeGUID = recipeToUpdateGUID;
        this.Resources = new List<StaticString>();
        this.SlotIndex = blueprint.SlotIndex;
        // Only each ingredient's resource name is kept, in blueprint order.
        foreach (RecipeIngredientDefinition ingredient in blueprint.Ingredients)
        {
            this.Resources.Add(ingredient.Resource.Name);
        }
    }

    public override StaticString Path
    {
        get { return OrderUpdateRecipe.AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory)]
    public List<StaticString> Resources { get; private set; }

    [Order.Flow(Order.Control.Required)]
    public GameEntityGUID RecipeGUID { get; set; }

    [Order.Flow(Order.Control.Required)]
    public GameEntityGUID OldRecipeGUID { get; set; }

    [Order.Flow(Order.Control.Mandatory)]
    public int SlotIndex { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.RecipeGUID);
        writer.Write((ulong)this.OldRecipeGUID);
        writer.Write(this.SlotIndex);

        writer.Write(this.Resources.Count);
        foreach (StaticString resource in this.Resources)
        {
            // Each name is written as a character count followed by its chars rather than as a
            // length-prefixed string. Unpack therefore reads the count with ReadInt32 and then
            // calls ReadChars for that many characters.
            writer.Write(resource.ToString().Length);
            writer.Write(resource.ToString().ToCharArray());
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.RecipeGUID = (GameEntityGUID)reader.ReadUInt64();
        this.OldRecipeGUID = (GameEntityGUID)reader.ReadUInt64();
        this.SlotIndex = reader.ReadInt32();

        int count = reader.ReadInt32();
        this.Resources = new List<StaticString>();
        for (int i = 0; i < count; i++)
        {
            int length = reader.ReadInt32();
            string text = new string(reader.ReadChars(length));
            this.Resources.Add(text);
        }
    }
}
