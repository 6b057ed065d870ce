using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Tasks
{
	/// <summary>
	/// Gives what the providers on its object give (a tag...) to as many of its star systems, drawn at random, as the
	/// quantifier on its object gives.
	/// </summary>
	public class ProviderTask : Task
	{
		protected override void CoreExecution()
		{
			Provider[] providers = this.GetComponents<Provider>();
			int count = Mathf.RoundToInt(this.GetComponent<Quantifier>().DetermineQuantity());
			foreach (Node node in this.TargetList.OfType<Node>().Where(node => node.HasTag(Tags.NodeTypeStarSystem)).OrderBy(node => this.Context.Random.NextDouble()).Take(count).ToList())
			{
				foreach (Provider provider in providers)
				{
					provider.ProvideForTarget(node.gameObject);
				}
			}
		}
	}
}
