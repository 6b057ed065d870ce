/*
 * Describes a pirate lair's loot, loaded from XML, as a pick count plus weighted resource entries.
 * GetLoot makes a weighted draw without replacement, seeded from the galaxy seed, the lair and the
 * turn, so one lair yields the same loot within a turn. PostDeserialization normalizes and checks
 * the loaded data.
 */
#region Using Clauses

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities;
using AI;
#endregion

// ReSharper disable once CheckNamespace

public class PirateDroplist
{
	public PirateDroplist()
	{

	}

	[XmlAttribute("Picks")]
	public int Picks
	{
		get;
		set;
	}

	[XmlElement("DroppableResource")]
	public DroppableResource[] DroppableResources
	{
		get;
		set;
	}

	public Dictionary<Cyrotor.StaticString, float> GetLoot(PirateLair lair, Empire empire)
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);

		// The same galaxy, lair and turn always give the same seed and therefore the same draw.
		int seed = (int)game.Galaxy.Seed + (int)(ulong)lair.GUID + game.Turn;
		Cyrotor.Utilities.Random randomGenerator = new Cyrotor.Utilities.Random(seed);
		Dictionary<Cyrotor.StaticString, float> results = new Dictionary<Cyrotor.StaticString, float>();
		
		List<DroppableResource> droppableList = new List<DroppableResource>(this.DroppableResources.Length);
		droppableList.AddRange(this.DroppableResources);

		int picksRemaining = this.Picks;

		// Stops once the picks are used up or the entries run out, so the result can hold fewer
		// picks than requested.
		while (picksRemaining > 0 && droppableList.Count > 0)
		{
			int totalWeight = 0;
			for (int index = 0; index < droppableList.Count; index++)
			{
				totalWeight += droppableList[index].Weight;
			}

			DroppableResource picked = null;
			// Walks the cumulative weights to map the roll to an entry. Example: with weights 3
			// and 1, a roll of 0 to 2 picks the first entry and 3 picks the second.
			int pickedValue = randomGenerator.Next(0, totalWeight);

			for (int index = 0; index < droppableList.Count; index++)
			{
				if (pickedValue < droppableList[index].Weight)
				{
					picked = droppableList[index];
					break;
				}
				pickedValue -= droppableList[index].Weight;
			}

			Game.AssertNotNull(picked);
			// Each drawn entry leaves the pool even when it is rejected, so no entry is drawn
			// twice.
			droppableList.Remove(picked);

			// An entry the empire cannot take uses up no pick.
			if (!picked.CanBePicked(empire))
			{
				continue;
			}

			if (!results.ContainsKey(picked.ResourceName))
			{
				results.Add(picked.ResourceName, 0);
			}
			// Entries with the same resource name add their quantities together.
			results[picked.ResourceName] += picked.Quantity;
			picksRemaining--;
		}

		return results;
	}

	public void PostDeserialization(PiratePowerLevelDefinition parent)
	{
		// A missing element list becomes empty so that GetLoot can read its length.
		if (this.DroppableResources == null)
		{
			this.DroppableResources = new DroppableResource[0];
		}
		
		// These errors are only logged; the loaded values are kept as they are.
		if (this.Picks < 0)
		{
			Data.LogError("{0} {1} has an invalid Picks value.", parent.GetType(), parent.Name);
		}
		else if (this.Picks > this.DroppableResources.Length)
		{
			Data.LogError("{0} {1} has not enough droppable resources. Must be greater or equal to Picks value.", parent.GetType(), parent.Name);
		}
	}
}
