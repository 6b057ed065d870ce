/*
 * Builds an order that creates a recipe for an empire from a blueprint's slot index and the
 * resource names of its ingredients, and carries it through a binary stream. Both constructors
 * fill the same three values. Pack writes them after the base order data, and Unpack reads them
 * back in the same sequence, so the two methods must change together. Each resource name is framed
 * by hand as a character count followed by its characters, and ReadCharacters reads them back in
 * chunks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Newtonsoft.Json;

public class OrderCreateRecipe : Order
{
	public OrderCreateRecipe(int empireIndex, Recipe blueprint) : base(empireIndex)
	{
		// The GUID starts as Zero and is filled in later, either through its public setter or by
		// Unpack.
		this.RecipeGUID = GameEntityGUID.Zero;
		this.Resources = new List<StaticString>();
		this.SlotIndex = blueprint.SlotIndex;
		// Keeps one name per ingredient, in ingredient order; a blueprint with no ingredients
		// gives an empty Resources list.
		foreach (RecipeIngredientDefinition recipeIngredientDefinition in blueprint.Ingredients)
		{
			this.Resources.Add(recipeIngredientDefinition.Resource.Name);
		}
	}

	protected OrderCreateRecipe(int empireIndex, string[] resources, int slotIndex) : base(empireIndex)
	{
		this.RecipeGUID = GameEntityGUID.Zero;
		this.SlotIndex = slotIndex;
		// The capacity is preset to the array length, so the list is filled without growing.
		this.Resources = new List<StaticString>(resources.Length);
		for (int i = 0; i < resources.Length; i++)
		{
			this.Resources.Add((StaticString)resources[i]);
		}
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateRecipe.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	[JsonIgnore]
	public List<StaticString> Resources { get; private set; }

	[Flow(Order.Control.CatastrophicSession)]
	public GameEntityGUID RecipeGUID { get; set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public int SlotIndex { get; private set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.RecipeGUID);
		writer.Write(this.SlotIndex);
		writer.Write(this.Resources.Count);
		foreach (StaticString text in this.Resources)
		{
			// The count written here is the string's length in chars, which ReadCharacters
			// receives back as its count.
			writer.Write(text.ToString().Length);
			writer.Write(text.ToString().ToCharArray());
		}
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.RecipeGUID = reader.ReadUInt64();
		this.SlotIndex = reader.ReadInt32();
		int resourceCount = reader.ReadInt32();
		this.Resources = new List<StaticString>();
		for (int i = 0; i < resourceCount; i++)
		{
			int count = reader.ReadInt32();
			string item = OrderCreateRecipe.ReadCharacters(reader, count);
			this.Resources.Add((StaticString)item);
		}
	}

	private static string ReadCharacters(System.IO.BinaryReader reader, int count)
	{
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException("count");
		}
		StringBuilder builder = new StringBuilder();
		int remaining = count;
		// Asks for at most 1024 chars per call, so a count of 2500 reads 1024, then 1024, then
		// 452. A short read means the stream has ended, so the loop stops and returns what it has
		// instead of looping forever.
		while (remaining > 0)
		{
			int requested = Math.Min(remaining, 1024);
			char[] chunk = reader.ReadChars(requested);
			builder.Append(chunk);
			if (chunk.Length < requested)
			{
				break;
			}
			remaining -= chunk.Length;
		}
		return builder.ToString();
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheTreasury/OrderCreateRecipe";
}
