using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Tasks
{
	/// <summary>
	/// Places the orbits of each star system among its targets, as many as the quantifier on its
	/// object gives, each tagged with a planet type drawn from the weight table WeightTableName; a
	/// home system's first orbit is its home planet.
	/// </summary>
	public class CreateOrbits : Task
	{
		public string WeightTableName;

		protected override void CoreExecution()
		{
			WeightedTableRandomSelector planetTypes = new WeightedTableRandomSelector(this.Context.GetComponent<ConfigurationManager>().Data.WeightTables[this.WeightTableName], this.Context.Random);
			Quantifier quantifier = this.GetComponent<Quantifier>();
			foreach (Node node in this.TargetList.OfType<Node>().Where(node => node.HasTag(Tags.NodeTypeStarSystem)).ToList())
			{
				int count = Mathf.RoundToInt(quantifier.DetermineQuantity());
				for (int index = 0; index < count; index++)
				{
					Orbit orbit = new GameObject().AddComponent<Orbit>();
					orbit.Id = this.Context.GetGUID;
					orbit.transform.SetParent(node.transform, false);
					orbit.SetTag(planetTypes.GetRandomSelected().Tag);
					if (index == 0 && node.HasTag(Tags.HomeSystem))
					{
						orbit.SetTag(Tags.HomePlanet);
					}

					this.Context.Add(orbit);
					Item.NormalizeName(orbit);
				}
			}
		}
	}
}
