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
	/// HomePlanetSlotTags (a deposit of a luxury, which a galaxy holds once); the second orbit of
	/// a star system that is not a home holds a slot tagged CuriositySlotTags (a curiosity) and one
	/// tagged AnomalySlotTags (an anomaly).
	/// </summary>
	public class CreateOrbits : Task
	{
		public string WeightTableName;

		public List<string> HomePlanetSlotTags;

		public List<string> OrbitTags;

		public List<string> CuriositySlotTags;

		public List<string> AnomalySlotTags;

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
							this.AddSlot(orbit, this.HomePlanetSlotTags);
						}
					}
					else if (index == 1 && !node.HasTag(Tags.HomeSystem))
					{
						this.AddSlot(orbit, this.CuriositySlotTags);
						this.AddSlot(orbit, this.AnomalySlotTags);
					}

					this.Context.Add(orbit);
					Item.NormalizeName(orbit);
				}
			}
		}

		private void AddSlot(Orbit orbit, List<string> tags)
		{
			Slot slot = new GameObject().AddComponent<Slot>();
			slot.Id = this.Context.GetGUID;
			slot.transform.SetParent(orbit.transform, false);
			tags.ForEach(slot.SetTag);
			this.Context.Add(slot);
			Item.NormalizeName(slot);
		}
	}
}
