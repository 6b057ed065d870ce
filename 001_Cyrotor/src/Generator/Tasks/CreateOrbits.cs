using System.Collections.Generic;
using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Tasks
{
	/// <summary>
	/// Places the orbits of each star system among its targets, as many as the quantifier on its
	/// object gives, each tagged with a planet type drawn from the weight table WeightTableName and with OrbitTags (its size); a
	/// home system's first orbit is its home planet, and the first home planet holds a slot tagged
	/// HomePlanetSlotTags (a deposit of a luxury, which a galaxy holds once).
	/// </summary>
	public class CreateOrbits : Task
	{
		public string WeightTableName;

		public List<string> HomePlanetSlotTags;

		public List<string> OrbitTags;

		protected override void CoreExecution()
		{
			WeightedTableRandomSelector planetTypes = new WeightedTableRandomSelector(this.Context.GetComponent<ConfigurationManager>().Data.WeightTables[this.WeightTableName], this.Context.Random);
			Quantifier quantifier = this.GetComponent<Quantifier>();
			bool slotPlaced = false;
			foreach (Node node in this.TargetList.OfType<Node>().Where(node => node.HasTag(Tags.NodeTypeStarSystem)).ToList())
			{
				int count = Mathf.RoundToInt(quantifier.DetermineQuantity());
				for (int index = 0; index < count; index++)
				{
					Orbit orbit = new GameObject().AddComponent<Orbit>();
					orbit.Id = this.Context.GetGUID;
					orbit.transform.SetParent(node.transform, false);
					orbit.SetTag(planetTypes.GetRandomSelected().Tag);
					this.OrbitTags.ForEach(orbit.SetTag);
					if (index == 0 && node.HasTag(Tags.HomeSystem))
					{
						orbit.SetTag(Tags.HomePlanet);
						if (!slotPlaced)
						{
							slotPlaced = true;
							Slot slot = new GameObject().AddComponent<Slot>();
							slot.Id = this.Context.GetGUID;
							slot.transform.SetParent(orbit.transform, false);
							this.HomePlanetSlotTags.ForEach(slot.SetTag);
							this.Context.Add(slot);
							Item.NormalizeName(slot);
						}
					}

					this.Context.Add(orbit);
					Item.NormalizeName(orbit);
				}
			}
		}
	}
}
