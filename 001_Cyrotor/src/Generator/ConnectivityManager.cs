using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Generator.Definitions;
using Generator.Items;
using UnityEngine;

namespace Generator
{
	/// <summary>
	/// Chooses which shapes of the galaxy are used, then turns the grid of nodes and lanes into
	/// the asked number of star systems, grouped in the constellations of their shapes and
	/// connected by fewer lanes.
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(Context))]
	public class ConnectivityManager : MonoBehaviour
	{
		/// <summary>
		/// The merge plans of the galaxy's shape; without any, every shape is used.
		/// </summary>
		public GalaxyShapeMergePlans MergePlans;

		/// <summary>
		/// The lanes that are kept, per star system.
		/// </summary>
		public float LinksPerNode = 1.5f;

		public GalaxyShapeMergePlans.MergePlan ChosenMergePlan { get; private set; }

		/// <summary>
		/// Draws a plan among those made for the configured galaxy size and division (among all
		/// plans when none is), and marks the shapes of its first MajorSpawnBlocks blocks as the
		/// shapes of the majors' home systems.
		/// </summary>
		public void DetermineApplicableMergePlan()
		{
			Context context = this.GetComponent<Context>();
			ConfigurationData data = this.GetComponent<ConfigurationManager>().Data;
			string size = data.GetParameterValue<string>("GalaxySize");
			string division = data.GetParameterValue<string>("GalaxyDivision");
			List<Shape> shapes = new List<Shape>();
			context.Galaxy.GetComponent<Item>().CollectAllChildItems(shapes);

			List<GalaxyShapeMergePlans.MergePlan> plans = new List<GalaxyShapeMergePlans.MergePlan>();
			if (this.MergePlans != null && this.MergePlans.Plans != null)
			{
				plans.AddRange(this.MergePlans.Plans.Where(p => p.UseCases != null && p.UseCases.Any(u => u.Size == size && u.Division == division)));
				if (plans.Count == 0)
				{
					plans.AddRange(this.MergePlans.Plans);
				}
			}

			if (plans.Count > 0)
			{
				this.ChosenMergePlan = plans[context.Random.Next(plans.Count)];
			}
			else
			{
				GalaxyShapeMergePlans.Block block = new GalaxyShapeMergePlans.Block { TakenShapes = shapes.Select(s => s.gameObject.name).ToList() };
				this.ChosenMergePlan = new GalaxyShapeMergePlans.MergePlan { Name = "AllShapes", Blocks = new List<GalaxyShapeMergePlans.Block> { block } };
			}

			DebugTrace.Log(string.Format("Merge plan {0} chosen", this.ChosenMergePlan.Name));
			foreach (GalaxyShapeMergePlans.Block block in this.ChosenMergePlan.Blocks.Take(this.ChosenMergePlan.MajorSpawnBlocks))
			{
				foreach (Shape shape in shapes.Where(s => block.TakenShapes.Any(t => s.gameObject.name.Contains(t))))
				{
					shape.SetTag(Tags.GenerationShapeForHomeSystem);
				}
			}
		}

		/// <summary>
		/// Runs once the node grid is made: each node joins the constellation of its shape; random
		/// nodes go, down to the configured quantity, then random lanes, down to LinksPerNode a
		/// node; no removal splits a connected group of nodes, and no node loses its last lane.
		/// </summary>
		public IEnumerator Execute()
		{
			Context context = this.GetComponent<Context>();
			List<Node> nodes = context.GetItems<Node>().Where(n => n.HasTag(Tags.ConnectedNode)).ToList();
			foreach (Node node in nodes)
			{
				if (node.Constellation == null)
				{
					node.Constellation = node.ParentShape.GetComponent<Constellation>() ?? node.ParentShape.gameObject.AddComponent<Constellation>();
				}

				node.Constellation.Acquire(node);
			}

			yield return null;

			int quantity = this.GetComponent<ConfigurationManager>().EvaluateOverallNodeQuantity(false);
			int groups = CountConnectedGroups(nodes, null, null);
			while (nodes.Count > quantity)
			{
				Node removable = nodes.OrderBy(n => context.Random.NextDouble()).FirstOrDefault(n => CountConnectedGroups(nodes, n, null) <= groups);
				if (removable == null)
				{
					DebugTrace.LogWarning(string.Format("Only {0} nodes could be kept connected", nodes.Count));
					break;
				}

				nodes.Remove(removable);
				context.DestroyNode(removable);
				groups = CountConnectedGroups(nodes, null, null);
			}

			yield return null;

			int linksToKeep = Mathf.RoundToInt(this.LinksPerNode * nodes.Count);
			List<Link> links = context.GetItems<Link>().ToList();
			int linkCount = links.Count;
			foreach (Link link in links.Where(l => !l.HasTag(Tags.ProtectedLink)).OrderBy(l => context.Random.NextDouble()).ToList())
			{
				if (linkCount <= linksToKeep)
				{
					break;
				}

				if (link.Tail.LinkedNodes.Count > 1 && link.Tip.LinkedNodes.Count > 1 && CountConnectedGroups(nodes, null, link) == groups)
				{
					context.DestroyLink(link);
					linkCount--;
				}
			}

			DebugTrace.Log(string.Format("{0} nodes and {1} links kept", nodes.Count, linkCount));
		}

		/// <summary>
		/// The number of groups of nodes that lanes connect, leaving out a node or a lane.
		/// </summary>
		private static int CountConnectedGroups(List<Node> nodes, Node withoutNode, Link withoutLink)
		{
			Dictionary<int, Node> nodesById = nodes.Where(n => n != withoutNode).ToDictionary(n => n.Id);
			HashSet<int> reached = new HashSet<int>();
			int groups = 0;
			foreach (int start in nodesById.Keys)
			{
				if (!reached.Add(start))
				{
					continue;
				}

				groups++;
				Stack<int> front = new Stack<int>();
				front.Push(start);
				while (front.Count > 0)
				{
					int id = front.Pop();
					foreach (int linked in nodesById[id].LinkedNodes)
					{
						bool crossesRemovedLink = withoutLink != null &&
							((withoutLink.Tail.Id == id && withoutLink.Tip.Id == linked) || (withoutLink.Tip.Id == id && withoutLink.Tail.Id == linked));
						if (!crossesRemovedLink && nodesById.ContainsKey(linked) && reached.Add(linked))
						{
							front.Push(linked);
						}
					}
				}
			}

			return groups;
		}
	}
}
